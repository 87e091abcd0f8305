// Stand-in for the host platform: the store-backed repositories (series per container, container purge, forecast deletion).
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.SpecializedRepositories
{
    public interface ITimeSeriesByDataContainerRepository
    {
        Task<IReadOnlyList<Guid>> GetTimeSeriesIdByContainerIdAsync(int containerId);

        Task<IReadOnlyList<int>> GetContainersIdByTimeSeriesIdAsync(Guid timeSeriesId);
    }

    public interface IPurgeTimeSeriesRepository
    {
        void PurgeDataContainer(TimeSeriesDataContainer container, CancellationToken cancellationToken);
    }

    /// <summary>Which series have observed samples or forecasts in a container, and the reverse.</summary>
    public class TimeSeriesByDataContainerRepository : ITimeSeriesByDataContainerRepository
    {
        private readonly TimeSeriesStore store;

        public TimeSeriesByDataContainerRepository(TimeSeriesStore store)
        {
            this.store = store;
        }

        public Task<IReadOnlyList<Guid>> GetTimeSeriesIdByContainerIdAsync(int containerId) => Task.FromResult(store.GetSeriesIds(containerId));

        public Task<IReadOnlyList<int>> GetContainersIdByTimeSeriesIdAsync(Guid timeSeriesId) => Task.FromResult(store.GetContainerIds(timeSeriesId));
    }

    /// <summary>Deletes all the data (samples, forecasts, properties) of a container.</summary>
    public class PurgeTimeSeriesRepository : IPurgeTimeSeriesRepository
    {
        private readonly TimeSeriesStore store;

        public PurgeTimeSeriesRepository(TimeSeriesStore store)
        {
            this.store = store;
        }

        public void PurgeDataContainer(TimeSeriesDataContainer container, CancellationToken cancellationToken) => store.PurgeContainer(container.Id);
    }
}

namespace FendaVia.Em2s.TimeSeries.Sql
{
    /// <summary>
    /// Forecast cleaning before a preset is applied (ApplyPresetOnScenarioTask): ForecastTime is the scenario's
    /// simulation time and DeletionTime the copy start time. The preset copy then saves a forecast issued at that
    /// simulation time with samples from the copy start time on, so the rule deletes, in every forecast issued at or
    /// after ForecastTime, the samples at or after DeletionTime; earlier samples are kept.
    /// </summary>
    public class ForecastSamplesDeletionCriteria
    {
        public DateTime DeletionTime { get; set; }

        public DateTime ForecastTime { get; set; }
    }

    public interface IForecastsSqlRepository<TValue>
    {
        Task DeleteForecastsSamplesAsync(ForecastSamplesDeletionCriteria deletionCriteria, TimeSeriesBase<TValue> timeSeries, IEnumerable<int> simulationsIds, CancellationToken cancellationToken = default);
    }

    public interface IInfluxForecastsSqlRepositoryFactory
    {
        IForecastsSqlRepository<double> DoubleForecastsSqlRepository { get; }

        IForecastsSqlRepository<TableField> BinaryForecastsSqlRepository { get; }
    }

    /// <summary>Deletes forecast samples of a series in the containers whose ids are given (the module passes container ids).</summary>
    public class ForecastsSqlRepository<TValue> : IForecastsSqlRepository<TValue>
    {
        private readonly TimeSeriesStore store;

        public ForecastsSqlRepository(TimeSeriesStore store)
        {
            this.store = store;
        }

        public Task DeleteForecastsSamplesAsync(ForecastSamplesDeletionCriteria deletionCriteria, TimeSeriesBase<TValue> timeSeries, IEnumerable<int> simulationsIds, CancellationToken cancellationToken = default)
        {
            foreach (var containerId in simulationsIds)
            {
                store.DeleteForecastSamples(containerId, timeSeries.Id, deletionCriteria.ForecastTime, deletionCriteria.DeletionTime);
            }

            return Task.CompletedTask;
        }
    }

    public class InfluxForecastsSqlRepositoryFactory : IInfluxForecastsSqlRepositoryFactory
    {
        public InfluxForecastsSqlRepositoryFactory(TimeSeriesStore store)
        {
            DoubleForecastsSqlRepository = new ForecastsSqlRepository<double>(store);
            BinaryForecastsSqlRepository = new ForecastsSqlRepository<TableField>(store);
        }

        public IForecastsSqlRepository<double> DoubleForecastsSqlRepository { get; }

        public IForecastsSqlRepository<TableField> BinaryForecastsSqlRepository { get; }
    }
}
