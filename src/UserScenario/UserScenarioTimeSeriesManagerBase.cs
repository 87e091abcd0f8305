/*
 * For one scenario data container, keeps the ids of the time series the container holds and the
 * template's series that may be copied. It also records, per simulation, the time range over which
 * each series has been changed. The constructor reads the container's series ids synchronously and
 * indexes the allowed series by id. Subclasses build TimeSeriesChange values from written samples
 * and pass them to PushTimeSeriesSimulationChanges, which inserts or widens one database row per
 * simulation and series. Series registered through AddTimeSeriesInstancesToContainer are then
 * found by IsTimeSeriesInScenarioContainer.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Scenario.UserScenario;
using FendaVia.Influx.SpecializedRepositories;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace FendaVia.Influx.Scenario.UserScenario
{
    public class UserScenarioTimeSeriesManagerBase
    {
        /// <summary>
        /// Reduces a batch of samples for one series to its earliest and latest sample time.
        /// Samples at 10:00, 08:00 and 09:00 give StartTime 08:00 and EndTime 10:00. Min and Max
        /// throw InvalidOperationException on an empty set, so at least one sample is required.
        /// </summary>
        protected class TimeSeriesChange
        {
            public TimeSeriesChange(ITimeSeriesDataSamples series)
            {
                StartTime = series.DataSamples.Min(e => e.Time);
                EndTime = series.DataSamples.Max(e => e.Time);
                TimeSeriesId = series.TimeSeries.Id;
            }

            /// <summary>
            /// Computes the same range from a separate sample list. The samples are enumerated
            /// twice, once for each bound.
            /// </summary>
            public TimeSeriesChange(ITimeSeries series, IEnumerable<IDataSample> samples)
            {
                StartTime = samples.Min(e => e.Time);
                EndTime = samples.Max(e => e.Time);
                TimeSeriesId = series.Id;
            }

            public DateTime StartTime { get; }
            public DateTime EndTime { get; }

            public Guid TimeSeriesId { get; }
        }

        private readonly SemaphoreSlim semaphoreSlim;
        private readonly ISpecializedRepositoriesFactory specializedRepositoriesFactory;

        /// <summary>
        /// Used as a concurrent set: key and value are both the series id, and only keys are looked
        /// up.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Guid> timeSeriesInstances;

        protected readonly TimeSeriesDataContainer scenarioContainer;

        /// <summary>
        ///     List of allowed time series to be copied from application time series
        /// </summary>
        protected readonly Dictionary<Guid, TimeSeriesBase> allowedTimeSeriesToCopy;

        public UserScenarioTimeSeriesManagerBase
        (
            TimeSeriesDataContainer scenarioContainer,
            UserScenarioTemplate template,
            ISpecializedRepositoriesFactory specializedRepositoriesFactory,
            ITimeSeriesByDataContainerRepository timeSeriesByDataContainerRepository
        )
        {
            // A count of one serializes concurrent pushes, so two pushes for the same new series
            // cannot both insert a row.
            semaphoreSlim = new SemaphoreSlim(1);
            this.specializedRepositoriesFactory = specializedRepositoriesFactory;

            this.scenarioContainer = scenarioContainer;

            // Blocks on the asynchronous repository call, so constructing the manager waits for
            // this database read.
            IReadOnlyList<Guid> scenarioContainerTimeSeries = timeSeriesByDataContainerRepository.GetTimeSeriesIdByContainerIdAsync(scenarioContainer.Id).GetAwaiter().GetResult();

            // Seeds the set with the series already in the container. A duplicate id in the
            // repository result makes ToDictionary throw ArgumentException.
            timeSeriesInstances = new ConcurrentDictionary<Guid, Guid>(scenarioContainerTimeSeries.ToDictionary(i => i, i => i));

            // Keyed by series id, so two template entries with the same Id make ToDictionary
            // throw.
            allowedTimeSeriesToCopy = template.GetTimeSeriesToCopy().ToDictionary
            (t => t.Id, t => t);
        }

        protected async Task PushTimeSeriesSimulationChanges(int simulationId, IEnumerable<TimeSeriesChange> changes, CancellationToken cancellationToken)
        {
            // An empty batch returns before waiting on the semaphore or opening a data context.
            // The changes sequence is enumerated again below, so a lazy sequence is evaluated
            // twice.
            if (!changes.Any()) { return; }

            using (await semaphoreSlim.WaitWithCancellationAsync(cancellationToken).ConfigureAwait(false))
            {
                using (ISpecializedRepositoriesDataContext dbContext = specializedRepositoriesFactory.CreateDataContext())
                {
                    foreach (TimeSeriesChange change in changes)
                    {
                        DateTime newStart = change.StartTime;
                        DateTime newEnd = change.EndTime;
                        // SingleOrDefault expects at most one row per simulation and series; a
                        // second matching row makes it throw.
                        InfluxUserSimulationTimeSeriesChanges influxUserSimulationTimeSeriesChanges = dbContext.InfluxUserSimulationTimeSeriesChanges.SingleOrDefault(t => t.SimulationId == simulationId && t.TimeSeriesId == change.TimeSeriesId);

                        if (influxUserSimulationTimeSeriesChanges == null)
                        {
                            dbContext.InfluxUserSimulationTimeSeriesChanges.Add(new InfluxUserSimulationTimeSeriesChanges()
                            {
                                SimulationId = simulationId,
                                TimeSeriesId = change.TimeSeriesId,
                                StartTime = newStart,
                                EndTime = newEnd
                            });
                        }
                        else
                        {
                            // An existing row's range only grows to cover both ranges. A stored
                            // 08:00–10:00 with a change of 09:00–12:00 becomes 08:00–12:00, and a
                            // change inside the stored range leaves the row as it is.
                            if (newStart < influxUserSimulationTimeSeriesChanges.StartTime) { influxUserSimulationTimeSeriesChanges.StartTime = newStart; }
                            if (newEnd > influxUserSimulationTimeSeriesChanges.EndTime) { influxUserSimulationTimeSeriesChanges.EndTime = newEnd; }
                        }
                    }
                    // Saves the whole batch in one call, while the semaphore is still held.
                    dbContext.SaveChanges();
                }
            }
        }

        protected void AddTimeSeriesInstancesToContainer(IEnumerable<ITimeSeries> timeSeries)
        {
            foreach (ITimeSeries series in timeSeries)
            {
                // TryAdd turns re-adding a known id into a no-op instead of an error.
                timeSeriesInstances.TryAdd(series.Id, series.Id);
            }
        }

        /// <summary>
        /// Returns true for ids loaded at construction or added since; the database is not queried
        /// again.
        /// </summary>
        protected bool IsTimeSeriesInScenarioContainer(Guid timeSeriesId)
        {
            return timeSeriesInstances.ContainsKey(timeSeriesId);
        }
    }
}
