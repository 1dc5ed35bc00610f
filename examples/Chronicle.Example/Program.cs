// The host's part of using Chronicle, and no more: the library's services registered and called as
// an ASP.NET Core application does, with SQLite in memory standing in for SQL Server and the Mongo
// stand-in from stubs/ for a MongoDB server.
using System.Net;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Text.Json;
using Chronicle;
using Chronicle.Middleware;
using Chronicle.Model;
using Chronicle.Model.Mongo;
using Chronicle.Model.Search;
using Chronicle.Model.Sql;
using Chronicle.Services;
using HealthyPlusCore.Enums;
using HealthyPlusModel;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Stubs;
using Wangkanai.Detection.Services;

using var mongo = new MongoStandIn();
// The content root is the binary's folder, so appsettings files there are found whatever the
// working directory is.
var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings { Args = args, ContentRootPath = AppContext.BaseDirectory });
// The stand-in listens on a free port, so its address is only known now.
builder.Configuration["Chronicle:Mongo:ConnectionString"] = mongo.ConnectionString;

var services = builder.Services;
// The options are bound when first read, so the connection string written into this section above
// is included.
services.Configure<ChronicleOptions>(builder.Configuration.GetSection("Chronicle"));
services.AddHttpContextAccessor();
// An in-memory SQLite database lives only while a connection to it is open. Opening it here and
// giving every context this one connection keeps tables and rows across scopes.
var logs = new SqliteConnection("DataSource=:memory:");
logs.Open();
services.AddDbContext<SqlLoggingDbContext>(o => o.UseSqlite(logs));
// A second connection, and so a second in-memory database, for the host application's own data.
var healthyPlus = new SqliteConnection("DataSource=:memory:");
healthyPlus.Open();
services.AddDbContext<HealthyPlusContext>(o => o.UseSqlite(healthyPlus));
// Scoped means one instance per scope, which in ASP.NET Core is one per request, sharing that
// scope's contexts.
services.AddScoped<IErrorLoggingService, ErrorLoggingService>();
services.AddScoped<IAuditLoggingService, AuditLoggingService>();
services.AddScoped<IExternalApiLoggingService, ExternalApiLoggingService>();
services.AddScoped<IAuditLogSearchService, AuditLogSearchService>();
services.AddScoped<IErrorLogSearchService, ErrorLogSearchService>();
services.AddScoped<IExternalApiLogSearchService, ExternalApiLogSearchService>();
services.AddScoped<IDetectionService, DetectionService>();
services.AddHostedService<MongoIndexInitializerService>();
services.AddTransient<ExternalApiLoggingHandler>();
services.RegisterHttpClients();
using var host = builder.Build();

// What a host must have: the schema, one browser and one platform row, one user and one clinic.
using (var scope = host.Services.CreateScope())
{
    // EnsureCreated builds the schema from the model without migrations. The Chrome and Windows
    // rows match what is detected from the request's User-Agent below; audit logging refuses a
    // browser that has no row.
    var logContext = scope.ServiceProvider.GetRequiredService<SqlLoggingDbContext>();
    logContext.Database.EnsureCreated();
    logContext.BrowserTypes.Add(new BrowserType { Name = BrowserEnum.Chrome });
    logContext.PlatformTypes.Add(new PlatformType { Name = PlatformEnum.Windows });
    logContext.SaveChanges();
    var db = scope.ServiceProvider.GetRequiredService<HealthyPlusContext>();
    db.Database.EnsureCreated();
    // This user id and clinic id match the claims set on the request below.
    db.Mangers.Add(new Manger { Id = "user-1", Name = "Mona", Email = "mona@clinic.example" });
    db.Clinics.Add(new Clinic { ClinicId = 7, Name = "North Clinic", Email = "north@clinic.example" });
    db.SaveChanges();
}
await host.StartAsync();

// The current request, as ASP.NET Core would set it.
var httpContext = new DefaultHttpContext();
httpContext.Request.Path = "/api/visits";
httpContext.Request.Headers.UserAgent = "Mozilla/5.0 (Windows NT 10.0; Win64; x64) Chrome/120.0 Safari/537.36";
// GetClinicId and GetUserId read these two claims; a ClinicId that is not a number gives null.
httpContext.User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("ClinicId", "7"), new Claim(ClaimTypes.NameIdentifier, "user-1") }));
// The accessor keeps the context in async-local state, so setting it here makes it visible to the
// awaited calls that follow.
host.Services.GetRequiredService<IHttpContextAccessor>().HttpContext = httpContext;

using (var scope = host.Services.CreateScope())
{
    var request = scope.ServiceProvider;
    await request.GetRequiredService<IErrorLoggingService>().LogErrorAsync(new InvalidOperationException("Visit 5 not found"), httpContext, new { visitId = 5 });
    // This overload takes the send as a delegate; here it returns a canned 200 response, so
    // nothing leaves the process.
    await request.GetRequiredService<IExternalApiLoggingService>().LogAsync(
        new HttpRequestMessage(HttpMethod.Post, "https://sms.example/send") { Content = new StringContent("{\"to\":\"0100\"}") },
        () => Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("{\"sent\":true}") }),
        "SMS");
    await request.GetRequiredService<IAuditLoggingService>().LogAsync(
        new MongoAuditLog { RequestBody = "{\"visitId\":5}", ResponseBody = "{\"error\":\"not found\"}" },
        new SqlAuditLog { Controller = "Visits", Action = "Get", Date = DateTime.UtcNow, UserId = "user-1", ClinicId = 7, StatusCode = HttpStatusCode.NotFound },
        request.GetRequiredService<IDetectionService>());
}

using (var scope = host.Services.CreateScope())
{
    var search = scope.ServiceProvider;
    Console.WriteLine("audit: " + Json(await search.GetRequiredService<IAuditLogSearchService>().Search(new AuditLogSearchModel { Take = 10 })));
    Console.WriteLine("errors: " + Json(await search.GetRequiredService<IErrorLogSearchService>().Search(new ErrorLogSearchModel { Take = 10 })));
    Console.WriteLine("external: " + Json(await search.GetRequiredService<IExternalApiLogSearchService>().Search(new ExternalApiLogSearchModel { Take = 10 })));
    // A correlation number is one past the larger of the table's newest and the last one given
    // out, so the first external call in an empty table gets 1.
    Console.WriteLine("document 1: " + Json(await search.GetRequiredService<IExternalApiLogSearchService>().GetByCorrelationIdAsync(1)));
}
await host.StopAsync();

static string Json(object value) => JsonSerializer.Serialize(value, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
