using Chronicle.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Chronicle.Middleware
{
    /// <summary>
    /// Logs every call of a named client through IExternalApiLoggingService, with the request's
    /// host as the source. The handler outlives requests, so a call made during a request is logged
    /// by that request's service; one made outside any request by the handler's own.
    /// </summary>
    public class ExternalApiLoggingHandler : DelegatingHandler
    {
        private readonly IExternalApiLoggingService _externalApiLogger;
        private readonly IHttpContextAccessor _httpContextAccessor;

        public ExternalApiLoggingHandler(IExternalApiLoggingService externalApiLogger, IHttpContextAccessor httpContextAccessor)
        {
            _externalApiLogger = externalApiLogger;
            _httpContextAccessor = httpContextAccessor;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var externalApiLogger = _httpContextAccessor.HttpContext?.RequestServices?.GetService<IExternalApiLoggingService>() ?? _externalApiLogger;
            return externalApiLogger.LogAsync(request, () => base.SendAsync(request, cancellationToken), request.RequestUri?.Host);
        }
    }
}
