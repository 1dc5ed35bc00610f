using HealthyPlusCore.Enums;

namespace Chronicle.Model.Sql
{

    /// <summary>
    /// SqlBrowserType Model
    /// </summary>

    public class BrowserType
    {
        /// <summary>
        /// Gets or sets BrowserTypeId
        /// </summary>
        public int BrowserTypeId { get; set; }

        /// <summary>
        /// Gets or sets BrowserEnum
        /// </summary>
        public BrowserEnum Name { get; set; }

        /// <summary>
        /// Gets or sets Browser Version
        /// </summary>
        public string? Version { get; set; }

        /// <summary>
        /// Gets or sets List Of SqlAuditLog
        /// </summary>
        public ICollection<SqlAuditLog> SqlAuditLog { get; set; } = new List<SqlAuditLog>();
    }
}
