/*
 * Fetches IP address details from the ipinfo service, adding the configured token to each request
 * and returning the unparsed response.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using HealthyPlusModel.Model.HttpClient;
using Microsoft.Extensions.Configuration;

namespace Chronicle.Utility;

public class IPInfoInterceptor:IIPInfoInterceptor
{
    private readonly HttpClient _httpClient;
    private readonly string _token;

    public IPInfoInterceptor(IConfiguration config, IHttpClientFactory httpClientFactory)
    {
        // A missing token makes construction fail, so the problem shows up before any lookup is
        // attempted.
        _token = config["Chronicle:IPInfoToken"] ?? 
                 throw new ArgumentNullException("IPInfo token is missing");
        _httpClient = httpClientFactory.CreateClient(HttpClientRequestLogTypeEnum.IPInfo);
        _httpClient.BaseAddress = new Uri("https://ipinfo.io/");
    }

    public async Task<HttpResponseMessage> GetInfoAsync(string ip)
    {
        try
        {
            var request = new HttpRequestMessage(HttpMethod.Get, ip + "?token=" + _token);
            return await _httpClient.SendAsync(request);
        }
        catch (Exception ex)
        {
            // Error status codes are returned, not thrown; exceptions from building or sending the
            // request are wrapped with the original kept as inner exception.
            throw new Exception("Request action failed", ex);
        }
    }
}
