/*
 * Checks start-up pieces. The hosted services must index the audit, error and outside-call
 * collections on correlationId. The design-time factory must build a SQL Server context whose
 * create script holds the five tables. StartupErrorLogger must write to startup-errors.txt only
 * when both the Mongo and the SQL connection strings are set.
 */
using Chronicle.Model;
using Chronicle.Utility;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using MongoDB.Bson;
using Xunit;

namespace Chronicle.Tests;

public class StartupTests
{
    [Fact]
    public async Task HostedServiceIndexesTheThreeCollectionsByCorrelationId()
    {
        var provider = TestHost.Build();

        foreach (var hostedService in provider.GetServices<IHostedService>())
            await hostedService.StartAsync(CancellationToken.None);

        // Each TestHost.Build picks a fresh database name while TestHost.Mongo is shared, so
        // indexes are looked up under the database-qualified collection name.
        var database = provider.GetRequiredService<IOptions<ChronicleOptions>>().Value.Mongo.DatabaseName;
        foreach (var collection in new[] { "audit", "errors", "externalApi" })
            Assert.Equal(new BsonDocument("correlationId", 1), Assert.Single(TestHost.Mongo.Indexes[$"{database}.{collection}"]));
    }

    [Fact]
    public void DesignTimeFactoryMakesTheSqlServerContext()
    {
        // Generating the create script needs no server connection, so an empty argument list is
        // enough for the factory.
        using var context = new SqlLoggingDbContextFactory().CreateDbContext([]);

        Assert.Equal("Microsoft.EntityFrameworkCore.SqlServer", context.Database.ProviderName);
        var script = context.Database.GenerateCreateScript();
        foreach (var table in new[] { "SqlAuditLogs", "SqlErrorLogs", "SqlExternalApiLogs", "BrowserTypes", "PlatformTypes" })
            Assert.Contains($"CREATE TABLE [{table}]", script);
    }

    /// <summary>
    /// A null value leaves that setting missing; only the error collection is named here.
    /// </summary>
    private static IConfiguration Settings(string mongo, string sql) => new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
    {
        ["Chronicle:Mongo:ConnectionString"] = mongo,
        ["Chronicle:Mongo:DatabaseName"] = "chronicle",
        ["Chronicle:Mongo:ErrorCollectionName"] = "errors",
        ["Chronicle:EndPoint"] = "Web",
        ["Chronicle:Sql:ConnectionString"] = sql
    }).Build();

    [Fact]
    public async Task StartupErrorIsWrittenToTheFileWhenTheStoresFailAndNotAtAllWithoutSettings()
    {
        const string unreachableSql = "Server=127.0.0.1,1;Database=chronicle;User Id=sa;Password=none;Connect Timeout=2;Encrypt=False";
        // Removed first so that a file from an earlier run cannot make the later checks pass or
        // fail.
        File.Delete("startup-errors.txt");

        await StartupErrorLogger.LogStartupErrorAsync(new Exception("no settings"), Settings(null, unreachableSql));
        await StartupErrorLogger.LogStartupErrorAsync(new Exception("no settings"), Settings(TestHost.Mongo.ConnectionString, null));
        Assert.False(File.Exists("startup-errors.txt"));

        // With both strings set the logger goes ahead; the SQL connection fails, and the file is
        // expected to name a SqlException.
        await StartupErrorLogger.LogStartupErrorAsync(new Exception("bad start"), Settings(TestHost.Mongo.ConnectionString, unreachableSql));
        Assert.Contains("SqlException", File.ReadAllText("startup-errors.txt"));
    }
}
