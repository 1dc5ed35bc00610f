/*
 * Reads audit logs: a paged search, its filter options, and one Mongo audit document by
 * correlation number.
 */
using Chronicle.Model.Mongo;
using Chronicle.Model.Search;
using HealthyPlusCore.Models;

namespace Chronicle.Services
{
    public interface IAuditLogSearchService
    {
        Task<SearchResponseViewModel> Search(AuditLogSearchModel model);

        Task<object?> SearchOptions(AuditLogSearchModel model);

        Task<MongoAuditLog?> GetByCorrelationIdAsync(long correlationId);
    }
}
