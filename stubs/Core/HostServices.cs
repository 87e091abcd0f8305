// Stand-in for the host platform: the host's service locator and the root container it is built on.
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s
{
    /// <summary>The host's service locator; only the generic form is called.</summary>
    public interface IServiceProvider
    {
        T GetService<T>();
    }

    /// <summary>Host locator over the stand-in host's dependency-injection container.</summary>
    public class ServiceProviderAdapter : IServiceProvider
    {
        public ServiceProviderAdapter(System.IServiceProvider services)
        {
            Services = services;
        }

        public System.IServiceProvider Services { get; }

        public T GetService<T>() => Services.GetRequiredService<T>();
    }

    /// <summary>
    /// The root container of the running stand-in host, set by the runtime when it starts, for the host objects
    /// that are not created by dependency injection (entities, time series, simulations).
    /// </summary>
    public static class HostServices
    {
        public static System.IServiceProvider Services { get; set; } = null!;

        public static T Get<T>() where T : notnull => Services.GetRequiredService<T>();
    }
}
