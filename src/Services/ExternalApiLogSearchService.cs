/*
 * Searches external API call logs. Filtering, paging and filter options run on the SQL table
 * through GenerateQuery, and a single record is read from the Mongo collection by correlation id.
 * GenerateQuery builds one filtered, CorrelationId-ordered query; Search pages it and
 * SearchOptions reduces it to distinct values. Each public method catches its exceptions, reports
 * them only when an HttpContext exists, and returns null.
 */
using Chronicle.Model;
using Chronicle.Model.Mongo;
using Chronicle.Model.Search;
using Chronicle.Model.Sql;
using HealthyPlusCore.Helpers;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using MongoDB.Driver;

namespace Chronicle.Services
{
    public class ExternalApiLogSearchService : ChronicleBaseService , IExternalApiLogSearchService
    {
        public ExternalApiLogSearchService(IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor,
            IOptions<ChronicleOptions> options, SqlLoggingDbContext context, HealthyPlusContext db) : base(errorLogger, httpContextAccessor,
            options, context, db)
        {
        }

        /// <summary>
        /// Returns the total match count plus one page of summary fields; null means an exception
        /// was caught, not that nothing matched.
        /// </summary>
        public async Task<SearchResponseViewModel?> Search(ExternalApiLogSearchModel model)
        {
            try
            {
                var query = GenerateQuery(model);

                // Counted before Skip and Take, so Total is the full number of matches, e.g. 57
                // while a Take of 20 returns at most 20 rows.
                var total = await query.CountAsync();
                // Paging runs over the CorrelationId ordering that GenerateQuery applies.
                var list = await query
                    .Skip(model.Skip)
                    .Take(model.Take)
                    .Select(x => new
                    {
                        x.CorrelationId,
                        x.Date,
                        x.Source,
                        x.UserId,
                        x.RequestUrl,
                        x.ClinicId
                    })
                    .ToListAsync();

                return new SearchResponseViewModel() { Total = total, Data = list };
            }
            catch (Exception ex)
            {
                // Without a request context the error is neither logged nor rethrown.
                if (_httpContextAccessor.HttpContext != null)
                {
                    await _errorLogger.LogErrorAsync(ex, _httpContextAccessor.HttpContext, model);
                }

                return null;
            }
        }
        
        /// <summary>
        /// Options come from rows matching the current filters, so the lists narrow as more filters
        /// are set.
        /// </summary>
        public async Task<object?> SearchOptions(ExternalApiLogSearchModel model)
        {
            try
            {
                var query = GenerateQuery(model);

                // Nulls are removed before Distinct so only real ids reach LoadUsers and
                // LoadClinics; each list is its own database round trip.
                var userIds = await query.Where(s => s.UserId != null).Select(s => s.UserId).Distinct().ToListAsync();

                var clinicIds = await query.Where(s => s.ClinicId != null).Select(s => s.ClinicId).Distinct()
                    .ToListAsync();

                var users = await LoadUsers(userIds);

                var clinics = await LoadClinics(clinicIds);

                var source = await query.Select(s => s.Source).Distinct().ToListAsync();

                return new
                {
                    Users = users,
                    Clinics = clinics,
                    Source = source
                };
            }
            catch (Exception ex)
            {
                if (_httpContextAccessor.HttpContext != null)
                {
                    await _errorLogger.LogErrorAsync(ex, _httpContextAccessor.HttpContext, model);
                }

                return null;
            }
        }
        
        /// <summary>
        /// Null means either that no document matched or that an exception was caught. The lookup
        /// filters on the field that MongoIndexInitializerService indexes at startup.
        /// </summary>
        public async Task<MongoExternalApiLog?> GetByCorrelationIdAsync(long correlationId)
        {
            try
            {
                var filter = Builders<MongoExternalApiLog>.Filter.Eq(log => log.CorrelationId, correlationId);
                        
                
                // If several documents share the id, only the first one found is returned.
                var result = await _externalApiCollection.Find(filter).FirstOrDefaultAsync();
                
                return result;
            }
            catch (Exception ex)
            {
                if (_httpContextAccessor.HttpContext != null)
                {
                    await _errorLogger.LogErrorAsync(ex, _httpContextAccessor.HttpContext, correlationId);
                }

                return null;
            }
        }
        
     



        #region Private Method

        /// <summary>
        /// Only filters that are set are applied; an empty model yields every row ordered by
        /// CorrelationId.
        /// </summary>
        private IQueryable<SqlExternalApiLog> GenerateQuery(ExternalApiLogSearchModel model)
        {
            // Writes the adjusted dates back onto the caller's model.
            model.DateFrom = DateTimeHelper.ChangeTime(model.DateFrom, 0, 0, 0, 0);
            // The ?. keeps a null DateTo null. Otherwise one day minus one tick is added, so a
            // DateTo at midnight on 5 March becomes 23:59:59.9999999 that day, and the whole day
            // is included.
            model.DateTo = DateTimeHelper.ChangeTime(model.DateTo, 0, 0, 0, 0)?.AddDays(1).AddTicks(-1);
            var query = _context.SqlExternalApiLogs.AsQueryable();

            if (model.ClinicId.HasValue)
            {
                query = query.Where(s => s.ClinicId == model.ClinicId);
            }

            if (!string.IsNullOrEmpty(model.Source))
            {
                // A substring match, so Source "pay" also matches "payment".
                query = query.Where(s => s.Source != null && s.Source.Contains(model.Source));
            }

            if (!string.IsNullOrEmpty(model.UserId))
            {
                query = query.Where(s => s.UserId != null && s.UserId.Contains(model.UserId));
            }

            if (!string.IsNullOrEmpty(model.RequestUrl))
            {
                query = query.Where(s => s.RequestUrl != null && s.RequestUrl.Contains(model.RequestUrl));
            }

            if (model.DateFrom.HasValue)
            {
                query = query.Where(s => s.Date >= model.DateFrom);
            }

            if (model.DateTo.HasValue)
            {
                query = query.Where(s => s.Date <= model.DateTo);
            }

            query = query.OrderBy(s => s.CorrelationId);

            return query;
        }

        #endregion
    }
}
