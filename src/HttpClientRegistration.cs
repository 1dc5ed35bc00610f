/*
 * Registers six named HttpClient instances, each named by a HttpClientRequestLogTypeEnum member
 * for one external service, and adds ExternalApiLoggingHandler to each client's handler pipeline
 * so every outgoing request through these clients passes through that handler.
 */
using Chronicle.Middleware;
using HealthyPlusCore.Enums;
using HealthyPlusModel.Model.HttpClient;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

public static class HttpClientRegistration
{
    /// <summary>
    /// AddHttpMessageHandler resolves the handler from the container each time a client's pipeline
    /// is built, so ExternalApiLoggingHandler must itself be registered or client creation fails.
    /// </summary>
    public static void RegisterHttpClients(this IServiceCollection services)
    {
        services
            .AddHttpClient(HttpClientRequestLogTypeEnum.WhatsApp)
            .AddHttpMessageHandler<ExternalApiLoggingHandler>();

        services
            .AddHttpClient(HttpClientRequestLogTypeEnum.SMSEgypt)
            .AddHttpMessageHandler<ExternalApiLoggingHandler>();

        services
            .AddHttpClient(HttpClientRequestLogTypeEnum.IPInfo)
            .AddHttpMessageHandler<ExternalApiLoggingHandler>();

        services
            .AddHttpClient(HttpClientRequestLogTypeEnum.AllSys)
            .AddHttpMessageHandler<ExternalApiLoggingHandler>();

        services
            .AddHttpClient(HttpClientRequestLogTypeEnum.DalilalDwaa)
            .AddHttpMessageHandler<ExternalApiLoggingHandler>();

        services
            .AddHttpClient(HttpClientRequestLogTypeEnum.SMMControl)
            .AddHttpMessageHandler<ExternalApiLoggingHandler>();
    }
}
