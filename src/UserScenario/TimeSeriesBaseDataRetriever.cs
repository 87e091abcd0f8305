/*
 * Retrieves, for one simulation, the observed and forecast samples of scalar and table pattern
 * time series around a forecast time. TimeSeriesBaseDataRetriever reads observed samples from the
 * hindcast start up to the forecast time. It also reads forecasts issued at the forecast time, up
 * to the forecast end. For forecasts it delegates either to an exact retriever or to one that
 * carries the last earlier value onto the period start. Results go into per-type lists that each
 * RetrieveSimulationDataAsync call clears and refills, and a static helper moves one leading
 * observed sample onto a start time.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx.Execution;
using System.Linq;

namespace FendaVia.Influx.Scenario.UserScenario;

/// <summary>
/// Renvoie les forecasts disponibles à la forecastTime, en reportant la valeur précédente au début de la période
/// </summary>
/// <typeparam name="TSeries"></typeparam>
/// <typeparam name="TValue"></typeparam>
internal sealed class ForecastDataRetrieverWithPreviousReport<TSeries, TValue> : IForecastDataRetriever<TSeries, TValue>
    where TSeries : TimeSeriesBase<TValue>
{
    /// <summary>
    /// Queries forecasts from forecastTime instead of startTime, so that samples before startTime
    /// are available for the carried-over value; FilterSamplesWithPreviousReport then trims them.
    /// </summary>
    public async Task<ForecastDataSamples<TValue>> GetForecastDataSamplesAsync(TSeries serie, DateTime startTime, DateTime endTime, DateTime forecastTime, CancellationToken cancellationToken)
    {
        var forecastData = await serie.GetForecastDataSamplesAsync(forecastTime, endTime, forecastTime)
            .ConfigureAwait(false);

        var samples = FilterSamplesWithPreviousReport(startTime, forecastData);
        return new ForecastDataSamples<TValue>(new Forecast(forecastTime), samples.ToArray());
    }

    /// <summary>
    /// Assumes time-ordered samples. It skips samples before startTime, remembering the last one,
    /// and inserts that one at startTime unless a sample already sits there. E.g. samples at 10:00,
    /// 11:00 and 13:00 with start 12:00 give 12:00 (the 11:00 value) and 13:00; with start 11:00
    /// they give 11:00 and 13:00. If every sample precedes startTime, the result is empty, because
    /// the value is only carried when a later sample exists.
    /// </summary>
    private List<DataSample<T>> FilterSamplesWithPreviousReport<T>(DateTime startTime, DataSample<T>[] samples)
    {
        var i = 0;
        DataSample<T>? previous = null;
        var result = new List<DataSample<T>>();
        for (; i < samples.Length && samples[i].Time < startTime; i++)
        {
            previous = samples[i];
        }

        if (i < samples.Length && samples[i].Time != startTime && previous is not null)
        {
            result.Add(previous.DuplicateWithTime(startTime));
        }
        for (int j = i; j < samples.Length; j++)
        {
            result.Add(samples[j]);
        }
        return result;
    }
}

/// <summary>
/// Renvoie les forecasts d'une série al'exacte instant demandé
/// </summary>
/// <typeparam name="TSeries"></typeparam>
/// <typeparam name="TValue"></typeparam>
internal sealed class ForecastDataRetriever<TSeries, TValue> : IForecastDataRetriever<TSeries, TValue>
    where TSeries : TimeSeriesBase<TValue>
{
    /// <summary>
    /// Returns the forecast exactly as stored between startTime and endTime, with no value carried
    /// onto startTime.
    /// </summary>
    public async Task<ForecastDataSamples<TValue>> GetForecastDataSamplesAsync(TSeries serie, DateTime startTime, DateTime endTime, DateTime forecastTime, CancellationToken cancellationToken)
    {
        var samples = await serie.GetForecastDataSamplesAsync(startTime, endTime, forecastTime)
            .ConfigureAwait(false);
        return new ForecastDataSamples<TValue>(new Forecast(forecastTime), samples);
    }
}

/// <summary>
/// Renvoie les données observées avec la précédente valeur valide
/// </summary>
/// <typeparam name="TSeries"></typeparam>
/// <typeparam name="TValue"></typeparam>

internal sealed class ObservedDataRetrieverWithPreviousReport<TSeries, TValue>
   where TSeries : TimeSeriesBase<TValue>
{
    /// <summary>
    /// Returns an empty array when startTime is after endTime, which happens when the hindcast
    /// starts after the forecast time; otherwise delegates to GetDataSamplesWithPreviousValidAsync.
    /// </summary>
    public Task<DataSample<TValue>[]> GetObservedDataSamplesAsync(TSeries serie, DateTime startTime, DateTime endTime, CancellationToken cancellationToken)
    {
        if (startTime > endTime)
        {
            return Task.FromResult(Array.Empty<DataSample<TValue>>());
        }
        else
        {
            return serie.GetDataSamplesWithPreviousValidAsync(startTime, endTime, cancellationToken: cancellationToken);
        }
    }
}

/// <summary>
/// The constructor values are fixed for the instance, and reportPreviousForecast chooses the
/// forecast retriever for both series types once, at construction.
/// </summary>
internal class TimeSeriesBaseDataRetriever(DateTime forecastTime, DateTime hindcastStartTime, DateTime forecastEndTime, bool reportPreviousForecast = false)
{
    private readonly IForecastDataRetriever<ScalarTimeSeries, double> scalarForecastDataRetriever
        = !reportPreviousForecast ? new ForecastDataRetriever<ScalarTimeSeries, double>() : new ForecastDataRetrieverWithPreviousReport<ScalarTimeSeries, double>();

    private readonly IForecastDataRetriever<ScalarTablePatternTimeSeries, TableField> scalarTablePatternForecastDataRetriever
        = !reportPreviousForecast ? new ForecastDataRetriever<ScalarTablePatternTimeSeries, TableField>() : new ForecastDataRetrieverWithPreviousReport<ScalarTablePatternTimeSeries, TableField>();

    private readonly ObservedDataRetrieverWithPreviousReport<ScalarTimeSeries, double> scalarObservedDataRetriever = new();

    private readonly ObservedDataRetrieverWithPreviousReport<ScalarTablePatternTimeSeries, TableField> scalarTablePatternObservedDataRetriever = new();

    internal List<TimeSeriesWithSamples<ScalarTimeSeries, double>> SamplesForScalarTimeSeries { get; private set; } = [];

    internal List<TimeSeriesWithSamples<ScalarTablePatternTimeSeries, TableField>> SamplesForScalarTablePatternTimeSeries { get; private set; } = [];

    internal DateTime ForecastTime { get; private set; } = forecastTime;
    internal DateTime HindcastStartTime { get; private set; } = hindcastStartTime;
    internal DateTime ForecastEndTime { get; private set; } = forecastEndTime;

    /// <summary>
    /// Assumes time-ordered samples with at most one before startTime. An empty array comes back as
    /// is. A single earlier sample, or an earlier first sample followed by one after startTime, is
    /// moved onto startTime. E.g. 08:00 and 09:30 with start 09:00 give 09:00 (the 08:00 value) and
    /// 09:30. Any other layout, including a second sample exactly at startTime, is returned
    /// unchanged.
    /// </summary>
    internal static DataSample<T>[] SetPreviousSampleAtStartOnOrderedSamplesWithAtMostOnePreviousSample<T>(DataSample<T>[] samples, DateTime startTime)
    {
        if (samples.Length == 0)
        {
            return samples;
        }
        if (samples.Length == 1 && samples[0].Time < startTime)
        {
            return [samples[0].DuplicateWithTime(startTime),];
        }
        if (samples[0].Time < startTime && samples[1].Time > startTime)
        {
            var result = new List<DataSample<T>> { samples[0].DuplicateWithTime(startTime), };
            result.AddRange(samples.Skip(1));
            return [.. result,];
        }
        return samples;
    }

    internal async Task RetrieveSimulationDataAsync(int simulationId, IEnumerable<TimeSeriesBase> series, CancellationToken cancellationToken = default)
    {
        // Clearing first makes each call replace the previous results rather than add to them.
        SamplesForScalarTimeSeries.Clear();
        SamplesForScalarTablePatternTimeSeries.Clear();
        using (InfluxAsyncQueryOptions.Capture())
        {
            // All reads below run against the given simulation.
            InfluxAsyncQueryOptions.SetSimulation(simulationId);

            // Forecasts start at the later of the hindcast start and the forecast time. E.g. with
            // a hindcast start of 12:00 and a forecast time of 10:00, forecasts are read from
            // 12:00 and the observed range is empty.
            var startForecastTime = HindcastStartTime > ForecastTime ? HindcastStartTime : ForecastTime;

            foreach (var serie in series)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Series of any other type are skipped and get no entry in either list.
                if (serie is ScalarTimeSeries scalarTimeSeries)
                {
                    var observedSamples = await scalarObservedDataRetriever.GetObservedDataSamplesAsync(scalarTimeSeries, HindcastStartTime, ForecastTime, cancellationToken)
                        .ConfigureAwait(false);
                    var forecastSamples = await scalarForecastDataRetriever.GetForecastDataSamplesAsync(scalarTimeSeries, startForecastTime, ForecastEndTime, ForecastTime, cancellationToken)
                        .ConfigureAwait(false);

                    SamplesForScalarTimeSeries.Add(new TimeSeriesWithSamples<ScalarTimeSeries, double>
                    {
                        Serie = scalarTimeSeries,
                        Samples = observedSamples,
                        ForecastSamples = forecastSamples,
                    });
                }
                else if (serie is ScalarTablePatternTimeSeries scalarTablePatternTimeSeries)
                {
                    var observedSamples = await scalarTablePatternObservedDataRetriever.GetObservedDataSamplesAsync(scalarTablePatternTimeSeries, HindcastStartTime, ForecastTime, cancellationToken)
                        .ConfigureAwait(false);

                    var forecastSamples = await scalarTablePatternForecastDataRetriever.GetForecastDataSamplesAsync(scalarTablePatternTimeSeries, startForecastTime, ForecastEndTime, ForecastTime, cancellationToken)
                        .ConfigureAwait(false);

                    SamplesForScalarTablePatternTimeSeries.Add(new TimeSeriesWithSamples<ScalarTablePatternTimeSeries, TableField>
                    {
                        Serie = scalarTablePatternTimeSeries,
                        Samples = observedSamples,
                        ForecastSamples = forecastSamples,
                    });
                }
            }
        }
    }
}
