/*
 * Writes one audit entry from its Mongo part, SQL part and browser detection.
 */
using Chronicle.Model.Mongo;
using Chronicle.Model.Sql;
using Wangkanai.Detection.Services;

namespace Chronicle.Services
{
    public interface IAuditLoggingService
    {
        Task LogAsync(MongoAuditLog mongoLog, SqlAuditLog sqlLog, IDetectionService detection);
    }
}
