/*
 * Searches stored error logs and loads one full error record. GenerateQuery turns an
 * ErrorLogSearchModel into a filtered SQL query ordered by correlation id. Search counts all
 * matches and returns one page of summary rows, while SearchOptions gathers the distinct users,
 * clinics, endpoints and paths found among the matches for filter lists. GetByCorrelationIdAsync
 * reads the detailed document with that same id from the Mongo error collection. Each public
 * method logs any exception through the error logger, together with its input, and returns null.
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
    public class ErrorLogSearchService : ChronicleBaseService, IErrorLogSearchService
    {
        public ErrorLogSearchService(IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor, IOptions<ChronicleOptions> options, SqlLoggingDbContext context, HealthyPlusContext db) : base(errorLogger, httpContextAccessor, options, context, db)
        {
        }

        /// <summary>
        /// Total counts every filtered row before paging. With 130 matches, Skip 100 and Take 50
        /// give a Total of 130 and 30 rows in Data.
        /// </summary>
        public async Task<SearchResponseViewModel> Search(ErrorLogSearchModel model)
        {
            try
            {
                var query = GenerateQuery(model);

                var total = await query.CountAsync();

                var paginated = query.Skip(model.Skip).Take(model.Take);


                // Only summary columns are read, and EndPoint goes out as its enum name text
                // rather than its number.
                var data = await paginated.Select(x => new
                {
                    x.CorrelationId,
                    x.Date,
                    x.ClinicId,
                    x.UserId,
                    x.Path,
                    EndPoint = x.EndPoint.ToString(),
                    x.Message
                }).ToListAsync();

                return new SearchResponseViewModel()
                {
                    Total = total,
                    Data = data
                };
            }
            catch(Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, _httpContextAccessor.HttpContext, model);
                return null;
            }
        }

        public async Task<object> SearchOptions(ErrorLogSearchModel model)
        {
            try
            {
                var query = GenerateQuery(model);

                // Each list runs as its own database query over the same filter. Null user and
                // clinic ids are left out, while endpoints and paths are taken as stored, with no
                // null check.
                var userIds = await query.Where(s => s.UserId != null).Select(s => s.UserId).Distinct().ToListAsync();

                var clinicIds = await query.Where(s => s.ClinicId != null).Select(s => s.ClinicId).Distinct().ToListAsync();

                // The distinct ids are handed to LoadUsers and LoadClinics, which build the
                // returned user and clinic entries.
                var users = await LoadUsers(userIds);

                var clinics = await LoadClinics(clinicIds);

                var endPoints = await query.Select(s => s.EndPoint).Distinct().ToListAsync();

                var paths = await query.Select(s => s.Path).Distinct().ToListAsync();

                return new
                {
                    users,
                    clinics,
                    endPoints,
                    paths
                };
            }
            catch (Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, _httpContextAccessor.HttpContext, model);
                return null;
            }
        }

        public async Task<MongoErrorLog> GetByCorrelationIdAsync(long correlationId)
        {
            try
            {
                var filter = Builders<MongoErrorLog>.Filter.Eq(log => log.CorrelationId, correlationId);
                // Yields null when no document carries the id.
                var result = await _errorCollection.Find(filter).FirstOrDefaultAsync();
                return result;
            }
            catch(Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, _httpContextAccessor.HttpContext, correlationId);
                return null;
            }
            
        }

        /// <summary>
        /// The dates are written back into the caller's model, so after a search the model holds
        /// the widened range.
        /// </summary>
        IQueryable<SqlErrorLog> GenerateQuery(ErrorLogSearchModel model)
        {
            // The range is widened to whole days. A search from 3 to 5 of a month covers 00:00:00
            // on the 3rd through 23:59:59.9999999 on the 5th.
            model.DateFrom = DateTimeHelper.ChangeTime(model.DateFrom,0,0,0,0);
            model.DateTo = DateTimeHelper.ChangeTime(model.DateTo,0,0,0,0)?.AddDays(1).AddTicks(-1);

            IQueryable<SqlErrorLog> query = _context.SqlErrorLogs.AsQueryable();

            if (model.ClinicId.HasValue)
            {
                // Clinic and endpoint must match exactly. User id and message below match any row
                // whose value contains the given text, so a user id of "ab" also finds "cab".
                query = query.Where(s => s.ClinicId == model.ClinicId);
            }

            if (model.EndPoint.HasValue)
            {
                query = query.Where(s => s.EndPoint == model.EndPoint);
            }

            if (!string.IsNullOrEmpty(model.UserId))
            {
                query = query.Where(s => s.UserId != null && s.UserId.Contains(model.UserId));
            }

            if (!string.IsNullOrEmpty(model.Message))
            {
                query = query.Where(s => s.Message != null && s.Message.Contains(model.Message));
            }

            if (model.DateFrom.HasValue)
            {
                query = query.Where(s => s.Date >= model.DateFrom);
            }

            if (model.DateTo.HasValue)
            {
                query = query.Where(s => s.Date <= model.DateTo);
            }

            // A fixed order keeps Skip and Take in Search landing on the same rows for the same
            // data from one page to the next.
            query = query.OrderBy(s => s.CorrelationId);

            return query;
        }
    }
}
