/*
 * Tests the logging services end to end on a host from TestHost.Build. Each audit, error and
 * outside-call log must reach both a SQL row and a Mongo document that carry the same correlation
 * number, counting from 1. A failure, such as a browser with no seeded row or a send that throws,
 * must leave both stores empty. Calls through a registered named client and the IP lookup must be
 * logged with the request's host as the source. A missing IP-info token must fail as soon as the
 * interceptor is resolved.
 */
using System.Net;
using Chronicle.Model.Mongo;
using Chronicle.Model.Sql;
using Chronicle.Services;
using Chronicle.Utility;
using HealthyPlusCore.Enums;
using HealthyPlusModel.Model.HttpClient;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Wangkanai.Detection.Services;
using Xunit;

namespace Chronicle.Tests;

public class LoggingTests
{
    /// <summary>
    /// The browser and platform rows a host seeds for the test request's Chrome on Windows.
    /// </summary>
    internal static IServiceProvider WithBrowserAndPlatform(IServiceProvider provider)
    {
        var context = provider.Get<SqlLoggingDbContext>();
        context.BrowserTypes.Add(new BrowserType { Name = BrowserEnum.Chrome });
        context.PlatformTypes.Add(new PlatformType { Name = PlatformEnum.Windows });
        context.SaveChanges();
        return provider;
    }

    /// <summary>
    /// A service passed in is used as it is, which lets a test resolve services in advance;
    /// otherwise a new one is resolved. The detection service reads the test request's User-Agent.
    /// </summary>
    internal static Task LogAudit(IServiceProvider provider, string controller, IAuditLoggingService service = null) => (service ?? provider.Get<IAuditLoggingService>()).LogAsync(
        new MongoAuditLog { RequestBody = "{\"patient\":1}", ResponseBody = "{\"ok\":true}" },
        new SqlAuditLog { Controller = controller, Action = "Create", Date = DateTime.UtcNow, IP = "192.0.2.10", UserId = "user-1", ClinicId = 7, StatusCode = HttpStatusCode.Created },
        provider.Get<IDetectionService>());

    [Fact]
    public async Task AuditEntryReachesBothStoresWithOneCorrelationId()
    {
        var provider = WithBrowserAndPlatform(TestHost.Build());

        // Two requests whose services are built before either has saved.
        var (first, second) = (provider.Get<IAuditLoggingService>(), provider.Get<IAuditLoggingService>());
        await LogAudit(provider, "Visits", first);
        await LogAudit(provider, "Visits", second);

        var rows = provider.Get<SqlLoggingDbContext>().SqlAuditLogs.OrderBy(r => r.SqlAuditLogId).ToList();
        // The two logs get numbers 1 and 2, so the second service did not reuse the number the
        // first one took.
        Assert.Equal(new long[] { 1, 2 }, rows.Select(r => r.CorrelationId));
        // The row stores the browser by row id; the detected name Chrome was matched to the seeded
        // row.
        Assert.Equal(BrowserEnum.Chrome, provider.Get<SqlLoggingDbContext>().BrowserTypes.Single(b => b.BrowserTypeId == rows[0].BrowserTypeId).Name);
        var documents = provider.Documents(m => m.AuditCollectionName);
        // The documents carry the same numbers as their rows, which is how a row finds its
        // document.
        Assert.Equal(new long[] { 1, 2 }, documents.Select(d => d["correlationId"].AsInt64));
        Assert.Equal("{\"patient\":1}", documents[0]["requestBody"]);
    }

    [Fact]
    public async Task BrowserWithoutARowIsRefusedAndNothingIsWritten()
    {
        // This agent names Firefox and Linux, and neither is seeded, so the lookup fails on the
        // browser.
        var provider = WithBrowserAndPlatform(TestHost.Build(request: r => r.Headers.UserAgent = "Mozilla/5.0 (X11; Linux x86_64; rv:121.0) Firefox/121.0"));

        var ex = await Assert.ThrowsAsync<Exception>(() => LogAudit(provider, "Visits"));

        Assert.Equal("Please Add Browser", ex.Message);
        // Neither store got an entry, so the check comes before any write.
        Assert.Empty(provider.Get<SqlLoggingDbContext>().SqlAuditLogs);
        Assert.Empty(provider.Documents(m => m.AuditCollectionName));
    }

    [Fact]
    public async Task ErrorReachesBothStoresWithOneCorrelationId()
    {
        var provider = TestHost.Build();
        // This is the test host's current context, whose claims and path the SQL row is expected
        // to carry.
        var httpContext = provider.GetRequiredService<IHttpContextAccessor>().HttpContext;

        await provider.Get<IErrorLoggingService>().LogErrorAsync(new InvalidOperationException("Visit not found"), httpContext, new { visitId = 5 });
        await provider.Get<IErrorLoggingService>().LogErrorAsync(new InvalidOperationException("Patient not found"), httpContext);

        var row = provider.Get<SqlLoggingDbContext>().SqlErrorLogs.OrderBy(r => r.SqlErrorLogId).First();
        // Clinic 7 and user-1 come from the context's claims, the path from its request, and the
        // message from the exception.
        Assert.Equal((1, 7, "user-1", "/api/visits", EndPointEnum.Web, "Visit not found"), (row.CorrelationId, row.ClinicId, row.UserId, row.Path, row.EndPoint, row.Message));
        var document = provider.Documents(m => m.ErrorCollectionName)[0];
        Assert.Equal(1, document["correlationId"].AsInt64);
        // The anonymous model is stored as its JSON text.
        Assert.Equal("{\"visitId\":5}", document["model"]);
        // The second error has a number of its own, which finds its document.
        Assert.Contains("Patient not found", (await provider.Get<IErrorLogSearchService>().GetByCorrelationIdAsync(2)).Exception);
    }

    [Fact]
    public async Task OutsideCallIsSentAndReachesBothStores()
    {
        var provider = TestHost.Build();
        var request = new HttpRequestMessage(HttpMethod.Post, "http://sms.test/send") { Content = new StringContent("{\"to\":\"0100\"}") };
        var service = provider.Get<IExternalApiLoggingService>();

        // This overload sends the request itself; the response below echoes the path that was
        // asked for.
        var response = await service.LogAsync(request, "SMS");
        var image = await service.LogAsync(new HttpRequestMessage(HttpMethod.Get, "http://sms.test/logo.png"), "SMS");

        Assert.Equal("{\"asked\":\"/send\"}", await response.Content.ReadAsStringAsync());
        // A binary body comes back byte for byte after being logged.
        Assert.Equal(TestHost.Png, await image.Content.ReadAsByteArrayAsync());
        var rows = provider.Get<SqlLoggingDbContext>().SqlExternalApiLogs.OrderBy(r => r.SqlExternalApiLogId).ToList();
        // The status 200, method and full URL are taken from the call, and ClinicId 7 from the
        // request's claims.
        Assert.Equal((1, "SMS", 200, "http://sms.test/send", "POST", 7), (rows[0].CorrelationId, rows[0].Source, rows[0].StatusCode, rows[0].RequestUrl, rows[0].Method, rows[0].ClinicId));
        Assert.Equal(2, rows[1].CorrelationId);
        var document = provider.Documents(m => m.ExternalApiCollectionName)[0];
        Assert.Equal(1, document["correlationId"].AsInt64);
        Assert.Equal("{\"to\":\"0100\"}", document["requestBody"]);
        Assert.Equal("{\"asked\":\"/send\"}", document["responseBody"]);
    }

    [Fact]
    public async Task SendThatThrowsReachesTheCallerAndNothingIsWritten()
    {
        var provider = TestHost.Build();

        // The send delegate throws, and an exception of the same type reaches the caller.
        await Assert.ThrowsAsync<HttpRequestException>(() => provider.Get<IExternalApiLoggingService>()
            .LogAsync(new HttpRequestMessage(HttpMethod.Get, "http://sms.test/status"), () => throw new HttpRequestException("down"), "SMS"));

        // With no response, nothing is logged in either store.
        Assert.Empty(provider.Get<SqlLoggingDbContext>().SqlExternalApiLogs);
        Assert.Empty(provider.Documents(m => m.ExternalApiCollectionName));
    }

    [Fact]
    public async Task CallsOfARegisteredClientAreLogged()
    {
        var provider = TestHost.Build();

        var response = await provider.GetRequiredService<IHttpClientFactory>().CreateClient(HttpClientRequestLogTypeEnum.WhatsApp).GetAsync("http://whatsapp.test/messages?id=3");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var row = Assert.Single(provider.Get<SqlLoggingDbContext>().SqlExternalApiLogs);
        // The source is the request's host, not the client's name.
        Assert.Equal(("whatsapp.test", "GET"), (row.Source, row.Method));
        Assert.Equal(row.CorrelationId, Assert.Single(provider.Documents(m => m.ExternalApiCollectionName))["correlationId"].AsInt64);
    }

    [Fact]
    public async Task IPLookupGoesThroughTheLoggedIPInfoClient()
    {
        var provider = TestHost.Build();

        var response = await provider.Get<IIPInfoInterceptor>().GetInfoAsync("203.0.113.5");

        // The lookup adds the configured token to the path as a query string.
        Assert.Equal("{\"asked\":\"/203.0.113.5?token=test-token\"}", await response.Content.ReadAsStringAsync());
        var row = Assert.Single(provider.Get<SqlLoggingDbContext>().SqlExternalApiLogs);
        // The logged URL is the one that was sent, query included.
        Assert.Equal(("ipinfo.io", "https://ipinfo.io/203.0.113.5?token=test-token"), (row.Source, row.RequestUrl));
        Assert.Single(provider.Documents(m => m.ExternalApiCollectionName));
    }

    [Fact]
    public void MissingIPInfoTokenFailsAtConstruction()
    {
        var provider = TestHost.Build(ipInfoToken: null);

        // A null token throws when the interceptor is built on resolution, not when it is first
        // called.
        Assert.Throws<ArgumentNullException>(() => provider.Get<IIPInfoInterceptor>());
    }
}
