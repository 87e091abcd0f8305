// Stand-in for the host platform: registration of the client/dashboard and rainfall stand-in services.
using FendaVia.Influx.Rainfall.Execution;
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Influx.Client
{
    public static class ClientStandIns
    {
        /// <summary>
        /// Adds the rainfall computation service. The dashboard JSON needs no MVC option: the data-source
        /// discriminator is handled by the converter declared on <see cref="DataSourceBase"/>.
        /// </summary>
        public static IServiceCollection AddClientStandIns(this IServiceCollection services)
        {
            services.AddSingleton<IRainfallComputationService, RainfallComputationService>();
            return services;
        }
    }
}
