// Stand-in for the host platform: registration of the time series and simulation stand-ins.
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Em2s.TimeSeries.Sql;
using FendaVia.Influx;
using FendaVia.Influx.Em2sExtensions.TimeSeries;
using FendaVia.Influx.SpecializedRepositories;
using Lordetro.Em2s.Application.TimeSeries;
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.TimeSeries
{
    public static class TimeSeriesStandIns
    {
        /// <summary>
        /// Adds the store, the base managers, the routers (as ITimeSeriesManager / ITimeSeriesForecastDataManager), the
        /// containers, the simulation manager, the repositories and the compute dispatcher factory, all singletons.
        /// Each concrete class is one instance, also exposed under its interface.
        /// </summary>
        public static IServiceCollection AddTimeSeriesStandIns(this IServiceCollection services)
        {
            services.AddSingleton<TimeSeriesStore>();
            services.AddSingleton<TimeSeriesManager>();
            services.AddSingleton<TimeSeriesForecastDataManager>();
            AddSingleton<ITimeSeriesDataContainerManager, TimeSeriesDataContainerManager>(services);
            AddSingleton<ITimeSeriesManager, InfluxTimeSeriesManager>(services);
            AddSingleton<ITimeSeriesForecastDataManager, InfluxForecastTimeSeriesManager>(services);
            AddSingleton<IInfluxSimulationManager, InfluxSimulationManager>(services);
            AddSingleton<ITimeSeriesByDataContainerRepository, TimeSeriesByDataContainerRepository>(services);
            AddSingleton<IPurgeTimeSeriesRepository, PurgeTimeSeriesRepository>(services);
            AddSingleton<IInfluxForecastsSqlRepositoryFactory, InfluxForecastsSqlRepositoryFactory>(services);
            AddSingleton<IComputeDispatcherFactory, ComputeDispatcherFactory>(services);
            return services;
        }

        private static void AddSingleton<TService, TImplementation>(IServiceCollection services)
            where TService : class
            where TImplementation : class, TService
        {
            services.AddSingleton<TImplementation>();
            services.AddSingleton<TService>(provider => provider.GetRequiredService<TImplementation>());
        }
    }
}
