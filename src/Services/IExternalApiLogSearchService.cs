/*
 * Reads outside-call logs: a paged search, its filter options, and one Mongo call document by
 * correlation number.
 */
using Chronicle.Model.Mongo;
using Chronicle.Model.Search;
using HealthyPlusCore.Models;

namespace Chronicle.Services
{
    public interface IExternalApiLogSearchService
    {
        Task<SearchResponseViewModel?> Search(ExternalApiLogSearchModel model);

        Task<object?> SearchOptions(ExternalApiLogSearchModel model);

        Task<MongoExternalApiLog?> GetByCorrelationIdAsync(long correlationId);
    }
}
