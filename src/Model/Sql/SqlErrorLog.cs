using HealthyPlusCore.Enums;

namespace Chronicle.Model.Sql
{

    /// <summary>
    /// One stored error record, linked to its request by CorrelationId. Date defaults to UTC now
    /// when the object is constructed, so a record written without setting it is still stamped.
    /// </summary>
    public class SqlErrorLog
    {
        /// <summary>
        /// Gets or sets SqlErrorLogId
        /// </summary>
        public int SqlErrorLogId { get; set; }

        /// <summary>
        /// Gets or sets request CorrelationId
        /// </summary>
        public long CorrelationId { get; set; }

        /// <summary>
        /// Gets or sets ClinicId
        /// </summary>
        public int? ClinicId { get; set; }

        /// <summary>
        /// Gets or sets UserId
        /// </summary>
        public string? UserId { get; set; }

        /// <summary>
        /// Gets or sets Path
        /// </summary>
        public string? Path { get; set; }

        /// <summary>
        /// Gets or sets EndPoint
        /// </summary>
        public EndPointEnum EndPoint { get; set; }

        /// <summary>
        /// Gets or sets Request Message
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets request Date
        /// </summary>
        public DateTime Date { get; set; } = DateTime.UtcNow;
    }
}
