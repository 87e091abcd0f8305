/*
 * Copies a preset simulation's data into a user scenario simulation, shifted in time so that the
 * preset's simulation time lands on the scenario's. ExecuteAsync works in three ordered steps
 * against the user simulation. First it deletes the target series' observed samples over the copy
 * window. Next it deletes their forecasts issued at the scenario time. Last it reads the preset's
 * observed and forecast samples through TimeSeriesBaseDataRetriever and saves them, shifted by the
 * preset offset. When all three steps finish, the user simulation status is set to Done.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Em2s.TimeSeries.Sql;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Simulation;
using System.Linq;

namespace FendaVia.Influx.Scenario.UserScenario;

public class ApplyPresetOnScenarioTask : UserScenarioTask
{
    /// <summary>
    /// Kept for its ScenarioContainer id, which scopes the forecast deletion.
    /// </summary>
    private readonly InfluxSimulationUserScenario influxSimulationUserScenario;
    /// <summary>
    /// Supplies every time, horizon, series list and simulation id that ExecuteAsync uses; this
    /// class only reads it.
    /// </summary>
    private readonly ApplyPresetContext applyPresetContext;

    public ApplyPresetOnScenarioTask(ApplyPresetContext applyPresetContext, InfluxSimulationUserScenario influxSimulationUserScenario)
    : base(influxSimulationUserScenario, "ApplyPreset")
    {
        this.applyPresetContext = applyPresetContext;
        this.influxSimulationUserScenario = influxSimulationUserScenario;
    }

    public override InfluxUserSimulationStatus StatusFlagToApplyOnSuccess { get { return InfluxUserSimulationStatus.Ready; } }

    public DateTime StartExecutionTime { get; set; }
    public int PresetSimulationId { get; set; }
    public int ScenarioToCopyToSimulationId { get; set; }
    public DateTime CopiedDataStartTime { get; set; }
    public DateTime CopiedDataEndTime { get; set; }
    public override string NotificationName => ScenarioTaskManager.PresetTaskNotificationName;

    public override async Task ExecuteAsync(IInfluxTaskExecutionContext context)
    {
        var presetSimulationTime = applyPresetContext.PresetSimulationTime;
        var presetForecastEndTime = presetSimulationTime + applyPresetContext.UserScenarioTemplateForecastHorizon;
        // presetOffset maps preset times onto scenario times, and copyTimeOffset places the copy
        // start relative to the scenario time. E.g. preset time 10:00, scenario time 14:00 and
        // copy start 12:00 give presetOffset +4h and copyTimeOffset −2h. The preset is then read
        // from 08:00, which the +4h shift moves onto the 12:00 copy start.
        var presetOffset = applyPresetContext.UserScenarioSimulationTime - presetSimulationTime;
        var copyTimeOffset = applyPresetContext.PresetCopyStartTime - applyPresetContext.UserScenarioSimulationTime;
        var copiedSeries = applyPresetContext.SeriesToApplyOn;
        var targetSeries = applyPresetContext.SeriesToClean;
        using (InfluxAsyncQueryOptions.Capture())
        {
            // Deletions and writes below run against the user simulation; SaveForecastSamplesAsync
            // switches to the preset only to read one sample and switches back before saving.
            InfluxAsyncQueryOptions.SetSimulation(applyPresetContext.UserSimulationId);
            // Observed samples are cleared from the copy start to the scenario time plus the
            // hindcast horizon, so the copied samples are not mixed with leftover ones.
            await CleanSeriesAsync(targetSeries, applyPresetContext.PresetCopyStartTime, applyPresetContext.UserScenarioSimulationTime + applyPresetContext.UserScenarioTemplateHindcastHorizon, context.CancellationToken)
                .ConfigureAwait(false);
            // Forecasts issued at the scenario time are cleared through the SQL forecast
            // repositories, with the copy start as the deletion time.
            await CleanSeriesForecastsAsync(targetSeries, applyPresetContext.UserScenarioSimulationTime, applyPresetContext.PresetCopyStartTime, context.ServiceProvider.GetService<IInfluxForecastsSqlRepositoryFactory>()!, context.CancellationToken)
                .ConfigureAwait(false);
            // Reads the preset from presetSimulationTime + copyTimeOffset up to the preset
            // forecast end and writes it shifted by presetOffset.
            await ApplyPresetForSeriesAsync(copiedSeries, presetSimulationTime, presetSimulationTime + copyTimeOffset, presetForecastEndTime, presetOffset, context.CancellationToken)
                .ConfigureAwait(false);
            // Reached only if none of the three steps threw, so a cancellation or a failed
            // deletion leaves the status as it was.
            context.ServiceProvider.GetService<IInfluxSimulationManager>()!.SetSimulationStatus(applyPresetContext.UserSimulationId, InfluxUserSimulationStatus.Done);
        }
    }

    /// <summary>
    /// For each series, deletes the forecast samples issued at simulationTime within the scenario
    /// container. Scalar series use the double repository, table pattern series use the binary one,
    /// and other types are skipped. The per-series deletions start together, and Task.WaitAll
    /// blocks until they finish, raising an AggregateException on failure or an
    /// OperationCanceledException on cancellation.
    /// </summary>
    private async Task CleanSeriesForecastsAsync(IEnumerable<TimeSeriesBase> series, DateTime simulationTime, DateTime copyTime, IInfluxForecastsSqlRepositoryFactory forecastsSqlRepositoryFactory, CancellationToken cancellationToken)
    {
        var criteria = new ForecastSamplesDeletionCriteria
        {
            DeletionTime = copyTime,
            ForecastTime = simulationTime,
        };

        Task.WaitAll(series.Select(async serie =>
            {
                if (serie is ScalarTimeSeries scalarTimeSeries)
                {
                    await forecastsSqlRepositoryFactory.DoubleForecastsSqlRepository.DeleteForecastsSamplesAsync(
                        deletionCriteria: criteria, timeSeries: scalarTimeSeries,
                        simulationsIds: [influxSimulationUserScenario.ScenarioContainer.Id,],
                        cancellationToken: cancellationToken)
                    .ConfigureAwait(false);
                }
                else
                {
                    if (serie is ScalarTablePatternTimeSeries scalarTablePatternTimeSeries)
                    {
                        await forecastsSqlRepositoryFactory.BinaryForecastsSqlRepository.DeleteForecastsSamplesAsync(
                            deletionCriteria: criteria, timeSeries: scalarTablePatternTimeSeries,
                            simulationsIds: [influxSimulationUserScenario.ScenarioContainer.Id,],
                            cancellationToken: cancellationToken)
                        .ConfigureAwait(false);
                    }
                }
            }
        ).ToArray(), cancellationToken);
    }

    /// <summary>
    /// Starts one DeleteDataSamplesAsync per series with the same start–end criteria and blocks
    /// until all complete; an empty series list returns at once.
    /// </summary>
    private async Task CleanSeriesAsync(IEnumerable<TimeSeriesBase> series, DateTime start, DateTime end, CancellationToken cancellationToken)
    {
        var criteria = new DataSamplesDeletionCriteria(start, end);

        var deletingTasks = series.Select(async serie => await serie.DeleteDataSamplesAsync(criteria, cancellationToken).ConfigureAwait(false)
        ).ToArray();

        Task.WaitAll(deletingTasks, cancellationToken);
    }

    /// <summary>
    /// Writes one series' preset forecast, shifted by offset. When the copy starts after the preset
    /// simulation time and no forecast sample lies at or before that start, the valid, non-missing
    /// sample at applicationTime is read from the preset. That sample is prepended at
    /// applicationTime, so the shifted forecast begins exactly at the copy start.
    /// </summary>
    private async Task SaveForecastSamplesAsync<TSeries, TValue>(TimeSeriesWithSamples<TSeries, TValue> samplesForTimeSeries, DateTime applicationTime, DateTime simulationTime, TimeSpan offset, CancellationToken cancellationToken)
       where TSeries : TimeSeriesBase<TValue>
    {
        if (!samplesForTimeSeries.ForecastSamples.DataSamples.Any(s => s.Time <= applicationTime) && applicationTime > simulationTime)
        {
            InfluxAsyncQueryOptions.SetSimulation(applyPresetContext.PresetId);
            // The forecasts to copy are not known at copy start time or before
            // Retrieve them using the values of the sample found at application time and take the forecast after this sample
            var sampleAtStart = await samplesForTimeSeries.Serie.GetDataSampleAsync(new InstantTimeSeriesQuery(applicationTime)
            { IsValid = true, IsMissing = false, })
            .ConfigureAwait(false);
            InfluxAsyncQueryOptions.SetSimulation(applyPresetContext.UserSimulationId);
            // If the preset has no such sample, no forecast is saved for this series.
            if (sampleAtStart is not null)
            {
                var forecastedSamples = new List<DataSample<TValue>> { sampleAtStart.DuplicateWithTime(applicationTime), };
                forecastedSamples.AddRange(samplesForTimeSeries.ForecastSamples.DataSamples.Where(s => s.Time > applicationTime));
                // The rebuilt forecast keeps simulationTime as its issue time, and
                // ApplyOffsetOnSamples shifts that time along with the samples.
                var forecastSamples = new ForecastDataSamples<TValue>(new Forecast(simulationTime), forecastedSamples.ToArray());
                await samplesForTimeSeries.Serie.SaveForecastDataSamplesAsync(ApplyOffsetOnSamples(forecastSamples, offset), cancellationToken)
                    .ConfigureAwait(false);
            }
        }
        else
        {
            // Otherwise the retrieved forecast is saved unchanged except for the time shift.
            await samplesForTimeSeries.Serie.SaveForecastDataSamplesAsync(ApplyOffsetOnSamples(samplesForTimeSeries.ForecastSamples, offset), cancellationToken)
                .ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Loads the preset data for all series in one pass. It then handles every scalar series,
    /// followed by every table pattern series. For each one it saves the observed samples, with a
    /// single sample before hindcastStartTime moved onto it, and then the forecast. Cancellation is
    /// checked between series.
    /// </summary>
    private async Task ApplyPresetForSeriesAsync(IEnumerable<TimeSeriesBase> series,
        DateTime simulationTime,
        DateTime hindcastStartTime,
        DateTime forecastEndTime,
        TimeSpan offset,
        CancellationToken cancellationToken)
    {
        // reportPreviousForecast is true, so a forecast value in force before the hindcast start
        // is carried onto it.
        var dataRetriever = new TimeSeriesBaseDataRetriever(simulationTime, hindcastStartTime, forecastEndTime, true);
        await dataRetriever.RetrieveSimulationDataAsync(applyPresetContext.PresetId, series, cancellationToken);

        foreach (var samplesForScalarTimeSerie in dataRetriever.SamplesForScalarTimeSeries)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var samplesOnRange = TimeSeriesBaseDataRetriever.SetPreviousSampleAtStartOnOrderedSamplesWithAtMostOnePreviousSample(samplesForScalarTimeSerie.Samples, hindcastStartTime);

            await samplesForScalarTimeSerie.Serie.SaveDataSamplesAsync(ApplyOffsetOnSamples(samplesOnRange, offset), cancellationToken)
                .ConfigureAwait(false);
            await SaveForecastSamplesAsync(samplesForScalarTimeSerie, hindcastStartTime, simulationTime, offset, cancellationToken)
                .ConfigureAwait(false);
        }

        foreach (var samplesForScalarTablePatternTimeSerie in dataRetriever.SamplesForScalarTablePatternTimeSeries)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var samplesOnRange = TimeSeriesBaseDataRetriever.SetPreviousSampleAtStartOnOrderedSamplesWithAtMostOnePreviousSample(
                samplesForScalarTablePatternTimeSerie.Samples, hindcastStartTime);

            await samplesForScalarTablePatternTimeSerie.Serie.SaveDataSamplesAsync(ApplyOffsetOnSamples(samplesOnRange, offset), cancellationToken)
                .ConfigureAwait(false);
            await SaveForecastSamplesAsync(samplesForScalarTablePatternTimeSerie, hindcastStartTime, simulationTime, offset, cancellationToken)
                .ConfigureAwait(false);
        }
    }
    /// <summary>
    /// Copies each sample through DuplicateWithTime at its time plus offset, keeping order and
    /// count.
    /// </summary>
    private DataSample<T>[] ApplyOffsetOnSamples<T>(IEnumerable<DataSample<T>> samples, TimeSpan offset)
       => samples.Select(s => s.DuplicateWithTime(s.Time + offset)).ToArray();

    /// <summary>
    /// Shifts the forecast issue time by the same offset as its samples, e.g. an issue at 10:00
    /// with a +4h offset becomes 14:00.
    /// </summary>
    private ForecastDataSamples<T> ApplyOffsetOnSamples<T>(ForecastDataSamples<T> forecastDataSamples, TimeSpan offset)
        => new(new Forecast(forecastDataSamples.Forecast.Time + offset),
               ApplyOffsetOnSamples(forecastDataSamples.DataSamples, offset));
}
