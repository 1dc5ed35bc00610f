using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;
using System.ComponentModel.DataAnnotations;

namespace Chronicle.Model.Mongo
{
    /// <summary>
    /// Error log tied to a request by CorrelationId. Id is stored as an ObjectId but exposed as a
    /// string, so it must hold a valid 24-hex ObjectId or be left null for MongoDB to assign.
    /// </summary>
    public class MongoErrorLog
    {
        /// <summary>
        /// mongo object id
        /// </summary>
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string MongoErrorLogId { get; set; }

        /// <summary>
        /// Correlation Id
        /// </summary>
        [BsonElement("correlationId")]
        public long CorrelationId { get; set; }

        /// <summary>
        /// request body or response body
        /// </summary>
        [BsonElement("model")]
        public string Model { get; set; }

        /// <summary>
        /// Exception thrown
        /// </summary>
        [BsonElement("exception")]
        public string Exception { get; set; }

        /// <summary>
        /// stack trace
        /// </summary>
        [BsonElement("stacktrace")]
        public string StackTrace { get; set; }
    }
}
