// Stand-in for the host platform: time series data containers, queries and the ITimeSeriesManager contract.
namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>A named store partition: the real-time (default) data or one simulation's own data.</summary>
    public class TimeSeriesDataContainer
    {
        public TimeSeriesDataContainer(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; }

        public string Name { get; }

        public override string ToString() => $"{Name} #{Id}";
    }

    public interface ITimeSeriesDataContainerManager
    {
        Task<TimeSeriesDataContainer> GetDefaultAsync(CancellationToken cancellationToken = default);

        Task<TimeSeriesDataContainer> GetAsync(string name, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// The value in force at Time: the last sample at or before it. IsValid = true keeps only valid samples,
    /// IsMissing = false leaves out missing ones; the defaults (false, true) filter nothing.
    /// </summary>
    public class InstantTimeSeriesQuery
    {
        public InstantTimeSeriesQuery(DateTime time)
        {
            Time = time;
        }

        public DateTime Time { get; }

        public bool IsValid { get; set; }

        public bool IsMissing { get; set; } = true;
    }

    /// <summary>The samples whose time is between StartTime and EndTime, both included.</summary>
    public class IntervalTimeSeriesQuery
    {
        public IntervalTimeSeriesQuery(DateTime startTime, DateTime endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }

        public DateTime StartTime { get; }

        public DateTime EndTime { get; }
    }

    public interface ITimeSeriesDataSamples
    {
        ITimeSeries TimeSeries { get; }

        IReadOnlyCollection<IDataSample> DataSamples { get; }
    }

    public class TimeSeriesDataSamples<TValue> : ITimeSeriesDataSamples
    {
        public TimeSeriesDataSamples(TimeSeriesBase<TValue> timeSeries, IEnumerable<DataSample<TValue>> dataSamples)
        {
            TimeSeries = timeSeries;
            DataSamples = dataSamples.ToList();
        }

        public TimeSeriesBase<TValue> TimeSeries { get; }

        public IReadOnlyList<DataSample<TValue>> DataSamples { get; }

        ITimeSeries ITimeSeriesDataSamples.TimeSeries => TimeSeries;

        IReadOnlyCollection<IDataSample> ITimeSeriesDataSamples.DataSamples => DataSamples;
    }

    /// <summary>Deletes the samples of the given series between StartTime and EndTime (both included).</summary>
    public class TimeSeriesDataSamplesDeletionCriteria
    {
        public TimeSeriesDataSamplesDeletionCriteria(IEnumerable<ITimeSeries> timeSeries, DateTime startTime, DateTime endTime)
        {
            TimeSeriesIds = timeSeries.Select(t => t.Id).ToList();
            StartTime = startTime;
            EndTime = endTime;
        }

        public IReadOnlyList<Guid> TimeSeriesIds { get; }

        public DateTime StartTime { get; }

        public DateTime EndTime { get; }
    }

    public class TimeSeriesDataSamplesDeletionOptions
    {
    }

    public class TimeSeriesDataSamplesStatusRecordsDeletionCriteria
    {
    }

    public class TimeSeriesDataSamplesStatusRecordsDeletionOptions
    {
    }

    public class DeletedDataSamplesResult
    {
    }

    public class SavedDataSamplesResult<TValue>
    {
    }

    /// <summary>The time range of a series' observed-sample deletion.</summary>
    public class DataSamplesDeletionCriteria
    {
        public DataSamplesDeletionCriteria(DateTime startTime, DateTime endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }

        public DateTime StartTime { get; }

        public DateTime EndTime { get; }
    }

    public interface ITimeSeriesProperties
    {
    }

    public interface ITimeSeriesPersistableProperties : ITimeSeriesProperties
    {
    }

    public interface ITimeSeriesManager
    {
        Task<DeletedDataSamplesResult> DeleteDataSamplesAsync(TimeSeriesDataSamplesDeletionCriteria criteria, TimeSeriesDataSamplesDeletionOptions options, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

        Task DeleteDataSamplesStatusRecordsAsync(TimeSeriesDataSamplesStatusRecordsDeletionCriteria criteria, TimeSeriesDataSamplesStatusRecordsDeletionOptions options, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

        Task<ITimeSeriesProperties> GetPropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

        Task SavePropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries, ITimeSeriesPersistableProperties properties, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

        Task<SavedDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesDataSamples<TValue>> timeSeriesDataSamples, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

        Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, InstantTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

        Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, IntervalTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);
    }

    /// <summary>Single-series forms of the ITimeSeriesManager reads.</summary>
    public static class TimeSeriesManagerExtensions
    {
        public static async Task<IReadOnlyCollection<DataSample<TValue>>> GetDataSamplesAsync<TValue>(this ITimeSeriesManager manager, TimeSeriesBase<TValue> timeSeries, InstantTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            var results = await manager.GetDataSamplesAsync(new List<TimeSeriesBase<TValue>> { timeSeries }, query, dataContainer, cancellationToken).ConfigureAwait(false);
            return results.SelectMany(r => r.DataSamples).ToReadOnlyCollection();
        }

        public static async Task<IReadOnlyCollection<DataSample<TValue>>> GetDataSamplesAsync<TValue>(this ITimeSeriesManager manager, TimeSeriesBase<TValue> timeSeries, IntervalTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            var results = await manager.GetDataSamplesAsync(new List<TimeSeriesBase<TValue>> { timeSeries }, query, dataContainer, cancellationToken).ConfigureAwait(false);
            return results.SelectMany(r => r.DataSamples).ToReadOnlyCollection();
        }
    }
}
