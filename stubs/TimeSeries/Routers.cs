// Stand-in for the host platform: the ambient-simulation routers registered as ITimeSeriesManager / ITimeSeriesForecastDataManager.
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;

namespace FendaVia.Influx.Em2sExtensions.TimeSeries
{
    /// <summary>
    /// Picks the manager and container for the ambient simulation (InfluxAsyncQueryOptions): a simulation with custom
    /// managers (installed by UseCustomInfluxTimeSeriesManagers) gets its wrappers and its own container; no simulation,
    /// the REF one, an unknown id or a simulation without custom managers means real time (base managers, default container).
    /// </summary>
    internal sealed class SimulationRouting
    {
        private readonly IInfluxSimulationManager simulations;
        private readonly TimeSeriesDataContainerManager containers;

        public SimulationRouting(IInfluxSimulationManager simulations, TimeSeriesDataContainerManager containers)
        {
            this.simulations = simulations;
            this.containers = containers;
        }

        /// <summary>The ambient simulation's custom managers and container, or null (then real time).</summary>
        public (InfluxSimulationTimeSeriesManagers Managers, TimeSeriesDataContainer Container)? Current()
            => Of(simulations.GetSimulationFromCurrentContext());

        /// <summary>The custom managers of the simulation whose container this is, or null.</summary>
        public (InfluxSimulationTimeSeriesManagers Managers, TimeSeriesDataContainer Container)? OwnerOf(TimeSeriesDataContainer container)
            => Of(simulations.GetSimulations().FirstOrDefault(s => s.TimeSeriesDataContainer.Id == container.Id && s is InfluxSimulation { CustomTimeSeriesManagers: not null }));

        public TimeSeriesDataContainer RealTime => containers.Default;

        private static (InfluxSimulationTimeSeriesManagers, TimeSeriesDataContainer)? Of(IInfluxSimulation? simulation)
            => simulation is InfluxSimulation { CustomTimeSeriesManagers: { } managers } influxSimulation
                ? (managers, influxSimulation.TimeSeriesDataContainer)
                : null;
    }

    /// <summary>
    /// ITimeSeriesManager of the running host: each call goes to the ambient simulation's manager. A null container
    /// means the ambient simulation's container (the default container in real time); a given container is passed on.
    /// </summary>
    public class InfluxTimeSeriesManager : ITimeSeriesManager
    {
        private readonly SimulationRouting routing;
        private readonly TimeSeriesManager baseManager;

        public InfluxTimeSeriesManager(IInfluxSimulationManager simulations, TimeSeriesDataContainerManager containers, TimeSeriesManager baseManager)
        {
            routing = new SimulationRouting(simulations, containers);
            this.baseManager = baseManager;
        }

        /// <summary>
        /// The manager of the simulation that owns <paramref name="container"/>, or, for null, of the ambient simulation:
        /// its custom manager, else the base (real-time) manager.
        /// </summary>
        public ITimeSeriesManager GetTimeSeriesManager(TimeSeriesDataContainer? container)
            => (container is null ? routing.Current() : routing.OwnerOf(container))?.Managers.TimeSeriesManager ?? baseManager;

        public Task<DeletedDataSamplesResult> DeleteDataSamplesAsync(TimeSeriesDataSamplesDeletionCriteria criteria, TimeSeriesDataSamplesDeletionOptions options, TimeSeriesDataContainer? dataContainer, CancellationToken cancellationToken = default)
        {
            var (manager, container) = Resolve(dataContainer);
            return manager.DeleteDataSamplesAsync(criteria, options, container, cancellationToken);
        }

        public Task DeleteDataSamplesStatusRecordsAsync(TimeSeriesDataSamplesStatusRecordsDeletionCriteria criteria, TimeSeriesDataSamplesStatusRecordsDeletionOptions options, TimeSeriesDataContainer? dataContainer, CancellationToken cancellationToken = default)
        {
            var (manager, container) = Resolve(dataContainer);
            return manager.DeleteDataSamplesStatusRecordsAsync(criteria, options, container, cancellationToken);
        }

        public Task<ITimeSeriesProperties> GetPropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries, TimeSeriesDataContainer? dataContainer, CancellationToken cancellationToken = default)
        {
            var (manager, container) = Resolve(dataContainer);
            return manager.GetPropertiesAsync(timeSeries, container, cancellationToken);
        }

        public Task SavePropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries, ITimeSeriesPersistableProperties properties, TimeSeriesDataContainer? dataContainer, CancellationToken cancellationToken = default)
        {
            var (manager, container) = Resolve(dataContainer);
            return manager.SavePropertiesAsync(timeSeries, properties, container, cancellationToken);
        }

        public Task<SavedDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesDataSamples<TValue>> timeSeriesDataSamples, TimeSeriesDataContainer? dataContainer, CancellationToken cancellationToken = default)
        {
            var (manager, container) = Resolve(dataContainer);
            return manager.SaveDataSamplesAsync(timeSeriesDataSamples, container, cancellationToken);
        }

        public Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, InstantTimeSeriesQuery query, TimeSeriesDataContainer? dataContainer, CancellationToken cancellationToken = default)
        {
            var (manager, container) = Resolve(dataContainer);
            return manager.GetDataSamplesAsync(timeSeries, query, container, cancellationToken);
        }

        public Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, IntervalTimeSeriesQuery query, TimeSeriesDataContainer? dataContainer, CancellationToken cancellationToken = default)
        {
            var (manager, container) = Resolve(dataContainer);
            return manager.GetDataSamplesAsync(timeSeries, query, container, cancellationToken);
        }

        private (ITimeSeriesManager Manager, TimeSeriesDataContainer Container) Resolve(TimeSeriesDataContainer? dataContainer)
        {
            var current = routing.Current();
            return current is { } simulation
                ? (simulation.Managers.TimeSeriesManager, dataContainer ?? simulation.Container)
                : (baseManager, dataContainer ?? routing.RealTime);
        }
    }

    /// <summary>ITimeSeriesForecastDataManager of the running host, routed like <see cref="InfluxTimeSeriesManager"/>.</summary>
    public class InfluxForecastTimeSeriesManager : ITimeSeriesForecastDataManager
    {
        private readonly SimulationRouting routing;
        private readonly TimeSeriesForecastDataManager baseManager;

        public InfluxForecastTimeSeriesManager(IInfluxSimulationManager simulations, TimeSeriesDataContainerManager containers, TimeSeriesForecastDataManager baseManager)
        {
            routing = new SimulationRouting(simulations, containers);
            this.baseManager = baseManager;
        }

        /// <summary>Same rule as <see cref="InfluxTimeSeriesManager.GetTimeSeriesManager"/>, for forecasts.</summary>
        public ITimeSeriesForecastDataManager GetTimeSeriesForecastManager(TimeSeriesDataContainer? container)
            => (container is null ? routing.Current() : routing.OwnerOf(container))?.Managers.TimeSeriesForecastManager ?? baseManager;

        public Task<SavedForecastDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesForecastDataSamples<TValue>> timeSeriesForecastDataSamples, TimeSeriesDataContainer? dataContainer, CancellationToken cancellationToken = default)
        {
            var (manager, container) = Resolve(dataContainer);
            return manager.SaveDataSamplesAsync(timeSeriesForecastDataSamples, container, cancellationToken);
        }

        public Task<IReadOnlyList<TimeSeriesForecastDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, TimeSeriesForecastDataIntervalQuery query, TimeSeriesDataContainer? dataContainer, CancellationToken cancellationToken = default)
        {
            var (manager, container) = Resolve(dataContainer);
            return manager.GetDataSamplesAsync(timeSeries, query, container, cancellationToken);
        }

        public Task<IReadOnlyList<TimeSeriesForecasts>> GetForecastsAsync(IReadOnlyList<TimeSeriesBase> timeSeries, ForecastIntervalQuery query, TimeSeriesDataContainer? dataContainer, CancellationToken cancellationToken = default)
        {
            var (manager, container) = Resolve(dataContainer);
            return manager.GetForecastsAsync(timeSeries, query, container, cancellationToken);
        }

        private (ITimeSeriesForecastDataManager Manager, TimeSeriesDataContainer Container) Resolve(TimeSeriesDataContainer? dataContainer)
        {
            var current = routing.Current();
            return current is { } simulation
                ? (simulation.Managers.TimeSeriesForecastManager, dataContainer ?? simulation.Container)
                : (baseManager, dataContainer ?? routing.RealTime);
        }
    }
}
