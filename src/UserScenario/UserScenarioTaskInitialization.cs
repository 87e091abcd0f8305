/*
 * Copies a source simulation's time series data into this user scenario, then runs the template's
 * initialization models. The constructor picks one of two copy strategies: one for a source that
 * is another user scenario, and one otherwise. Inside one captured query-option scope, the task
 * points queries at the source simulation and reads observed and forecast samples for each
 * copyable series, shifted in time. It then points queries at this simulation and saves the
 * shifted samples, appending compute work to a dispatcher. The strategies differ only in the time
 * window they query, the shift they apply and how they pick a forecast.
 */
using System.Diagnostics;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Simulation;
using FendaVia.Influx.TimeSeries;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.Scenario.UserScenario;

/// <summary>
/// Initialization task of a user scenario; reports Initialized on success.
/// </summary>
public class UserScenarioTaskInitialization : UserScenarioTask
{
    /// <summary>
    /// Strategy chosen once in the constructor; it holds the source simulation and this scenario's
    /// forecast time for all later steps.
    /// </summary>
    private readonly IUserScenarioInitializationCopy copy;


    private static readonly TraceSource Trace = Consts.CreateTraceSource();

    public UserScenarioTaskInitialization(IInfluxSimulationManager influxSimulationManager, InfluxSimulationUserScenario influxUserSimulation) : base(influxUserSimulation, UserScenarioResourceUI.InitializationTaskName)
    {
        IInfluxSimulation? simulationToCopy = null;
        if (SimulationIdToCopy.HasValue)
        {
            simulationToCopy = influxSimulationManager.GetSimulation(SimulationIdToCopy.Value);
        }

        // A null source (no id, or the lookup found nothing) and any source that is not a user
        // scenario both take the real-time branch.
        if (simulationToCopy is InfluxSimulationUserScenario)
        {
            copy = new UserScenarioInitializationCopyForScenario(simulationToCopy, ForecastTime);
        }
        else
        {
            copy = new UserScenarioInitializationCopyForRealTime(simulationToCopy, ForecastTime);
        }
    }

    public override InfluxUserSimulationStatus StatusFlagToApplyOnSuccess
        => InfluxUserSimulationStatus.Initialized;

    public override async Task ExecuteAsync(IInfluxTaskExecutionContext context)
    {
        var template = context.EntityStore.GetEntity<UserScenarioTemplate>(TemplateId);

        Trace.TraceInformation($"{TracePrefix} copy values");
        // Reads must run while queries target the source simulation, and writes after switching to
        // SimulationId; swapping this order would read from, or write to, the wrong simulation.
        using (InfluxAsyncQueryOptions.Capture())
        {
            copy.SetSimulation();

            var copySeries = template.GetTimeSeriesToCopy();
            var dataQueryInformation = copy.GetDataQueryTimeInformation(template);

            var scalarInformationToCopyBySeries = new Dictionary<TimeSeriesBase<double>, TimeSeriesDataSamplesCopy<double>>();
            var tableFieldInformationToCopyBySeries = new Dictionary<TimeSeriesBase<TableField>, TimeSeriesDataSamplesCopy<TableField>>();
            // Series of any type other than the two below are skipped; Add throws if the same
            // series appears twice.
            foreach (var copySerie in copySeries)
            {
                if (copySerie is ScalarTimeSeries scalarTimeSeries)
                {
                    var completeCopySerie = await GetCopyDataSamplesForSerieAsync(scalarTimeSeries, dataQueryInformation, context.CancellationToken)
                        .ConfigureAwait(false);
                    scalarInformationToCopyBySeries.Add(scalarTimeSeries, completeCopySerie);
                }
                else if (copySerie is ScalarTablePatternTimeSeries scalarTablePatternTimeSeries)
                {
                    var completeCopySerie = await GetCopyDataSamplesForSerieAsync(scalarTablePatternTimeSeries, dataQueryInformation, context.CancellationToken)
                        .ConfigureAwait(false);
                    tableFieldInformationToCopyBySeries.Add(scalarTablePatternTimeSeries, completeCopySerie);
                }
            }

            // From here on, queries target this scenario's own simulation, so the saves below land
            // in it and not in the source.
            InfluxAsyncQueryOptions.SetSimulation(SimulationId);

            using var computeDispatcher = context.ComputeDispatcherFactory.Create("User scenario initialization");

            await SaveTranslatedObservedAndForecastDataSamplesAsync(scalarInformationToCopyBySeries, computeDispatcher)
                .ConfigureAwait(false);

            await SaveTranslatedObservedAndForecastDataSamplesAsync(tableFieldInformationToCopyBySeries, computeDispatcher)
                .ConfigureAwait(false);
        }

        Trace.TraceInformation($"{TracePrefix} execute initialization models");
        template.InitializationModels.GetTasksFromRunnables().ExecuteModels(context);
    }

    /// <summary>
    /// For each series, the forecast is saved and dispatched before the observed data, and each
    /// block runs only when it has samples.
    /// </summary>
    private static async Task SaveTranslatedObservedAndForecastDataSamplesAsync<T>(Dictionary<TimeSeriesBase<T>, TimeSeriesDataSamplesCopy<T>> informationToCopyBySeries, IComputeDispatcher computeDispatcher)
    {
        foreach (var (sourceTimeSeries, copyData) in informationToCopyBySeries)
        {
            // write back observed data and forecast
            if (copyData.TranslatedForecastData is {DataSamples.Count:> 0})
            {
                await sourceTimeSeries.SaveForecastDataSamplesAsync(copyData.TranslatedForecastData)
                    .ConfigureAwait(false);

                computeDispatcher.AppendObservedAndForecastCompute(copyData.TranslatedForecastData.DataSamples,
                    copyData.TranslatedForecastData.Forecast.Time, sourceTimeSeries);
            }

            if (copyData.TranslatedObservedData.Count > 0)
            {
                await sourceTimeSeries.SaveDataSamplesAsync(copyData.TranslatedObservedData)
                    .ConfigureAwait(false);

                computeDispatcher.AppendObservedCompute(copyData.TranslatedObservedData, sourceTimeSeries);
            }
        }
    }

    /// <summary>
    /// Reads observed samples in the query window and shifts each by TranslationDuration, then asks
    /// the strategy for the forecast. For example, with a 4 h shift, a sample at 09:00 is stored at
    /// 13:00.
    /// </summary>
    private async Task<TimeSeriesDataSamplesCopy<T>> GetCopyDataSamplesForSerieAsync<T>(
        TimeSeriesBase<T> timeSeries,
        DataQueryTimeInformation dataQueryInformation,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var observedSamples = await timeSeries.GetDataSamplesAsync(dataQueryInformation.Start, dataQueryInformation.End)
            .ConfigureAwait(false);

        var translatedObservedSamples = observedSamples
            .Select(x => x.DuplicateWithTime(x.Time.Add(dataQueryInformation.TranslationDuration))).ToList();

        var forecastData = await copy.GetTranslatedForecastDataSamplesAsync(timeSeries, dataQueryInformation, cancellationToken)
            .ConfigureAwait(false);


        return new TimeSeriesDataSamplesCopy<T>
        {
            TranslatedObservedData = translatedObservedSamples,
            TranslatedForecastData = forecastData
        };
    }

    /// <summary>
    /// Shifted observed samples and the optional shifted forecast of one series, ready to save.
    /// </summary>
    private sealed record TimeSeriesDataSamplesCopy<T>
    {
        internal required IReadOnlyList<DataSample<T>> TranslatedObservedData { get; init;}
        internal required ForecastDataSamples<T>? TranslatedForecastData { get; init; }
    }

    /// <summary>
    /// Query window and time shift; Start and End bound both the observed and the forecast queries.
    /// </summary>
    private sealed record DataQueryTimeInformation
    {
        internal required DateTime ReferenceTime { get; init; }
        internal required DateTime Start { get; init; }
        internal required DateTime End { get; init; }
        internal required TimeSpan TranslationDuration { get; init; }
    }

    /// <summary>
    /// Strategy for where and how source data is read, used in the order SetSimulation,
    /// GetDataQueryTimeInformation, then GetTranslatedForecastDataSamplesAsync per series.
    /// </summary>
    private interface IUserScenarioInitializationCopy
    {
        DataQueryTimeInformation GetDataQueryTimeInformation(UserScenarioTemplate template);

        Task<ForecastDataSamples<T>?> GetTranslatedForecastDataSamplesAsync<T>(TimeSeriesBase<T> timeSeries,
            DataQueryTimeInformation queryTimeInformation, CancellationToken cancellationToken);

        void SetSimulation();
    }

    private abstract class UserScenarioInitializationCopyBase : IUserScenarioInitializationCopy
    {
        protected readonly IInfluxSimulation? simulationToCopy;
        protected readonly DateTime ownForecastTime;

        public abstract DataQueryTimeInformation GetDataQueryTimeInformation(UserScenarioTemplate template);

        public abstract Task<ForecastDataSamples<T>?> GetTranslatedForecastDataSamplesAsync<T>(TimeSeriesBase<T> timeSeries,
            DataQueryTimeInformation queryTimeInformation, CancellationToken cancellationToken);


        protected UserScenarioInitializationCopyBase(IInfluxSimulation? influxSimulation, DateTime forecastTime)
        {
            simulationToCopy = influxSimulation;
            ownForecastTime = forecastTime;
        }

        public void SetSimulation()
        {
            // With no source simulation, the id passed is null.
            InfluxAsyncQueryOptions.SetSimulation(simulationToCopy?.Id);
        }
    }

    /// <summary>
    /// Copy from another user scenario: its data is read around its snapshot time and shifted so
    /// that the snapshot lines up with this scenario's forecast time.
    /// </summary>
    private sealed class UserScenarioInitializationCopyForScenario : UserScenarioInitializationCopyBase
    {
        public UserScenarioInitializationCopyForScenario(IInfluxSimulation influxSimulation, DateTime forecastTime) :
            base(influxSimulation, forecastTime)
        {
            influxSimulation.IsNotNull();
        }

        /// <summary>
        /// Window spans HindcastHorizon before and ForecastHorizon after the source snapshot, each
        /// passed through TruncateMillisecond. For example, snapshot 10:00, hindcast 6 h, forecast
        /// 24 h and own forecast time 14:00 give Start 04:00, End 10:00 the next day and a shift of
        /// 4 h.
        /// </summary>
        public override DataQueryTimeInformation GetDataQueryTimeInformation(UserScenarioTemplate template)
        {
            // The source must have a snapshot; without one no window can be built, so the task
            // fails.
            if (!simulationToCopy!.SnapshotTime.HasValue)
            {
                throw new InvalidOperationException("SnapshotTime cannot be null");
            }

            return new DataQueryTimeInformation
            {
                Start = (simulationToCopy.SnapshotTime.Value - template.HindcastHorizon).TruncateMillisecond(),
                End = (simulationToCopy.SnapshotTime.Value + template.ForecastHorizon).TruncateMillisecond(),

                TranslationDuration = ownForecastTime.TruncateMillisecond() - simulationToCopy.SnapshotTime.Value.TruncateMillisecond(),

                ReferenceTime = simulationToCopy.SnapshotTime.Value.TruncateMillisecond()
            };

        }

        /// <summary>
        /// Reads the forecast the source issued at its snapshot time within the window. Both the
        /// forecast time and every sample are then moved by TranslationDuration, so in the example
        /// above a forecast issued at 10:00 becomes one issued at 14:00.
        /// </summary>
        public override async Task<ForecastDataSamples<T>?> GetTranslatedForecastDataSamplesAsync<T>(TimeSeriesBase<T> timeSeries, DataQueryTimeInformation queryTimeInformation,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!simulationToCopy!.SnapshotTime.HasValue)
            {
                throw new InvalidOperationException("SnapshotTime cannot be null");
            }
            var forecastTime = simulationToCopy.SnapshotTime.Value;
            var interval = new IntervalTimeSeriesQuery(queryTimeInformation.Start, queryTimeInformation.End);
            var forecastsIntervalQuery = new TimeSeriesForecastDataIntervalQuery(forecastTime, interval);
            var forecastData = await timeSeries.GetForecastDataSamplesAsync(forecastsIntervalQuery, cancellationToken)
                    .ConfigureAwait(false);

            // No forecast at the snapshot time means the series gets no forecast written.
            if (forecastData == null)
            {
                return null;
            }

            return new ForecastDataSamples<T> (new Forecast(forecastTime.Add(queryTimeInformation.TranslationDuration)),
                forecastData.DataSamples.Select(x => x.DuplicateWithTime(x.Time.Add(queryTimeInformation.TranslationDuration))).ToList());
        }
    }

    /// <summary>
    /// Copy from the real-time data: the window is centred on the current UTC time and nothing is
    /// shifted.
    /// </summary>
    private sealed class UserScenarioInitializationCopyForRealTime : UserScenarioInitializationCopyBase
    {
        public UserScenarioInitializationCopyForRealTime(IInfluxSimulation? influxSimulation, DateTime forecastTime) : base(influxSimulation, forecastTime)
        {
        }

        public override DataQueryTimeInformation GetDataQueryTimeInformation(UserScenarioTemplate template)
        {
            // Read once per call, so each series asking for this value would get its own window;
            // ExecuteAsync calls it once and shares the result.
            var referenceDateTime = DateTime.UtcNow;
            return new DataQueryTimeInformation
            {
                Start = (referenceDateTime - template.HindcastHorizon).TruncateMillisecond(),
                End = (referenceDateTime + template.ForecastHorizon).TruncateMillisecond(),
                TranslationDuration = TimeSpan.Zero,
                ReferenceTime = referenceDateTime.TruncateMillisecond()
            };
        }

        /// <summary>
        /// Takes the last forecast time reported in the window, reads that forecast and relabels it
        /// as issued at this scenario's own forecast time.
        /// </summary>
        public override async Task<ForecastDataSamples<T>?> GetTranslatedForecastDataSamplesAsync<T>(TimeSeriesBase<T> timeSeries, DataQueryTimeInformation queryTimeInformation,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var forecastTimes = timeSeries.GetAllForecastTimes(queryTimeInformation.Start, queryTimeInformation.End);
            // With no forecast in the window, the series gets no forecast written.
            if (forecastTimes.Length == 0)
            {
                return null;
            }
            var forecastTime = forecastTimes.Last();

            var interval = new IntervalTimeSeriesQuery(queryTimeInformation.Start, queryTimeInformation.End);
            var forecastsIntervalQuery = new TimeSeriesForecastDataIntervalQuery(forecastTime, interval);
            var forecastData = await timeSeries.GetForecastDataSamplesAsync(forecastsIntervalQuery, cancellationToken)
                .ConfigureAwait(false);


            return new ForecastDataSamples<T> (new Forecast(ownForecastTime),
                 forecastData.DataSamples.Where(value => value.Time >= ownForecastTime).ToList());
        }
    }
}
