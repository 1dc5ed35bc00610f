/*
 * Creates an ascending CorrelationId index on the audit, error and external API Mongo collections
 * when the host starts. The three creations run in order, so a failure skips the ones that follow.
 * The exception is caught and reported only when an HttpContext exists, so startup continues
 * either way. Stopping does nothing.
 */
using Chronicle.Model.Mongo;
using HealthyPlusCore.Models;
using HealthyPlusModel;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using MongoDB.Driver;
using Chronicle.Model;
using Chronicle.Model.Sql;

namespace Chronicle.Services
{
    public class MongoIndexInitializerService : ChronicleBaseService, IMongoIndexInitializerService, IHostedService
    {
        /// <summary>
        /// Initialize Service
        /// </summary>

        public MongoIndexInitializerService(IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor,
            IOptions<ChronicleOptions> options, SqlLoggingDbContext context, HealthyPlusContext db) : base(errorLogger,
            httpContextAccessor, options, context, db)
        {
        }

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            try
            {
                var auditLogIndexKeys = Builders<MongoAuditLog>.IndexKeys.Ascending(log => log.CorrelationId);
                // Running again on every start does no harm, because MongoDB treats creating an
                // identical existing index as a no-op.
                await _auditCollection.Indexes.CreateOneAsync(
                    new CreateIndexModel<MongoAuditLog>(auditLogIndexKeys),
                    cancellationToken: cancellationToken);


                var errorLogIndexKeys = Builders<MongoErrorLog>.IndexKeys.Ascending(log => log.CorrelationId);
                await _errorCollection.Indexes.CreateOneAsync(
                    new CreateIndexModel<MongoErrorLog>(errorLogIndexKeys),
                    cancellationToken: cancellationToken);


                var externalApiLogIndexKeys = Builders<MongoExternalApiLog>.IndexKeys.Ascending(log => log.CorrelationId);
                await _externalApiCollection.Indexes.CreateOneAsync(
                    new CreateIndexModel<MongoExternalApiLog>(externalApiLogIndexKeys),
                    cancellationToken: cancellationToken);
            }
            catch (Exception ex)
            {
                if (_httpContextAccessor.HttpContext != null)
                {
                    // There is no request model here, so 0 is passed as the logged payload.
                    await _errorLogger.LogErrorAsync(ex, _httpContextAccessor.HttpContext, 0);
                }
            }
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }
    }
}
