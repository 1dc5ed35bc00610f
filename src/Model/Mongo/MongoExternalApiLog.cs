using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System.ComponentModel.DataAnnotations;

namespace Chronicle.Model.Mongo
{
    /// <summary>
    /// MongoExternalApiLog represents external api request logs
    /// </summary>
    public class MongoExternalApiLog
    {
        /// <summary>
        /// mongo object id
        /// </summary>
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string MongoExternalApiLogId { get; set; }

        /// <summary>
        /// Correlation id
        /// </summary>
        [BsonElement("correlationId")]
        public long CorrelationId { get; set; }

        /// <summary>
        /// requestHeader
        /// </summary>
        [BsonElement("requestHeader")]
        public string RequestHeaders { get; set; }

        /// <summary>
        /// requestBody
        /// </summary>
        [BsonElement("requestBody")]
        public string RequestBody { get; set; }

        /// <summary>
        /// responseHeader
        /// </summary>
        [BsonElement("responseHeader")]
        public string ResponseHeaders { get; set; }

        /// <summary>
        /// responseBody
        /// </summary>
        [BsonElement("responseBody")]
        public string ResponseBody { get; set; }
    }
}
