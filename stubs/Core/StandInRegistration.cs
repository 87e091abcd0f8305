// Stand-in for the host platform: the registration helper the stand-in service groups share.
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s
{
    internal static class StandInRegistration
    {
        /// <summary>Adds the implementation as a singleton, and the same instance under <typeparamref name="TService"/>.</summary>
        internal static void AddBoth<TService, TImplementation>(IServiceCollection services)
            where TService : class
            where TImplementation : class, TService
        {
            services.AddSingleton<TImplementation>();
            services.AddSingleton<TService>(sp => sp.GetRequiredService<TImplementation>());
        }
    }
}
