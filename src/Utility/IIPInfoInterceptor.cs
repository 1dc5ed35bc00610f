/*
 * Declares an asynchronous IP address lookup that returns the raw HTTP response.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace Chronicle.Utility;

public interface IIPInfoInterceptor
{
    Task<HttpResponseMessage> GetInfoAsync(string ip);
}
