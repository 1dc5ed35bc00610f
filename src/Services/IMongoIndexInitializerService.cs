using Microsoft.Extensions.Hosting;

namespace Chronicle.Services
{
    /// <summary>
    /// Its members are the hosted service's StartAsync and StopAsync.
    /// </summary>
    public interface IMongoIndexInitializerService : IHostedService
    {
    }
}
