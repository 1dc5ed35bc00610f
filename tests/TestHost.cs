using System.Security.Claims;
using Chronicle.Services;
using HealthyPlusModel;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Chronicle.Tests;

/// <summary>
/// The library wired as a host wires it, on SQLite in memory, with the current request set.
/// </summary>
public static class TestHost
{
    public static IServiceProvider Build(string path = "/api/visits", Action<HttpRequest> request = null)
    {
        var httpContext = new DefaultHttpContext();
        httpContext.Request.Path = path;
        httpContext.Request.Headers.UserAgent = "Mozilla/5.0 (Windows NT 10.0; Win64; x64) Chrome/120.0 Safari/537.36";
        httpContext.User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("ClinicId", "7"), new Claim(ClaimTypes.NameIdentifier, "user-1") }));
        request?.Invoke(httpContext.Request);

        var services = new ServiceCollection();
        services.AddSingleton<IHttpContextAccessor>(new HttpContextAccessor { HttpContext = httpContext });
        var healthyPlus = new SqliteConnection("DataSource=:memory:");
        healthyPlus.Open();
        services.AddDbContext<HealthyPlusContext>(o => o.UseSqlite(healthyPlus));
        services.AddScoped<IUserInterfaceService, UserInterfaceService>();

        var provider = services.BuildServiceProvider();
        provider.GetRequiredService<HealthyPlusContext>().Database.EnsureCreated();
        return provider;
    }
}
