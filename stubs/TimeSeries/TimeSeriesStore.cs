// Stand-in for the host platform: the in-memory time series store (observed samples, forecasts and properties per container and series).
using FendaVia.Em2s.TimeSeries.ForecastData;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Keeps, per (container id, series id), the observed samples by time and the forecasts by forecast time.
    /// Saving a sample at a time already present replaces it; saving a forecast at an existing forecast time merges
    /// its samples into that forecast (same rule per sample time). Thread-safe through one lock.
    /// </summary>
    public class TimeSeriesStore
    {
        private readonly object gate = new();
        private readonly Dictionary<(int Container, Guid Series), SortedList<DateTime, object>> observed = new();
        private readonly Dictionary<(int Container, Guid Series), SortedList<DateTime, SortedList<DateTime, object>>> forecasts = new();
        private readonly Dictionary<(int Container, Guid Series), ITimeSeriesPersistableProperties> properties = new();

        public void SaveObserved<TValue>(int containerId, Guid seriesId, IEnumerable<DataSample<TValue>> samples)
        {
            var savedAt = DateTime.UtcNow;
            lock (gate)
            {
                var list = GetOrAdd(observed, (containerId, seriesId));
                foreach (var sample in samples)
                {
                    list[sample.Time] = sample.ToStored(savedAt);
                }

                RemoveIfEmpty(observed, (containerId, seriesId));
            }
        }

        /// <summary>Observed samples with StartTime &lt;= Time &lt;= EndTime, in time order.</summary>
        public DataSample<TValue>[] GetObserved<TValue>(int containerId, Guid seriesId, DateTime startTime, DateTime endTime)
        {
            lock (gate)
            {
                if (!observed.TryGetValue((containerId, seriesId), out var list))
                {
                    return [];
                }

                return list.Where(p => p.Key >= startTime && p.Key <= endTime).Select(p => (DataSample<TValue>)p.Value).ToArray();
            }
        }

        /// <summary>The value in force at <paramref name="time"/>: the last sample at or before it that passes the filter.</summary>
        public DataSample<TValue>? GetInForce<TValue>(int containerId, Guid seriesId, DateTime time, Func<DataSample<TValue>, bool> filter)
        {
            lock (gate)
            {
                if (!observed.TryGetValue((containerId, seriesId), out var list))
                {
                    return null;
                }

                return list.Where(p => p.Key <= time).Select(p => (DataSample<TValue>)p.Value).LastOrDefault(filter);
            }
        }

        public int DeleteObserved(int containerId, Guid seriesId, DateTime startTime, DateTime endTime)
        {
            lock (gate)
            {
                if (!observed.TryGetValue((containerId, seriesId), out var list))
                {
                    return 0;
                }

                var times = list.Keys.Where(t => t >= startTime && t <= endTime).ToList();
                times.ForEach(t => list.Remove(t));
                RemoveIfEmpty(observed, (containerId, seriesId));
                return times.Count;
            }
        }

        public void SaveForecast<TValue>(int containerId, Guid seriesId, DateTime forecastTime, IEnumerable<DataSample<TValue>> samples)
        {
            var savedAt = DateTime.UtcNow;
            var forecast = new Forecast(forecastTime);
            lock (gate)
            {
                var byForecastTime = GetOrAdd(forecasts, (containerId, seriesId));
                if (!byForecastTime.TryGetValue(forecastTime, out var list))
                {
                    list = new SortedList<DateTime, object>();
                    byForecastTime[forecastTime] = list;
                }

                foreach (var sample in samples)
                {
                    list[sample.Time] = new ForecastDataSample<TValue>(forecast, sample.ToStored(savedAt));
                }

                // A forecast without any sample is not kept.
                if (list.Count == 0)
                {
                    byForecastTime.Remove(forecastTime);
                }

                RemoveIfEmpty(forecasts, (containerId, seriesId));
            }
        }

        /// <summary>
        /// The samples of the forecast issued at <paramref name="forecastTime"/> with StartTime &lt;= Time &lt;= EndTime,
        /// in time order; null when the series has no forecast issued at that time.
        /// </summary>
        public DataSample<TValue>[]? GetForecast<TValue>(int containerId, Guid seriesId, DateTime forecastTime, DateTime startTime, DateTime endTime)
        {
            lock (gate)
            {
                if (!forecasts.TryGetValue((containerId, seriesId), out var byForecastTime) || !byForecastTime.TryGetValue(forecastTime, out var list))
                {
                    return null;
                }

                return list.Where(p => p.Key >= startTime && p.Key <= endTime).Select(p => (DataSample<TValue>)p.Value).ToArray();
            }
        }

        /// <summary>The forecast times between StartTime and EndTime (both included), ascending.</summary>
        public DateTime[] GetForecastTimes(int containerId, Guid seriesId, DateTime startTime, DateTime endTime)
        {
            lock (gate)
            {
                if (!forecasts.TryGetValue((containerId, seriesId), out var byForecastTime))
                {
                    return [];
                }

                return byForecastTime.Keys.Where(t => t >= startTime && t <= endTime).ToArray();
            }
        }

        /// <summary>
        /// In every forecast issued at or after <paramref name="fromForecastTime"/>, deletes the samples at or after
        /// <paramref name="fromSampleTime"/>; a forecast left without samples is removed.
        /// </summary>
        public void DeleteForecastSamples(int containerId, Guid seriesId, DateTime fromForecastTime, DateTime fromSampleTime)
        {
            lock (gate)
            {
                if (!forecasts.TryGetValue((containerId, seriesId), out var byForecastTime))
                {
                    return;
                }

                foreach (var forecastTime in byForecastTime.Keys.Where(t => t >= fromForecastTime).ToList())
                {
                    var list = byForecastTime[forecastTime];
                    list.Keys.Where(t => t >= fromSampleTime).ToList().ForEach(t => list.Remove(t));
                    if (list.Count == 0)
                    {
                        byForecastTime.Remove(forecastTime);
                    }
                }

                RemoveIfEmpty(forecasts, (containerId, seriesId));
            }
        }

        public ITimeSeriesPersistableProperties? GetProperties(int containerId, Guid seriesId)
        {
            lock (gate)
            {
                return properties.GetValueOrDefault((containerId, seriesId));
            }
        }

        public void SaveProperties(int containerId, Guid seriesId, ITimeSeriesPersistableProperties value)
        {
            lock (gate)
            {
                properties[(containerId, seriesId)] = value;
            }
        }

        /// <summary>Ids of the series that have observed samples or forecasts in the container.</summary>
        public IReadOnlyList<Guid> GetSeriesIds(int containerId)
        {
            lock (gate)
            {
                return observed.Keys.Concat(forecasts.Keys).Where(k => k.Container == containerId).Select(k => k.Series).Distinct().ToList();
            }
        }

        /// <summary>Ids of the containers where the series has observed samples or forecasts.</summary>
        public IReadOnlyList<int> GetContainerIds(Guid seriesId)
        {
            lock (gate)
            {
                return observed.Keys.Concat(forecasts.Keys).Where(k => k.Series == seriesId).Select(k => k.Container).Distinct().ToList();
            }
        }

        /// <summary>Deletes everything the container holds.</summary>
        public void PurgeContainer(int containerId)
        {
            lock (gate)
            {
                foreach (var key in observed.Keys.Where(k => k.Container == containerId).ToList())
                {
                    observed.Remove(key);
                }

                foreach (var key in forecasts.Keys.Where(k => k.Container == containerId).ToList())
                {
                    forecasts.Remove(key);
                }

                foreach (var key in properties.Keys.Where(k => k.Container == containerId).ToList())
                {
                    properties.Remove(key);
                }
            }
        }

        private static TList GetOrAdd<TList>(Dictionary<(int, Guid), TList> lists, (int, Guid) key)
            where TList : new()
        {
            if (!lists.TryGetValue(key, out var list))
            {
                list = new TList();
                lists[key] = list;
            }

            return list;
        }

        private static void RemoveIfEmpty<TKey, TItem>(Dictionary<(int, Guid), SortedList<TKey, TItem>> lists, (int, Guid) key)
            where TKey : notnull
        {
            if (lists.TryGetValue(key, out var list) && list.Count == 0)
            {
                lists.Remove(key);
            }
        }
    }
}
