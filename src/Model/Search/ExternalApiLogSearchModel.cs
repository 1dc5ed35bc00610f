using HealthyPlusCore.Models;

namespace Chronicle.Model.Search
{
    /// <summary>
    /// ExternalApiLog Search Model
    /// </summary>
    public class ExternalApiLogSearchModel : SearchModel
    {
        /// <summary>
        /// ClinicId
        /// </summary>
        public int? ClinicId { get; set; }

        /// <summary>
        /// Source of api
        /// </summary>
        public string? Source { get; set; }

        /// <summary>
        /// User who send request
        /// </summary>
        public string? UserId { get; set; }

        /// <summary>
        /// Request Url
        /// </summary>
        public string? RequestUrl { get; set; }

        /// <summary>
        /// Log Start Date
        /// </summary>
        public DateTime? DateFrom { get; set; }

        /// <summary>
        /// Log End Date
        /// </summary>
        public DateTime? DateTo { get; set; }
    }
}
