/*
 * Entity Framework Core context for the SQL side of logging: audit, error and external API
 * records, plus browser and platform lookup tables that audit logs reference. A design-time
 * factory builds the same context from appsettings.json so EF tooling can create it outside the
 * running host.
 */
using Chronicle.Model.Sql;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.Extensions.Configuration;

namespace Chronicle;

public class SqlLoggingDbContext : DbContext
{
    public SqlLoggingDbContext(DbContextOptions<SqlLoggingDbContext> options)
        : base(options)
    {
    }

    public DbSet<SqlAuditLog> SqlAuditLogs { get; set; }

    public DbSet<SqlErrorLog> SqlErrorLogs { get; set; }

    public DbSet<SqlExternalApiLog> SqlExternalApiLogs { get; set; }

    public DbSet<BrowserType> BrowserTypes { get; set; }

    public DbSet<PlatformType> PlatformTypes { get; set; }
    
    /// <summary>
    /// Restrict makes the database reject deleting a browser or platform row while any audit log
    /// still references it, rather than cascading the delete to those logs.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder
            .Entity<BrowserType>()
            .HasMany(u => u.SqlAuditLog)
            .WithOne(u => u.BrowserType)
            .OnDelete(DeleteBehavior.Restrict);
        
        modelBuilder.Entity<PlatformType>()
            .HasMany(u => u.SqlAuditLog)
            .WithOne(u => u.PlatformType)
            .OnDelete(DeleteBehavior.Restrict);
    }
}

public class SqlLoggingDbContextFactory : IDesignTimeDbContextFactory<SqlLoggingDbContext>
{
    /// <summary>
    /// The JSON file is read from the build output folder and is required, so a missing
    /// appsettings.json fails here before any connection is attempted.
    /// </summary>
    public SqlLoggingDbContext CreateDbContext(string[] args)
    {
        var config = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
            .Build();

        var connectionString = config["Chronicle:Sql:ConnectionString"];
        // Whitespace-only values are rejected as well as absent ones.
        if (string.IsNullOrWhiteSpace(connectionString))
            throw new InvalidOperationException("Connection string for 'Chronicle:Sql:ConnectionString' is missing.");

        var optionsBuilder = new DbContextOptionsBuilder<SqlLoggingDbContext>();
        optionsBuilder.UseSqlServer(connectionString);
        return new SqlLoggingDbContext(optionsBuilder.Options);
    }
}
