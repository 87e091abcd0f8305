// Stand-in for the host platform: the time series entities; their data methods go through the ambient-simulation routers.
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx.Em2sExtensions.TimeSeries;

namespace FendaVia.Em2s.TimeSeries
{
    public interface ITimeSeries
    {
        Guid Id { get; }
    }

    public interface ITimeSeries<TValue> : ITimeSeries
    {
    }

    public interface ITimeSeriesBase
    {
        Guid Id { get; }

        string Name { get; }
    }

    public abstract class TimeSeriesBase : EntityBase, ITimeSeriesBase, ITimeSeries
    {
        /// <summary>Deletes this series' observed samples in the range, in the ambient simulation (real time when none).</summary>
        public Task DeleteDataSamplesAsync(DataSamplesDeletionCriteria criteria, CancellationToken cancellationToken)
            => TimeSeriesManagerRouter.DeleteDataSamplesAsync(
                new TimeSeriesDataSamplesDeletionCriteria([this], criteria.StartTime, criteria.EndTime),
                new TimeSeriesDataSamplesDeletionOptions(),
                null,
                cancellationToken);

        private protected static InfluxTimeSeriesManager TimeSeriesManagerRouter => HostServices.Get<InfluxTimeSeriesManager>();

        private protected static InfluxForecastTimeSeriesManager ForecastManagerRouter => HostServices.Get<InfluxForecastTimeSeriesManager>();
    }

    /// <summary>
    /// A series of TValue samples. Reads and saves go through the DI-registered routers, so they address the ambient
    /// simulation (InfluxAsyncQueryOptions) or real time; the overloads taking a container use that container.
    /// <see cref="Source"/> writes straight to real time; for an output series of a model in the entity store it is a
    /// <see cref="ModelSource{TValue}"/>.
    /// </summary>
    public abstract class TimeSeriesBase<TValue> : TimeSeriesBase, ITimeSeries<TValue>
    {
        private ITimeSeriesSource<TValue>? source;

        public ITimeSeriesSource<TValue>? Source => source ??=
            HostServices.Get<IExecutionEntityStore>().GetEntities<FendaVia.Influx.Entities.Model>().Any(m => m.OutputTimeSeries.Contains(this))
                ? new ModelSource<TValue>(this)
                : new RealTimeSource<TValue>(this);

        /// <summary>The valid, not missing value in force at the time (last such sample at or before it), or null.</summary>
        public Task<DataSample<TValue>?> GetValidDataSampleAsync(DateTime time)
            => GetDataSampleAsync(new InstantTimeSeriesQuery(time) { IsValid = true, IsMissing = false });

        public async Task<DataSample<TValue>?> GetDataSampleAsync(InstantTimeSeriesQuery query)
        {
            var results = await TimeSeriesManagerRouter.GetDataSamplesAsync(Single, query, null).ConfigureAwait(false);
            return results.SelectMany(r => r.DataSamples).FirstOrDefault();
        }

        public async Task<DataSample<TValue>[]> GetDataSamplesAsync(DateTime startTime, DateTime endTime)
            => (await GetDataSamplesAsync(new IntervalTimeSeriesQuery(startTime, endTime), null).ConfigureAwait(false)).ToArray();

        public async Task<IReadOnlyList<DataSample<TValue>>> GetDataSamplesAsync(IntervalTimeSeriesQuery query, TimeSeriesDataContainer? container)
        {
            var results = await TimeSeriesManagerRouter.GetDataSamplesAsync(Single, query, container).ConfigureAwait(false);
            return results.SelectMany(r => r.DataSamples).ToList();
        }

        /// <summary>The samples in [start, end] preceded by the last valid, not missing sample before start (if any), in time order.</summary>
        public async Task<DataSample<TValue>[]> GetDataSamplesWithPreviousValidAsync(DateTime startTime, DateTime endTime, CancellationToken cancellationToken = default)
        {
            var inRange = await TimeSeriesManagerRouter.GetDataSamplesAsync(Single, new IntervalTimeSeriesQuery(startTime, endTime), null, cancellationToken).ConfigureAwait(false);
            var previous = await TimeSeriesManagerRouter.GetDataSamplesAsync(Single, new InstantTimeSeriesQuery(startTime) { IsValid = true, IsMissing = false }, null, cancellationToken).ConfigureAwait(false);
            return previous.SelectMany(r => r.DataSamples).Where(s => s.Time < startTime)
                .Concat(inRange.SelectMany(r => r.DataSamples))
                .OrderBy(s => s.Time)
                .ToArray();
        }

        /// <summary>The samples in [start, end] of the forecast issued at forecastTime, in time order (empty when there is no such forecast).</summary>
        public async Task<DataSample<TValue>[]> GetForecastDataSamplesAsync(DateTime startTime, DateTime endTime, DateTime forecastTime)
        {
            var forecast = await GetForecastDataSamplesAsync(new TimeSeriesForecastDataIntervalQuery(forecastTime, new IntervalTimeSeriesQuery(startTime, endTime))).ConfigureAwait(false);
            return forecast?.DataSamples.ToArray() ?? [];
        }

        public Task<ForecastDataSamples<TValue>?> GetForecastDataSamplesAsync(TimeSeriesForecastDataIntervalQuery query, CancellationToken cancellationToken = default)
            => GetForecastDataSamplesAsync(query, null, cancellationToken);

        public async Task<ForecastDataSamples<TValue>?> GetForecastDataSamplesAsync(TimeSeriesForecastDataIntervalQuery query, TimeSeriesDataContainer? container, CancellationToken cancellationToken = default)
        {
            var results = await ForecastManagerRouter.GetDataSamplesAsync(Single, query, container, cancellationToken).ConfigureAwait(false);
            return results.Select(r => r.Forecast).FirstOrDefault(f => f != null);
        }

        /// <summary>The issue times of this series' forecasts within [start, end], ascending.</summary>
        public DateTime[] GetAllForecastTimes(DateTime startTime, DateTime endTime)
        {
            var results = ForecastManagerRouter.GetForecastsAsync([this], new ForecastIntervalQuery(startTime, endTime), null).GetAwaiter().GetResult();
            return results.SelectMany(r => r.Forecasts).Select(f => f.Time).Distinct().Order().ToArray();
        }

        public Task SaveDataSamplesAsync(IEnumerable<DataSample<TValue>> samples, CancellationToken cancellationToken = default)
            => TimeSeriesManagerRouter.SaveDataSamplesAsync([new TimeSeriesDataSamples<TValue>(this, samples)], null, cancellationToken);

        public void SaveDataSamples(IEnumerable<DataSample<TValue>> samples)
            => SaveDataSamplesAsync(samples).GetAwaiter().GetResult();

        public Task SaveForecastDataSamplesAsync(ForecastDataSamples<TValue> forecast, CancellationToken cancellationToken = default)
            => ForecastManagerRouter.SaveDataSamplesAsync([new TimeSeriesForecastDataSamples<TValue>(this, forecast)], null, cancellationToken);

        private List<TimeSeriesBase<TValue>> Single => [this];
    }

    public class ScalarTimeSeries : TimeSeriesBase<double>
    {
    }

    public class ScalarTablePatternTimeSeries : TimeSeriesBase<TableField>
    {
    }

    public class KeyValueTableTimeSeries : TimeSeriesBase<TableField>
    {
    }

    /// <summary>The series' own data source: writes go straight to real time.</summary>
    public interface ITimeSeriesSource<TValue>
    {
        Task SaveDataSampleAsync(DataSample<TValue> sample);

        /// <summary>Samples at or before <paramref name="forecastTime"/> are saved as observed; later ones into the forecast issued at that time.</summary>
        Task SaveDataSamplesAsync(IEnumerable<DataSample<TValue>> samples, DateTime forecastTime);

        Task SaveForecastDataSamplesAsync(ForecastDataSamples<TValue> forecast);
    }

    /// <summary>Writes a series' samples to the real-time (default) container through the base managers, whatever the ambient simulation.</summary>
    public class RealTimeSource<TValue> : ITimeSeriesSource<TValue>
    {
        private readonly TimeSeriesBase<TValue> timeSeries;

        public RealTimeSource(TimeSeriesBase<TValue> timeSeries)
        {
            this.timeSeries = timeSeries;
        }

        public Task SaveDataSampleAsync(DataSample<TValue> sample) => SaveObservedAsync([sample]);

        public async Task SaveDataSamplesAsync(IEnumerable<DataSample<TValue>> samples, DateTime forecastTime)
        {
            var list = samples.ToList();
            await SaveObservedAsync(list.Where(s => s.Time <= forecastTime).ToList()).ConfigureAwait(false);
            var forecastSamples = list.Where(s => s.Time > forecastTime).ToList();
            if (forecastSamples.Count > 0)
            {
                await SaveForecastDataSamplesAsync(new ForecastDataSamples<TValue>(new Forecast(forecastTime), forecastSamples)).ConfigureAwait(false);
            }
        }

        public Task SaveForecastDataSamplesAsync(ForecastDataSamples<TValue> forecast)
            => HostServices.Get<TimeSeriesForecastDataManager>().SaveDataSamplesAsync([new TimeSeriesForecastDataSamples<TValue>(timeSeries, forecast)], RealTime);

        private Task SaveObservedAsync(List<DataSample<TValue>> samples)
            => samples.Count == 0
                ? Task.CompletedTask
                : HostServices.Get<TimeSeriesManager>().SaveDataSamplesAsync([new TimeSeriesDataSamples<TValue>(timeSeries, samples)], RealTime);

        private static TimeSeriesDataContainer RealTime => HostServices.Get<TimeSeriesDataContainerManager>().Default;
    }

    /// <summary>The source of a series a model computes: writes go to real time like any other source.</summary>
    public class ModelSource<TValue>(TimeSeriesBase<TValue> timeSeries) : RealTimeSource<TValue>(timeSeries), FendaVia.Influx.TimeSeries.IModelDataSource
    {
    }
}
