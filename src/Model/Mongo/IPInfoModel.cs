using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace Chronicle.Model.Mongo
{
    /// <summary>
    /// Represents a model for storing information about an IP address.
    /// </summary>
    /// <remarks>This class is decorated with attributes to support serialization and deserialization using
    /// BSON and JSON. It uses MongoDB for data storage and Newtonsoft.Json for JSON operations.</remarks>
    public class IPInfoModel
    {
        /// <summary>
        /// MongoDB Object ID
        /// </summary>
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }

        /// <summary>
        /// City Name
        /// </summary>
        [JsonProperty("city")]
        public string City { get; set; }

        /// <summary>
        /// Country Code
        /// </summary>
        [JsonProperty("country")]
        public string CountryCode { get; set; }

        /// <summary>
        /// Latitude, Longitude
        /// </summary>
        [JsonProperty("loc")]
        public string Location { get; set; }

        /// <summary>
        /// ISP Name
        /// </summary>
        [JsonProperty("org")]
        public string Organization { get; set; }

        /// <summary>
        /// Continent/ City Time Zone
        /// </summary>
        [JsonProperty("timezone")]
        public string Timezone { get; set; }

        /// <summary>
        /// State Name
        /// </summary>
        [JsonProperty("region")]
        public string Region { get; set; }
    }
}
