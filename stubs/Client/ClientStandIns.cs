// Stand-in for the host platform: registration of the client/dashboard and rainfall stand-in services.
using FendaVia.Influx.Rainfall.Execution;
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Influx.Client
{
    public static class ClientStandIns
    {
        /// <summary>
        /// Adds the rainfall computation service, and the data-source discriminator converter to the MVC JSON options
        /// (the client JSON of dashboards and details pages is read and written with them).
        /// </summary>
        public static IServiceCollection AddClientStandIns(this IServiceCollection services)
        {
            services.AddSingleton<IRainfallComputationService, RainfallComputationService>();
            services.Configure<Microsoft.AspNetCore.Mvc.JsonOptions>(options => options.JsonSerializerOptions.Converters.Add(new DataSourceJsonConverter()));
            return services;
        }
    }
}
