using Chronicle.Common;
using Chronicle.Model;
using Chronicle.Model.Mongo;
using Chronicle.Model.Sql;
using HealthyPlusModel;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using MongoDB.Driver;
using Wangkanai.Detection.Services;

namespace Chronicle.Services;

public class AuditLoggingService : ChronicleBaseService, IAuditLoggingService
{
    private readonly long correlationId;
    private readonly long nextCorrelationId;
    
    public AuditLoggingService(IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor, IOptions<ChronicleOptions> options, SqlLoggingDbContext context, HealthyPlusContext db)
        : base(errorLogger, httpContextAccessor, options, context, db)
    {
        // Read once per instance, so every log written through this instance gets the same
        // nextCorrelationId. An empty table gives 0, making the next id 1; an instance built before
        // another has saved gets the number after that one's.
        correlationId = _context.SqlAuditLogs.Any() ? _context.SqlAuditLogs.OrderByDescending(s=>s.SqlAuditLogId).Select(s=>s.CorrelationId).First() : 0;
        nextCorrelationId = CommonFunctions.NextCorrelationId<SqlAuditLog>(_context, correlationId);
    }
    
    /// <summary>
    /// SQL goes first; if the browser or platform lookup or the save throws, nothing is written to
    /// Mongo.
    /// </summary>
    public async Task LogAsync(MongoAuditLog mongoLog, SqlAuditLog sqlLog, IDetectionService detection)
    {
        // 1. Write to SQL Server first
        await SaveToSqlAsync(sqlLog, detection);
        
        // 2. Then write to MongoDB
        await SaveToMongoAsync(mongoLog);
    }

    private async Task SaveToSqlAsync(SqlAuditLog log, IDetectionService detection)
    {
        // Matched by name string; a browser or platform without a row throws instead of being
        // added.
        var browser = await _context.BrowserTypes
                          .FirstOrDefaultAsync(s => s.Name.ToString() == detection.Browser.Name.ToString()) ??
                      throw new Exception("Please Add Browser");
    
        var platform = await _context.PlatformTypes
                           .FirstOrDefaultAsync(s => s.Name.ToString() == detection.Platform.Name.ToString()) ??
                       throw new Exception("Please Add Platform");
        
        log.CorrelationId = nextCorrelationId;
        log.BrowserTypeId = browser.BrowserTypeId;
        log.PlatformTypeId = platform.PlatformTypeId;
        
        _context.SqlAuditLogs.Add(log);
        await _context.SaveChangesAsync();
    }

    private async Task SaveToMongoAsync(MongoAuditLog log)
    {
        // The same number as the SQL record, so a search hit finds its document.
        log.CorrelationId = nextCorrelationId;
        await _auditCollection.InsertOneAsync(log);
    }
}
