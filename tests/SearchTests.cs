/*
 * Checks the three log search services against one set of data. ThreeRequests logs three requests,
 * each with an error, an outside call and an audit entry. Each test then resolves one search
 * service and checks paging, a filter, the option lists and the lookup by correlation number.
 * Results are turned into JsonElement and read by property name, so the tests depend only on the
 * names the services return.
 */
using System.Text.Json;
using Chronicle.Model.Search;
using Chronicle.Services;
using HealthyPlusModel;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Chronicle.Tests;

public class SearchTests
{
    /// <summary>
    /// Three requests of a host, each logging an error, an outside call and its audit entry, so
    /// that each log kind holds the correlation numbers 1, 2 and 3; user-1 and clinic 7 are named.
    /// </summary>
    private static async Task<IServiceProvider> ThreeRequests()
    {
        var provider = LoggingTests.WithBrowserAndPlatform(TestHost.Build());
        var healthyPlus = provider.Get<HealthyPlusContext>();
        // Seeds the user and clinic whose ids match the NameIdentifier and ClinicId claims that
        // TestHost.Build puts on the request, so the option lists can show their names.
        healthyPlus.Mangers.Add(new Manger { Id = "user-1", Name = "Mona", Email = "mona@clinic.test" });
        healthyPlus.Clinics.Add(new Clinic { ClinicId = 7, Name = "North Clinic" });
        healthyPlus.SaveChanges();

        // One HttpContext serves all three loops, so every error carries the same path; that is
        // why the error options list a single path.
        var httpContext = provider.GetRequiredService<IHttpContextAccessor>().HttpContext;
        foreach (var controller in new[] { "Visits", "Patients", "Visits" })
        {
            await provider.Get<IErrorLoggingService>().LogErrorAsync(new Exception($"{controller} failed"), httpContext);
            await provider.Get<IExternalApiLoggingService>().LogAsync(new HttpRequestMessage(HttpMethod.Get, $"http://sms.test/{controller}"), "SMS");
            await LoggingTests.LogAudit(provider, controller);
        }
        return provider;
    }

    private static JsonElement Json(object value) => JsonSerializer.SerializeToElement(value);

    /// <summary>
    /// Property names are passed in because the audit and outside-call options use Users and
    /// Clinics, while the error options use users and clinics.
    /// </summary>
    private static void AssertNamesUserAndClinic(JsonElement options, string users, string clinics)
    {
        Assert.Equal("Mona", Assert.Single(options.GetProperty(users).EnumerateArray()).GetProperty("Name").GetString());
        Assert.Equal("North Clinic", Assert.Single(options.GetProperty(clinics).EnumerateArray()).GetProperty("Name").GetString());
    }

    [Fact]
    public async Task AuditLogSearch()
    {
        var service = (await ThreeRequests()).Get<IAuditLogSearchService>();

        // Skip 1 and Take 1 pick the second of three entries, and Total still counts all three.
        // The test expects that row to be correlation 2 from the Patients loop.
        var page = await service.Search(new AuditLogSearchModel { Skip = 1, Take = 1 });
        Assert.Equal(3, page.Total);
        var row = Assert.Single(Json(page.Data).EnumerateArray());
        Assert.Equal((2, "Patients", "Chrome"), (row.GetProperty("CorrelationId").GetInt64(), row.GetProperty("Controller").GetString(), row.GetProperty("Browser").GetProperty("Name").GetString()));

        var options = Json(await service.SearchOptions(new AuditLogSearchModel()));
        // Visits is logged twice but listed once, and Order sorts the names so the check does not
        // depend on the service's order.
        Assert.Equal(new[] { "Patients", "Visits" }, options.GetProperty("Controllers").EnumerateArray().Select(c => c.GetString()).Order());
        AssertNamesUserAndClinic(options, "Users", "Clinics");

        Assert.Equal("{\"patient\":1}", (await service.GetByCorrelationIdAsync(3)).RequestBody);
    }

    [Fact]
    public async Task ErrorLogSearch()
    {
        var service = (await ThreeRequests()).Get<IErrorLogSearchService>();

        // Only the second loop's message contains Patients, so there is one match, with
        // correlation 2.
        var result = await service.Search(new ErrorLogSearchModel { Message = "Patients", Take = 10 });
        Assert.Equal(1, result.Total);
        Assert.Equal(2, Json(result.Data)[0].GetProperty("CorrelationId").GetInt64());

        var options = Json(await service.SearchOptions(new ErrorLogSearchModel()));
        Assert.Equal("/api/visits", Assert.Single(options.GetProperty("paths").EnumerateArray()).GetString());
        AssertNamesUserAndClinic(options, "users", "clinics");

        Assert.Contains("Visits failed", (await service.GetByCorrelationIdAsync(3)).Exception);
    }

    [Fact]
    public async Task ExternalApiLogSearch()
    {
        var service = (await ThreeRequests()).Get<IExternalApiLogSearchService>();

        var result = await service.Search(new ExternalApiLogSearchModel { RequestUrl = "Visits", Take = 10 });
        // Loops 1 and 3 call /Visits and loop 2 calls /Patients, so the filter keeps correlations
        // 1 and 3, in that order.
        Assert.Equal(new long[] { 1, 3 }, Json(result.Data).EnumerateArray().Select(r => r.GetProperty("CorrelationId").GetInt64()));

        var options = Json(await service.SearchOptions(new ExternalApiLogSearchModel()));
        Assert.Equal("SMS", Assert.Single(options.GetProperty("Source").EnumerateArray()).GetString());
        AssertNamesUserAndClinic(options, "Users", "Clinics");

        // The outside answer echoes the path asked for, so correlation 2, sent to /Patients, holds
        // that path in its response body.
        Assert.Equal("{\"asked\":\"/Patients\"}", (await service.GetByCorrelationIdAsync(2)).ResponseBody);
    }

    [Fact]
    public async Task SearchRules()
    {
        var service = (await ThreeRequests()).Get<IAuditLogSearchService>();
        var today = DateTime.UtcNow.Date;

        // Dates are widened to whole days: a DateTo at midnight still matches the day's entries,
        // a DateFrom late in the day still matches them too.
        Assert.Equal(3, (await service.Search(new AuditLogSearchModel { DateTo = today, Take = 10 })).Total);
        // 23.9 hours puts DateFrom at 23:54 today, later than the entries, yet all three still
        // count.
        Assert.Equal(3, (await service.Search(new AuditLogSearchModel { DateFrom = today.AddHours(23.9), Take = 10 })).Total);
        // A DateTo of the previous day, even widened to that day's end, stops before today's
        // entries, so none match.
        Assert.Equal(0, (await service.Search(new AuditLogSearchModel { DateTo = today.AddDays(-1), Take = 10 })).Total);

        // A text filter matches part of a value.
        Assert.Equal(2, (await service.Search(new AuditLogSearchModel { Controller = "isit", Take = 10 })).Total);

        // An unknown correlation number gives null.
        Assert.Null(await service.GetByCorrelationIdAsync(99));
    }
}
