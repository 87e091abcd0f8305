/*
 * Copies a template's time-series data from a source user-scenario simulation into a preset
 * simulation, as a task whose success status is PresetComputed. ExecuteAsync hands the stored
 * source, preset and template to one private method, with the context's cancellation token. That
 * method builds a time window around the source's simulation time from the template's hindcast and
 * forecast horizons. It reads the template's series for the source through
 * TimeSeriesBaseDataRetriever, then points the query options at the preset and saves each series'
 * samples and forecast samples there. Scalar and scalar-table-pattern series go through two loops
 * that apply the same steps.
 */
namespace FendaVia.Influx.Scenario.UserScenario
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Em2s.TimeSeries;
    using Em2s.TimeSeries.ForecastData;
    using Execution;
    using Simulation;

    /// <summary>
    /// Groups one series of type T with its data samples and its forecast samples so both can be
    /// saved against that series.
    /// </summary>
    internal class TimeSeriesWithSamples<T, TValue> where T : TimeSeriesBase
    {
        internal T Serie { get; set; }

        internal DataSample<TValue>[] Samples { get; set; }

        internal ForecastDataSamples<TValue> ForecastSamples { get; set; }
    }

    public class PresetTaskInitialization : UserScenarioTask
    {
        /// <summary>
        /// The source simulation is only read from and the preset only written to; the template
        /// supplies the horizons and the list of series.
        /// </summary>
        private readonly UserScenarioTemplate userScenarioTemplate;
        private readonly InfluxSimulationUserScenario influxUserSimulationToCopyFrom;
        private readonly InfluxSimulationUserScenario presetToCopyTo;

        /// <summary>
        /// The preset, not the source, goes to the base constructor, so the inherited SimulationId,
        /// TemplateId and TaskName describe the preset.
        /// </summary>
        public PresetTaskInitialization(
            UserScenarioTemplate userScenarioTemplate,
            InfluxSimulationUserScenario influxUserSimulationToCopyFrom,
            InfluxSimulationUserScenario presetToCopyTo) : base(presetToCopyTo, UserScenarioResourceUI.PresetInitializationTaskName)
        {
            this.userScenarioTemplate = userScenarioTemplate;
            this.influxUserSimulationToCopyFrom = influxUserSimulationToCopyFrom;
            this.presetToCopyTo = presetToCopyTo;
        }

        #region Overrided methods

        public override InfluxUserSimulationStatus StatusFlagToApplyOnSuccess => InfluxUserSimulationStatus.PresetComputed;

        public override string NotificationName => ScenarioTaskManager.PresetTaskNotificationName;

        public override Task ExecuteAsync(IInfluxTaskExecutionContext context)
        {
            // Returns the copy task directly rather than awaiting it, so its exceptions and
            // cancellation surface to whoever awaits ExecuteAsync.
            return CopyFromTemplatedUserScenarioToPresetAsync(this.influxUserSimulationToCopyFrom, this.presetToCopyTo, this.userScenarioTemplate, context.CancellationToken);
        }

        #endregion

        #region private methods

        private async Task CopyFromTemplatedUserScenarioToPresetAsync(
            InfluxSimulationUserScenario simulationUserScenario,
            InfluxSimulationUserScenario preset,
            UserScenarioTemplate template,
            CancellationToken cancellationToken = default)
        {
            // For a simulation time T with a two-day hindcast horizon and a one-day forecast
            // horizon, data is read from T minus two days up to T plus one day.
            var computingTime = simulationUserScenario.SimulationTime;
            // On définit un horizon hindcast qui se fait avec le tampon des données : il convient, si il y a opérationnalité du tampon, que les 2 dates soient proches.
            var hindcastStartTime = computingTime - template.HindcastHorizon;

            var forecastEndTime = computingTime + template.ForecastHorizon;

            // OfType drops template entries that are not TimeSeriesBase; if none remain, the
            // method returns before reading or writing anything, leaving the preset unchanged.
            var timeSeriesCollection = template.GetTimeSeriesToCopy().OfType<TimeSeriesBase>();

            if (!timeSeriesCollection.Any())
            {
                return;
            }

            var dataRetriever = new TimeSeriesBaseDataRetriever(
                computingTime,
                hindcastStartTime,
                forecastEndTime);

            // Reading is keyed by the source simulation's id and happens before the query options
            // are switched to the preset.
            await dataRetriever.RetrieveSimulationDataAsync(simulationUserScenario.Id, timeSeriesCollection, cancellationToken);

            // SetSimulation is called inside this using block, so the preset id applies to the
            // saves made within it.
            using (InfluxAsyncQueryOptions.Capture())
            {
                InfluxAsyncQueryOptions.SetSimulation(preset.Id);

                // Cancellation is checked once per series, before its saves; cancelling mid-loop
                // leaves the series already processed saved in the preset.
                foreach (var samplesForScalarTimeSerie in dataRetriever.SamplesForScalarTimeSeries)
                {
                    // Check if the cancellation has been requested
                    cancellationToken.ThrowIfCancellationRequested();

                    // Let's ensure that the data samples contains a sample at the start of the model work period.
                    var orderedSamples = TimeSeriesBaseDataRetriever.SetPreviousSampleAtStartOnOrderedSamplesWithAtMostOnePreviousSample(
                        samplesForScalarTimeSerie.Samples,
                        hindcastStartTime);

                    // Data samples are saved before forecast samples, and each save completes
                    // before the next series starts, so series are written one at a time.
                    await samplesForScalarTimeSerie.Serie
                        .SaveDataSamplesAsync(orderedSamples, cancellationToken)
                        .ConfigureAwait(false);

                    // Saving user samples in the buffering database
                    await samplesForScalarTimeSerie.Serie
                        .SaveForecastDataSamplesAsync(samplesForScalarTimeSerie.ForecastSamples, cancellationToken)
                        .ConfigureAwait(false);
                }

                // Runs only after every scalar series has been saved, with the same start-sample
                // adjustment and the same order of saves.
                foreach (var samplesForScalarTablePatternTimeSerie in dataRetriever.SamplesForScalarTablePatternTimeSeries)
                {
                    // Check if the cancellation has been requested
                    cancellationToken.ThrowIfCancellationRequested();

                    // Let's ensure that the data samples contains a sample at the start of the model work period.
                    var orderedSamples = TimeSeriesBaseDataRetriever.SetPreviousSampleAtStartOnOrderedSamplesWithAtMostOnePreviousSample(
                        samplesForScalarTablePatternTimeSerie.Samples,
                        hindcastStartTime);

                    await samplesForScalarTablePatternTimeSerie.Serie
                        .SaveDataSamplesAsync(orderedSamples, cancellationToken)
                        .ConfigureAwait(false);

                    // Saving user samples in the buffering database
                    await samplesForScalarTablePatternTimeSerie.Serie
                        .SaveForecastDataSamplesAsync(samplesForScalarTablePatternTimeSerie.ForecastSamples, cancellationToken)
                        .ConfigureAwait(false);
                }
            }
        }

        #endregion
    }
}
