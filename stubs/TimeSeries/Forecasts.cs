// Stand-in for the host platform: forecasts (samples issued at a forecast time), their queries and the forecast manager contract.
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.TimeSeries.ForecastData
{
    /// <summary>A forecast, identified by the time it was issued.</summary>
    public class Forecast
    {
        public Forecast(DateTime time)
        {
            Time = time;
        }

        public DateTime Time { get; }
    }

    public interface IForecastDataSample
    {
        Forecast Forecast { get; }
    }

    /// <summary>A sample that belongs to a forecast.</summary>
    public record ForecastDataSample<TValue> : DataSample<TValue>, IForecastDataSample
    {
        public ForecastDataSample(Forecast forecast, DataSample<TValue> sample)
            : base(sample)
        {
            Forecast = forecast;
        }

        public Forecast Forecast { get; init; }
    }

    /// <summary>The samples of one forecast.</summary>
    public class ForecastDataSamples<TValue>
    {
        public ForecastDataSamples(Forecast forecast, IEnumerable<DataSample<TValue>> dataSamples)
        {
            Forecast = forecast;
            DataSamples = dataSamples.ToList();
        }

        public Forecast Forecast { get; }

        public IReadOnlyList<DataSample<TValue>> DataSamples { get; }
    }

    /// <summary>Forecasts issued between StartTime and EndTime (inclusive).</summary>
    public class ForecastIntervalQuery
    {
        public ForecastIntervalQuery(DateTime startTime, DateTime endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }

        public DateTime StartTime { get; }

        public DateTime EndTime { get; }
    }

    /// <summary>The samples of the forecast issued at ForecastTime whose times fall in Interval.</summary>
    public class TimeSeriesForecastDataIntervalQuery
    {
        public TimeSeriesForecastDataIntervalQuery(DateTime forecastTime, IntervalTimeSeriesQuery interval)
        {
            ForecastTime = forecastTime;
            Interval = interval;
        }

        public DateTime ForecastTime { get; }

        public IntervalTimeSeriesQuery Interval { get; }
    }

    public class TimeSeriesForecastDataSamples<TValue>
    {
        public TimeSeriesForecastDataSamples(TimeSeriesBase<TValue> timeSeries, ForecastDataSamples<TValue>? forecast)
        {
            TimeSeries = timeSeries;
            Forecast = forecast;
        }

        public TimeSeriesBase<TValue> TimeSeries { get; }

        /// <summary>Null when the series has no forecast at the queried forecast time.</summary>
        public ForecastDataSamples<TValue>? Forecast { get; }
    }

    /// <summary>The forecasts (issue times) of one series.</summary>
    public class TimeSeriesForecasts
    {
        public TimeSeriesForecasts(TimeSeriesBase timeSeries, IReadOnlyList<Forecast> forecasts)
        {
            TimeSeries = timeSeries;
            Forecasts = forecasts;
        }

        public TimeSeriesBase TimeSeries { get; }

        public IReadOnlyList<Forecast> Forecasts { get; }
    }

    public class SavedForecastDataSamplesResult<TValue>
    {
    }

    public interface ITimeSeriesForecastDataManager
    {
        Task<SavedForecastDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesForecastDataSamples<TValue>> timeSeriesForecastDataSamples, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

        Task<IReadOnlyList<TimeSeriesForecastDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, TimeSeriesForecastDataIntervalQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

        Task<IReadOnlyList<TimeSeriesForecasts>> GetForecastsAsync(IReadOnlyList<TimeSeriesBase> timeSeries, ForecastIntervalQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);
    }
}

namespace FendaVia.Em2s.Core.TimeSeries.ScalarOccurences
{
    using FendaVia.Em2s.TimeSeries.ForecastData;

    /// <summary>Single-series forms of the forecast manager calls.</summary>
    public static class TimeSeriesForecastDataManagerExtensions
    {
        public static async Task<ForecastDataSamples<TValue>?> GetDataSamplesAsync<TValue>(this ITimeSeriesForecastDataManager manager, TimeSeriesBase<TValue> timeSeries, TimeSeriesForecastDataIntervalQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            var results = await manager.GetDataSamplesAsync(new List<TimeSeriesBase<TValue>> { timeSeries }, query, dataContainer, cancellationToken).ConfigureAwait(false);
            return results.Select(r => r.Forecast).FirstOrDefault(f => f != null);
        }

        public static async Task<IReadOnlyList<Forecast>> GetForecastsAsync(this ITimeSeriesForecastDataManager manager, TimeSeriesBase timeSeries, ForecastIntervalQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            var results = await manager.GetForecastsAsync(new List<TimeSeriesBase> { timeSeries }, query, dataContainer, cancellationToken).ConfigureAwait(false);
            return results.SelectMany(r => r.Forecasts).ToList();
        }
    }
}
