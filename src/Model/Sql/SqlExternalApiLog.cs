namespace Chronicle.Model.Sql
{
    /// <summary>
    /// One logged call to an outside API. Search lists these rows, and the CorrelationId shown
    /// there is what GetByCorrelationIdAsync uses to fetch the full Mongo record. Date defaults to
    /// UTC now at construction.
    /// </summary>
    public class SqlExternalApiLog
    {
        /// <summary>
        /// sql external api log identification number.
        /// </summary>
        public long SqlExternalApiLogId { get; set; }

        /// <summary>
        /// Gets or sets request CorrelationId.
        /// </summary>
        public long CorrelationId { get; set; }

        /// <summary>
        /// source of api.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// user identification number (user codemeli).
        /// </summary>
        public string? UserId { get; set; }

        /// <summary>
        /// Gets or sets ClinicId.
        /// </summary>
        public int? ClinicId { get; set; }

        /// <summary>
        /// Gets or sets Method.
        /// </summary>
        public string? Method { get; set; }

        /// <summary>
        /// Gets or sets RequestUrl.
        /// </summary>
        public string RequestUrl { get; set; }

        /// <summary>
        /// Gets or sets status code.
        /// </summary>
        public int StatusCode { get; set; }

        /// <summary>
        /// Gets or sets Duration.
        /// </summary>
        public long Duration { get; set; }

        /// <summary>
        /// Gets or sets request date.
        /// </summary>
        public DateTime Date { get; set; } = DateTime.UtcNow;
    }

}
