// Stand-in for the host platform: the base time series managers (read and write the store for the container they are given) and the container manager.
using System.Collections.Concurrent;
using FendaVia.Em2s.TimeSeries.ForecastData;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>Observed samples and properties of series in the container given to each call.</summary>
    public class TimeSeriesManager : ITimeSeriesManager
    {
        private readonly TimeSeriesStore store;

        public TimeSeriesManager(TimeSeriesStore store)
        {
            this.store = store;
        }

        public Task<DeletedDataSamplesResult> DeleteDataSamplesAsync(TimeSeriesDataSamplesDeletionCriteria criteria, TimeSeriesDataSamplesDeletionOptions options, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            foreach (var seriesId in criteria.TimeSeriesIds)
            {
                store.DeleteObserved(dataContainer.Id, seriesId, criteria.StartTime, criteria.EndTime);
            }

            return Task.FromResult(new DeletedDataSamplesResult());
        }

        /// <summary>The stand-in keeps no status records (history of sample statuses), so there is nothing to delete.</summary>
        public Task DeleteDataSamplesStatusRecordsAsync(TimeSeriesDataSamplesStatusRecordsDeletionCriteria criteria, TimeSeriesDataSamplesStatusRecordsDeletionOptions options, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
            => Task.CompletedTask;

        /// <summary>The properties saved for the series in the container; null when none were saved.</summary>
        public Task<ITimeSeriesProperties> GetPropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
            => Task.FromResult<ITimeSeriesProperties>(store.GetProperties(dataContainer.Id, timeSeries.Id)!);

        public Task SavePropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries, ITimeSeriesPersistableProperties properties, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            store.SaveProperties(dataContainer.Id, timeSeries.Id, properties);
            return Task.CompletedTask;
        }

        public Task<SavedDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesDataSamples<TValue>> timeSeriesDataSamples, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            foreach (var item in timeSeriesDataSamples)
            {
                store.SaveObserved(dataContainer.Id, item.TimeSeries.Id, item.DataSamples);
            }

            return Task.FromResult(new SavedDataSamplesResult<TValue>());
        }

        /// <summary>One entry per series: the value in force at the query time (none if there is no such sample).</summary>
        public Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, InstantTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            IReadOnlyList<TimeSeriesDataSamples<TValue>> result = timeSeries
                .Select(series =>
                {
                    var sample = store.GetInForce<TValue>(dataContainer.Id, series.Id, query.Time, s => (!query.IsValid || s.IsValid) && (query.IsMissing || !s.IsMissing));
                    return new TimeSeriesDataSamples<TValue>(series, sample is null ? [] : [sample]);
                })
                .ToList();
            return Task.FromResult(result);
        }

        /// <summary>One entry per series: its samples in the interval, in time order.</summary>
        public Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, IntervalTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            IReadOnlyList<TimeSeriesDataSamples<TValue>> result = timeSeries
                .Select(series => new TimeSeriesDataSamples<TValue>(series, store.GetObserved<TValue>(dataContainer.Id, series.Id, query.StartTime, query.EndTime)))
                .ToList();
            return Task.FromResult(result);
        }
    }

    /// <summary>Forecasts of series in the container given to each call.</summary>
    public class TimeSeriesForecastDataManager : ITimeSeriesForecastDataManager
    {
        private readonly TimeSeriesStore store;

        public TimeSeriesForecastDataManager(TimeSeriesStore store)
        {
            this.store = store;
        }

        public Task<SavedForecastDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesForecastDataSamples<TValue>> timeSeriesForecastDataSamples, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            foreach (var item in timeSeriesForecastDataSamples.Where(i => i.Forecast != null))
            {
                store.SaveForecast(dataContainer.Id, item.TimeSeries.Id, item.Forecast!.Forecast.Time, item.Forecast.DataSamples);
            }

            return Task.FromResult(new SavedForecastDataSamplesResult<TValue>());
        }

        /// <summary>One entry per series: the samples of the forecast issued at the query's forecast time within its interval (Forecast null when there is no such forecast).</summary>
        public Task<IReadOnlyList<TimeSeriesForecastDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, TimeSeriesForecastDataIntervalQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            IReadOnlyList<TimeSeriesForecastDataSamples<TValue>> result = timeSeries
                .Select(series =>
                {
                    var samples = store.GetForecast<TValue>(dataContainer.Id, series.Id, query.ForecastTime, query.Interval.StartTime, query.Interval.EndTime);
                    var forecast = samples is null ? null : new ForecastDataSamples<TValue>(new Forecast(query.ForecastTime), samples);
                    return new TimeSeriesForecastDataSamples<TValue>(series, forecast);
                })
                .ToList();
            return Task.FromResult(result);
        }

        /// <summary>One entry per series: the forecasts issued within the query interval, ascending.</summary>
        public Task<IReadOnlyList<TimeSeriesForecasts>> GetForecastsAsync(IReadOnlyList<TimeSeriesBase> timeSeries, ForecastIntervalQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            IReadOnlyList<TimeSeriesForecasts> result = timeSeries
                .Select(series => new TimeSeriesForecasts(series, store.GetForecastTimes(dataContainer.Id, series.Id, query.StartTime, query.EndTime).Select(t => new Forecast(t)).ToList()))
                .ToList();
            return Task.FromResult(result);
        }
    }

    /// <summary>
    /// Containers by name, created on first request. The real-time container is "Default" with id 0; the others get
    /// ids 1, 2, ... in creation order.
    /// </summary>
    public class TimeSeriesDataContainerManager : ITimeSeriesDataContainerManager
    {
        public const string DefaultContainerName = "Default";

        private readonly ConcurrentDictionary<string, TimeSeriesDataContainer> containers = new();
        private readonly TimeSeriesDataContainer defaultContainer = new(0, DefaultContainerName);
        private int lastId;

        public TimeSeriesDataContainerManager()
        {
            containers[DefaultContainerName] = defaultContainer;
        }

        public Task<TimeSeriesDataContainer> GetDefaultAsync(CancellationToken cancellationToken = default) => Task.FromResult(defaultContainer);

        public Task<TimeSeriesDataContainer> GetAsync(string name, CancellationToken cancellationToken = default)
        {
            lock (containers)
            {
                return Task.FromResult(containers.GetOrAdd(name, n => new TimeSeriesDataContainer(++lastId, n)));
            }
        }

        /// <summary>The default container, synchronously (the routers and sources need it outside async code).</summary>
        public TimeSeriesDataContainer Default => defaultContainer;
    }
}
