using HealthyPlusCore.Enums;

namespace Chronicle.Model.Sql
{
    /// <summary>
    /// SqlPlatformType Model
    /// </summary>

    public class PlatformType
    {
        /// <summary>
        /// Gets or sets PlatformTypeId
        /// </summary>
        public int PlatformTypeId { get; set; }

        /// <summary>
        /// Gets or sets PlatformEnum
        /// </summary>
        public PlatformEnum Name { get; set; }

        /// <summary>
        /// Gets or sets Platform Processor
        /// </summary>
        public string? Processor { get; set; }

        /// <summary>
        /// Gets or sets Platform Version
        /// </summary>
        public string? Version { get; set; }

        /// <summary>
        /// Gets or sets List Of SqlAuditLog
        /// </summary>
        public ICollection<SqlAuditLog> SqlAuditLog { get; set; } = new List<SqlAuditLog>();
    }
}
