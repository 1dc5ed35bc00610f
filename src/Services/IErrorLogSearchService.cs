/*
 * Reads error logs: a paged search, its filter options, and one Mongo error document by
 * correlation number.
 */
using Chronicle.Model.Mongo;
using Chronicle.Model.Search;
using HealthyPlusCore.Models;

namespace Chronicle.Services
{
    public interface IErrorLogSearchService
    {
        Task<SearchResponseViewModel> Search(ErrorLogSearchModel model);

        Task<object> SearchOptions(ErrorLogSearchModel model);

        Task<MongoErrorLog> GetByCorrelationIdAsync(long correlationId);
    }
}
