// Stand-in for the host platform: registration of the time series and simulation stand-ins.
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Em2s.TimeSeries.Sql;
using FendaVia.Influx;
using FendaVia.Influx.Em2sExtensions.TimeSeries;
using FendaVia.Influx.SpecializedRepositories;
using Lordetro.Em2s.Application.TimeSeries;
using Microsoft.Extensions.DependencyInjection;
using static FendaVia.Em2s.StandInRegistration;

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
            AddBoth<ITimeSeriesDataContainerManager, TimeSeriesDataContainerManager>(services);
            AddBoth<ITimeSeriesManager, InfluxTimeSeriesManager>(services);
            AddBoth<ITimeSeriesForecastDataManager, InfluxForecastTimeSeriesManager>(services);
            AddBoth<IInfluxSimulationManager, InfluxSimulationManager>(services);
            AddBoth<ITimeSeriesByDataContainerRepository, TimeSeriesByDataContainerRepository>(services);
            AddBoth<IPurgeTimeSeriesRepository, PurgeTimeSeriesRepository>(services);
            AddBoth<IInfluxForecastsSqlRepositoryFactory, InfluxForecastsSqlRepositoryFactory>(services);
            AddBoth<IComputeDispatcherFactory, ComputeDispatcherFactory>(services);
            return services;
        }
    }
}
