using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System.ComponentModel.DataAnnotations;

namespace Chronicle.Model.Mongo
{
    /// <summary>
    /// MongoAuditLogModel represents audit logs
    /// </summary>
    public class MongoAuditLog
    {
        /// <summary>
        /// mongo object id
        /// </summary>
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string MongoAuditLogModelId { get; set; }

        /// <summary>
        /// correlation id
        /// </summary>
        [BsonElement("correlationId")]
        public long CorrelationId { get; set; }

        /// <summary>
        /// request body
        /// </summary>
        [BsonElement("requestBody")]
        public string RequestBody { get; set; }

        /// <summary>
        /// response body
        /// </summary>
        [BsonElement("responseBody")]
        public string ResponseBody { get; set; }
    }
}
