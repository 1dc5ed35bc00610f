/*
 * Records an exception raised during startup, before the normal logging services exist, by
 * building its own MongoDB and SQL Server connections from configuration. It writes a SQL error
 * row first, then a MongoDB document carrying the same correlation number, so the two records can
 * be matched. If either store is not configured, nothing is recorded; if writing fails, the inner
 * exception goes to a local text file instead.
 */
using Chronicle.Model.Mongo;
using Chronicle.Model.Sql;
using HealthyPlusCore.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using MongoDB.Driver;
using Newtonsoft.Json;

namespace Chronicle.Utility;

public static class StartupErrorLogger
{
    public static async Task LogStartupErrorAsync(Exception ex, IConfiguration config)
    {
        var mongoConn = config["Chronicle:Mongo:ConnectionString"];
        var mongoDb = config["Chronicle:Mongo:DatabaseName"];
        var mongoErrColl = config["Chronicle:Mongo:ErrorCollectionName"];
        var endPoint = config["Chronicle:EndPoint"];
        var sqlConn = config["Chronicle:Sql:ConnectionString"];

        // Missing settings return silently: the exception is not recorded anywhere, not even in
        // the fallback file.
        if (string.IsNullOrEmpty(mongoConn) || string.IsNullOrEmpty(mongoDb) ||
            string.IsNullOrEmpty(mongoErrColl))
        {
            return;
        }

        if (string.IsNullOrEmpty(sqlConn))
        {
            return;
        }

        // Any failure inside, including connection errors, is caught, and the inner exception
        // rather than the original is appended to startup-errors.txt, resolved against the current
        // working directory.
        try
        {
            var mongoDatabase = new MongoClient(mongoConn).GetDatabase(mongoDb);
            var errorCollection = mongoDatabase.GetCollection<MongoErrorLog>(mongoErrColl);

            var sqlOptions = new DbContextOptionsBuilder<SqlLoggingDbContext>()
                .UseSqlServer(sqlConn)
                .Options;
            using var context = new SqlLoggingDbContext(sqlOptions);

            // Try to get last CorrelationId in SQL
            var lastSqlId = context.SqlErrorLogs
                .OrderByDescending(s => s.SqlErrorLogId)
                .Select(s => s.CorrelationId)
                .FirstOrDefault();
            // FirstOrDefault gives 0 on an empty table, so the first startup error gets 1; a last
            // stored number of 41 gives 42.
            var candidateId = lastSqlId + 1;

            // Save SQL
            var sqlLog = new SqlErrorLog
            {
                CorrelationId = candidateId,
                ClinicId = default,
                Date = DateTime.UtcNow,
                UserId = "System",
                Path = "Startup",
                EndPoint = (EndPointEnum)EnumHelper.GetIntEnumValue<EndPointEnum>(endPoint),
                Message = ex.Message,
            };
            context.SqlErrorLogs.Add(sqlLog);
            await context.SaveChangesAsync();

            // Save Mongo
            var mongoLog = new MongoErrorLog
            {
                CorrelationId = candidateId,
                Model = null,
                Exception = JsonConvert.SerializeObject(ex),
                StackTrace = ex.StackTrace
            };
            // Runs only after the SQL save succeeds, so a SQL failure leaves no Mongo document,
            // while a Mongo failure leaves the SQL row without its matching document.
            await errorCollection.InsertOneAsync(mongoLog);
        }
        catch (Exception innerEx)
        {
            // last resort: write to startup file
            File.AppendAllText("startup-errors.txt", innerEx.ToString());
        }
    }
}
