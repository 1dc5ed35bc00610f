/*
 * Logs an outside HTTP call under a source, sending it either itself or through a given delegate.
 */
namespace Chronicle.Services
{
    public interface IExternalApiLoggingService
    {
        Task<HttpResponseMessage> LogAsync(HttpRequestMessage request, string source);

        Task<HttpResponseMessage> LogAsync(HttpRequestMessage request, Func<Task<HttpResponseMessage>> send, string source);
    }
}
