/*
 * Searches SQL-stored audit logs, both as a paged listing and as lists of filter options, and
 * fetches one full log entry from a Mongo collection by correlation id. Search and SearchOptions
 * both build their query through GenerateQuery, so a page, its total and the option lists all
 * reflect the same filters. Each public method catches any exception, logs it together with the
 * request context when one exists, and returns null instead of rethrowing.
 */
using Chronicle.Model;
using Chronicle.Model.Mongo;
using Chronicle.Model.Search;
using Chronicle.Model.Sql;
using HealthyPlusCore.Enums;
using HealthyPlusCore.Helpers;
using HealthyPlusCore.Models;
using Microsoft.EntityFrameworkCore;
using MongoDB.Driver;

namespace Chronicle.Services;

public class AuditLogSearchService : ChronicleBaseService, IAuditLogSearchService
{
    public AuditLogSearchService(
        IErrorLoggingService errorLogger, 
        Microsoft.AspNetCore.Http.IHttpContextAccessor httpContextAccessor, 
        Microsoft.Extensions.Options.IOptions<ChronicleOptions> options, 
        SqlLoggingDbContext context, 
        HealthyPlusModel.HealthyPlusContext db) 
        : base(errorLogger, httpContextAccessor, options, context, db)
    {
    }

    /// <summary>
    /// Callers must handle a null result, because any failure returns null rather than throwing.
    /// </summary>
    public async Task<SearchResponseViewModel> Search(AuditLogSearchModel model)
    {
        try
        {
            var query = GenerateQuery(model);

            // The count runs before paging, so Total is the full match count. For example, 250
            // matches with Skip 40 and Take 20 give Total 250 and 20 rows, which are rows 41 to 60
            // in CorrelationId order.
            var total = await query.CountAsync();

            // The projection turns the device and the browser and platform names into strings.
            // Browser or Platform is null when the row has no related entry.
            var results = await query
                .Skip(model.Skip)
                .Take(model.Take)
                .Select(x => new
                {
                    x.CorrelationId,
                    x.SqlAuditLogId,
                    x.ClinicId,
                    x.Date,
                    x.UserId,
                    x.IP,
                    x.Controller,
                    x.Action,
                    x.Method,
                    x.StatusCode,
                    DeviceName = x.Device.ToString(),
                    Browser = x.BrowserType != null ? new
                    {
                        x.BrowserType.BrowserTypeId,
                        Name = x.BrowserType.Name.ToString(),
                        x.BrowserType.Version
                    } : null,
                    Platform = x.PlatformType != null ? new
                    {
                        x.PlatformType.PlatformTypeId,
                        Name = x.PlatformType.Name.ToString(),
                        x.PlatformType.Version,
                        x.PlatformType.Processor
                    } : null
                }).ToListAsync();

            return new SearchResponseViewModel
            {
                Total = total,
                Data = results
            };
        }
        catch (Exception ex)
        {
            // The error is logged only when a request context exists. Null is returned either way.
            if (_httpContextAccessor.HttpContext != null)
            {
                await _errorLogger.LogErrorAsync(ex, _httpContextAccessor.HttpContext, model);
            }
            return null;
        }
    }

    /// <summary>
    /// Each list is a separate distinct query over the same filtered set, so the options show only
    /// values that occur under the current filters.
    /// </summary>
    public async Task<object?> SearchOptions(AuditLogSearchModel model)
    {
        try
        {
            var query = GenerateQuery(model);

            // Nulls are excluded for user ids, clinic ids, controllers, actions and IPs. Devices,
            // endpoints and status codes get no null filter.
            var userIds = await query.Where(s => s.UserId != null).Select(s => s.UserId).Distinct().ToListAsync();
            var clinicIds = await query.Where(s => s.ClinicId != null).Select(s => s.ClinicId).Distinct().ToListAsync();
            var controllers = await query.Where(s => s.Controller != null).Select(s => s.Controller).Distinct().ToListAsync();
            var actions = await query.Where(s => s.Action != null).Select(s => s.Action).Distinct().ToListAsync();
            // These helpers are defined in the base class, and their results go out as Users and
            // Clinics.
            var users = await LoadUsers(userIds);
            var clinics = await LoadClinics(clinicIds);
            var ips = await query.Where(s => s.IP != null).Select(s => s.IP).Distinct().ToListAsync();
            var devices = await query.Select(s => s.Device).Distinct().ToListAsync();
            var endpoints = await query.Select(s => s.EndPoint).Distinct().ToListAsync();
            var statusCodes = await query.Select(s => s.StatusCode).Distinct().ToListAsync();

            return new
            {
                Controllers = controllers,
                Actions = actions,
                Users = users,
                Clinics = clinics,
                IPs = ips,
                DeviceTypes = devices,
                EndPoints = endpoints,
                StatusCodes = statusCodes
            };
        }
        catch (Exception ex)
        {
            if (_httpContextAccessor.HttpContext != null)
            {
                await _errorLogger.LogErrorAsync(ex, _httpContextAccessor.HttpContext, model);
            }
            return null;
        }
    }

    /// <summary>
    /// FirstOrDefaultAsync yields null when no document matches, so a missing entry and a failure
    /// look the same to the caller.
    /// </summary>
    public async Task<MongoAuditLog?> GetByCorrelationIdAsync(long correlationId)
    {
        try
        {
            var filter = Builders<MongoAuditLog>.Filter.Eq(log => log.CorrelationId, correlationId);
            var result = await _auditCollection.Find(filter).FirstOrDefaultAsync();
            return result;
        }
        catch (Exception ex)
        {
            if (_httpContextAccessor.HttpContext != null)
            {
                await _errorLogger.LogErrorAsync(ex, _httpContextAccessor.HttpContext, correlationId);
            }
            return null;
        }
    }

    /// <summary>
    /// The date normalising below gives the same result if it runs again on the same model: an end
    /// of 23:59:59.9999999 resets to midnight and then extends to the same end. So reusing one
    /// model for Search and then SearchOptions keeps the same range.
    /// </summary>
    private IQueryable<SqlAuditLog> GenerateQuery(AuditLogSearchModel model)
    {
        // This writes back into the caller's model, so the widened dates stay visible after the
        // call. For example, a DateTo of 10:30 on a given day becomes 23:59:59.9999999 that day, so
        // the whole final day is included.
        model.DateFrom = DateTimeHelper.ChangeTime(model.DateFrom, 0, 0, 0, 0);
        model.DateTo = DateTimeHelper.ChangeTime(model.DateTo, 0, 0, 0, 0)?.AddDays(1).AddTicks(-1);

        var query = _context.SqlAuditLogs
            .Include(s => s.BrowserType)
            .Include(s => s.PlatformType)
            .AsQueryable();

        // Every criterion that is set adds a condition, and all conditions must hold together.
        // Criteria that are unset or empty are skipped, so an empty model matches every row.
        if (model.ClinicId.HasValue)
        {
            query = query.Where(s => s.ClinicId == model.ClinicId);
        }

        if (!string.IsNullOrEmpty(model.Controller))
        {
            // Controller, Action, IP and UserId use substring matching. For example, a filter of
            // "Aud" matches "AuditLog".
            query = query.Where(s => s.Controller != null && s.Controller.Contains(model.Controller));
        }


        if (!string.IsNullOrEmpty(model.Action))
        {
            query = query.Where(s => s.Action != null && s.Action.Contains(model.Action));
        }

        if (model.EndPoint.HasValue)
        {
            query = query.Where(s => s.EndPoint == model.EndPoint);
        }

        if (model.Device.HasValue)
        {
            query = query.Where(s => s.Device == model.Device);
        }

        if (model.StatusCode.HasValue)
        {
            query = query.Where(s => s.StatusCode == model.StatusCode);
        }

        if (!string.IsNullOrEmpty(model.IP))
        {
            query = query.Where(s => s.IP != null && s.IP.Contains(model.IP));
        }

        if (!string.IsNullOrEmpty(model.UserId))
        {
            query = query.Where(s => s.UserId != null && s.UserId.Contains(model.UserId));
        }

        // Both bounds are inclusive, and they were already widened to whole days above.
        if (model.DateFrom.HasValue)
        {
            query = query.Where(s => s.Date >= model.DateFrom);
        }

        if (model.DateTo.HasValue)
        {
            query = query.Where(s => s.Date <= model.DateTo);
        }

        // A fixed order by CorrelationId gives Skip and Take a stable sequence. Without it,
        // successive pages could overlap or miss rows.
        query = query.OrderBy(s => s.CorrelationId);

        return query;
    }
}
