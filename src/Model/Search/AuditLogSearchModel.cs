using HealthyPlusCore.Enums;
using HealthyPlusCore.Models;
using System.Net;


namespace Chronicle.Model.Search
{
    /// <summary>
    /// AuditLog Search Model
    /// </summary>

    public class AuditLogSearchModel : SearchModel
    {
        /// <summary>
        /// ClinicId
        /// </summary>
        public int? ClinicId { get; set; }

        /// <summary>
        /// Log Start Date
        /// </summary>
        public DateTime? DateFrom { get; set; }

        /// <summary>
        /// Log End Date
        /// </summary>
        public DateTime? DateTo { get; set; }

        /// <summary>
        /// Controller Name
        /// </summary>
        public string? Controller { get; set; }

        /// <summary>
        /// Action Name
        /// </summary>
        public string? Action { get; set; }

        /// <summary>
        /// Request EndPoint
        /// </summary>
        public EndPointEnum? EndPoint { get; set; }

        /// <summary>
        /// Device
        /// </summary>
        public DeviceEnum? Device { get; set; }

        /// <summary>
        /// Response Status Code
        /// </summary>
        public HttpStatusCode? StatusCode { get; set; }

        /// <summary>
        /// Ip
        /// </summary>
        public string? IP { get; set; }

        /// <summary>
        /// User who send request
        /// </summary>
        public string? UserId { get; set; }
    }
}
