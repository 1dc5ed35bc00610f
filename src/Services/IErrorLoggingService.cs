/*
 * Records an exception with the request's context and an optional model.
 */
using Microsoft.AspNetCore.Http;

namespace Chronicle.Services
{
    public interface IErrorLoggingService
    {
        Task LogErrorAsync(Exception ex, HttpContext context, object model = null);
    }
}
