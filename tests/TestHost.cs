/*
 * Builds a fresh service provider per call, registering the logging, search, key and index
 * services over in-memory SQLite and the Mongo server behind TestHost.Mongo. Each provider gets
 * its own SQLite databases and its own Mongo database name, so tests share no log data, only the
 * static Mongo object. Every scope sees one fixed HttpContext, and every HTTP client is answered
 * by OutsideService.
 */
using System.Net;
using System.Security.Claims;
using Chronicle.Middleware;
using Chronicle.Model;
using Chronicle.Model.Mongo;
using Chronicle.Services;
using Chronicle.Utility;
using HealthyPlusModel;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using MongoDB.Bson;
using MongoDB.Driver;
using Stubs;
using Wangkanai.Detection.Services;

namespace Chronicle.Tests;

/// <summary>
/// The library wired as a host wires it: SQLite in memory for both contexts, the Mongo stand-in,
/// and the current request set with a User-Agent, a path and the user's claims.
/// </summary>
public static class TestHost
{
    /// <summary>
    /// Static, so every provider built in a test run talks to the same object. Tests keep apart by
    /// database name, and StartupTests reads its Indexes directly.
    /// </summary>
    public static readonly MongoStandIn Mongo = new();

    /// <summary>
    /// Bytes that are not UTF-8 text, as an image is.
    /// </summary>
    public static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47, 0xFF, 0x00 };

    public static IServiceProvider Build(string path = "/api/visits", Action<HttpRequest> request = null, string ipInfoToken = "test-token")
    {
        var httpContext = new DefaultHttpContext();
        httpContext.Request.Path = path;
        httpContext.Request.Headers.UserAgent = "Mozilla/5.0 (Windows NT 10.0; Win64; x64) Chrome/120.0 Safari/537.36";
        // ClinicId 7 and NameIdentifier user-1 match the clinic, user and key rows that the tests
        // seed.
        httpContext.User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("ClinicId", "7"), new Claim(ClaimTypes.NameIdentifier, "user-1") }));
        // Runs after the defaults, so a caller can add or replace headers such as
        // UserInterfaceKey.
        request?.Invoke(httpContext.Request);

        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Chronicle:Mongo:ConnectionString"] = Mongo.ConnectionString,
            ["Chronicle:Mongo:DatabaseName"] = "chronicle-" + Guid.NewGuid(),
            ["Chronicle:Mongo:AuditCollectionName"] = "audit",
            ["Chronicle:Mongo:ErrorCollectionName"] = "errors",
            ["Chronicle:Mongo:ExternalApiCollectionName"] = "externalApi",
            ["Chronicle:EndPoint"] = "Web",
            ["Chronicle:IPInfoToken"] = ipInfoToken
        }).Build();

        var services = new ServiceCollection();
        services.AddSingleton<IConfiguration>(config);
        services.Configure<ChronicleOptions>(config.GetSection("Chronicle"));
        // A fixed context rather than one per request, so every scope and every Get sees the same
        // path, User-Agent and claims.
        services.AddSingleton<IHttpContextAccessor>(new HttpContextAccessor { HttpContext = httpContext });
        // An in-memory SQLite database lives only while a connection to it is open. The connection
        // is therefore opened here and handed to every context instance. The Guid name keeps each
        // provider's log database apart.
        var logs = new SqliteConnection($"DataSource={Guid.NewGuid()};Mode=Memory");
        logs.Open();
        services.AddDbContext<SqlLoggingDbContext>(o => o.UseSqlite(logs));
        var healthyPlus = new SqliteConnection("DataSource=:memory:");
        healthyPlus.Open();
        services.AddDbContext<HealthyPlusContext>(o => o.UseSqlite(healthyPlus));

        services.AddScoped<IErrorLoggingService, ErrorLoggingService>();
        services.AddScoped<IAuditLoggingService, AuditLoggingService>();
        services.AddScoped<IExternalApiLoggingService, ExternalApiLoggingService>();
        services.AddScoped<IAuditLogSearchService, AuditLogSearchService>();
        services.AddScoped<IErrorLogSearchService, ErrorLogSearchService>();
        services.AddScoped<IExternalApiLogSearchService, ExternalApiLogSearchService>();
        services.AddScoped<IUserInterfaceService, UserInterfaceService>();
        services.AddScoped<IIPInfoInterceptor, IPInfoInterceptor>();
        services.AddScoped<IDetectionService, DetectionService>();
        services.AddHostedService<MongoIndexInitializerService>();
        services.AddTransient<ExternalApiLoggingHandler>();
        services.RegisterHttpClients();
        // Stands in for every outside service: nothing leaves the machine.
        services.ConfigureHttpClientDefaults(b => b.ConfigurePrimaryHttpMessageHandler(() => new OutsideService()));

        var provider = services.BuildServiceProvider();
        // EnsureCreated builds each schema from its model on the open connection, before any test
        // writes rows.
        provider.GetRequiredService<SqlLoggingDbContext>().Database.EnsureCreated();
        provider.GetRequiredService<HealthyPlusContext>().Database.EnsureCreated();
        return provider;
    }

    /// <summary>
    /// A service from a scope of its own, as each request of a host gets it.
    /// </summary>
    public static T Get<T>(this IServiceProvider provider) => provider.CreateScope().ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// Reads every document of the collection that the selector picks from the configured Mongo
    /// options, using a new client on this provider's database.
    /// </summary>
    public static List<BsonDocument> Documents(this IServiceProvider provider, Func<MongoOptions, string> collection)
    {
        var mongo = provider.GetRequiredService<IOptions<ChronicleOptions>>().Value.Mongo;
        return new MongoClient(mongo.ConnectionString).GetDatabase(mongo.DatabaseName)
            .GetCollection<BsonDocument>(collection(mongo)).Find(FilterDefinition<BsonDocument>.Empty).ToList();
    }

    /// <summary>
    /// Answers every request with the path and query it was sent to, and a .png with its bytes.
    /// </summary>
    private class OutsideService : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = request.RequestUri.AbsolutePath.EndsWith(".png") ? new ByteArrayContent(Png) : new StringContent($"{{\"asked\":\"{request.RequestUri.PathAndQuery}\"}}")
            });
        }
    }
}
