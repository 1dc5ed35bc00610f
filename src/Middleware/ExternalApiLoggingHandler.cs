using Chronicle.Services;

namespace Chronicle.Middleware
{
    /// <summary>
    /// Logs every call of a named client through IExternalApiLoggingService, with the request's
    /// host as the source.
    /// </summary>
    public class ExternalApiLoggingHandler : DelegatingHandler
    {
        private readonly IExternalApiLoggingService _externalApiLogger;

        public ExternalApiLoggingHandler(IExternalApiLoggingService externalApiLogger)
        {
            _externalApiLogger = externalApiLogger;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            return _externalApiLogger.LogAsync(request, () => base.SendAsync(request, cancellationToken), request.RequestUri?.Host);
        }
    }
}
