using HealthyPlusCore.Enums;
using System.Net;


namespace Chronicle.Model.Sql
{
    /// <summary>
    /// SqlAuditLog Model
    /// </summary>

    public class SqlAuditLog
    {


        /// <summary>
        /// Gets or sets SqlAuditLogId
        /// </summary>
        public long SqlAuditLogId { get; set; }

        /// <summary>
        /// Gets or sets request CorrelationId
        /// </summary>
        public long CorrelationId { get; set; }

        /// <summary>
        /// Gets or sets ClinicId
        /// </summary>
        public int? ClinicId { get; set; }

        /// <summary>
        /// Gets or sets Request Ip
        /// </summary>
        public string? IP { get; set; }

        /// <summary>
        /// Gets or sets request Date
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// Gets or sets UserId In Request
        /// </summary>
        public string? UserId { get; set; }

        /// <summary>
        /// Gets or sets Request Controller
        /// </summary>
        public string? Controller { get; set; }

        /// <summary>
        /// Gets or sets Request Action
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        /// Gets or sets Http Method
        /// </summary>
        public int Method { get; set; }

        /// <summary>
        /// Gets or sets Request EndPoint
        /// </summary>
        public EndPointEnum EndPoint { get; set; }

        /// <summary>
        /// Gets or sets Request Device
        /// </summary>
        public DeviceEnum Device { get; set; }

        /// <summary>
        /// Gets or sets Response Status code
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// Gets or sets BrowserTypeId
        /// </summary>
        public int BrowserTypeId { get; set; }

        /// <summary>
        /// Gets or sets PlatformTypeId
        /// </summary>
        public int PlatformTypeId { get; set; }


        /// <summary>
        /// Gets or sets BrowserType
        /// </summary>
        public BrowserType BrowserType { get; set; }

        /// <summary>
        /// Gets or sets PlatformType
        /// </summary>
        public PlatformType PlatformType { get; set; }
    }
}
