using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;


namespace Chronicle.Model.Search
{
    /// <summary>
    /// ErrorLog Search Model
    /// </summary>

    public class ErrorLogSearchModel : SearchModel
    {

        /// <summary>
        /// ClinicId
        /// </summary>
        public int? ClinicId { get; set; }

        /// <summary>
        /// User who send request
        /// </summary>
        public string? UserId { get; set; }

        /// <summary>
        /// Log Start Date
        /// </summary>
        public DateTime? DateFrom { get; set; }

        /// <summary>
        /// Log End Date
        /// </summary>
        public DateTime? DateTo { get; set; }

        /// <summary>
        /// Request EndPoint
        /// </summary>
        public EndPointEnum? EndPoint { get; set; }

        /// <summary>
        /// Exception Message
        /// </summary>
        public string? Message { get; set; }
    }
}
