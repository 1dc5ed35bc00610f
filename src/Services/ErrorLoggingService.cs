/*
 * Records an exception in two stores under one correlation number. A SQL row holds the UTC time,
 * clinic, user, request path, configured endpoint and message for searching. A Mongo document
 * holds the serialized exception, request model and stack trace. The constructor checks its inputs
 * and opens the Mongo error collection from the options. LogErrorAsync works out the number,
 * builds both records, then writes the SQL row before the document.
 */
using Chronicle.Model;
using Chronicle.Model.Mongo;
using Chronicle.Model.Sql;
using Chronicle.Common;
using HealthyPlusCore.Enums;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using MongoDB.Driver;
using Newtonsoft.Json;

namespace Chronicle.Services
{
    public class ErrorLoggingService : IErrorLoggingService
    {
        private readonly IMongoCollection<MongoErrorLog> _errorCollection;
        private readonly SqlLoggingDbContext _context;
        private readonly ChronicleOptions _options;

        /// <summary>
        /// Set on each LogErrorAsync call and kept between calls, so they hold the numbers of the
        /// latest entry.
        /// </summary>
        private long correlationId;
        private long nextCorrelationId;

        public ErrorLoggingService(IOptions<ChronicleOptions> options, SqlLoggingDbContext context)
        {
            // The Mongo settings are required, since the collection is opened here rather than on
            // each call.
            if (options == null || options.Value == null || options.Value.Mongo == null)
            {
                throw new ArgumentNullException(nameof(options), "Mongo configuration is missing");
            }

            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            _options = options.Value;

            var client = new MongoClient(_options.Mongo.ConnectionString);
            var database = client.GetDatabase(_options.Mongo.DatabaseName);
            _errorCollection = database.GetCollection<MongoErrorLog>(_options.Mongo.ErrorCollectionName);

            _context = context;
        }

        public async Task LogErrorAsync(Exception ex, HttpContext context, object model = null)
        {
            // The follow-up number is one past the one on the newest error row (highest
            // SqlErrorLogId), or 1 when that table is empty. For example, if the newest error row
            // carries 41, this entry gets 42.
            correlationId = _context.SqlErrorLogs.Any() ? _context.SqlErrorLogs.OrderByDescending(s => s.SqlErrorLogId).Select(s => s.CorrelationId).First() : 0;
            nextCorrelationId = CommonFunctions.NextCorrelationId<SqlErrorLog>(_context, correlationId);

            var mongoLog = new MongoErrorLog()
            {
                CorrelationId = nextCorrelationId,
                Model = model != null ? JsonConvert.SerializeObject(model) : null,
                Exception = JsonConvert.SerializeObject(ex),
                StackTrace = ex.StackTrace
            };


            // The context must not be null, since the request path is read from it. Clinic and
            // user ids are also taken from it.
            var sqlLog = new SqlErrorLog()
            {
                CorrelationId = nextCorrelationId,
                ClinicId = CommonFunctions.GetClinicId(context),
                Date = DateTime.UtcNow,
                UserId = CommonFunctions.GetUserId(context),
                Path = context.Request.Path,
                EndPoint = (EndPointEnum)_options.EndPoint.GetIntEnumValue<EndPointEnum>(),
                Message = ex.Message
            };

            // If the SQL save throws, no document is written and the exception goes back to the
            // caller.
            await SaveToSqlAsync(sqlLog);
            await SaveToMongoAsync(mongoLog);
        }

        async Task SaveToSqlAsync(SqlErrorLog log)
        {
            _context.SqlErrorLogs.Add(log);
            // SaveChangesAsync also writes any other pending changes tracked by this context.
            await _context.SaveChangesAsync();

        }

        async Task SaveToMongoAsync(MongoErrorLog log)
        {
            await _errorCollection.InsertOneAsync(log);
        }
    }
}
