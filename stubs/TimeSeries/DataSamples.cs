// Stand-in for the host platform: data samples (value at a time with status, tag and validity flags) and their helpers.
namespace FendaVia.Em2s.TimeSeries
{
    public interface IDataSample
    {
        DateTime Time { get; }
    }

    public enum DataSampleStatus
    {
        Raw,
        User,
    }

    /// <summary>
    /// One value of a series at a time. A record, so copies (Duplicate*, the builder) keep the runtime type:
    /// a copy of a forecast sample is still a forecast sample. The host seeds samples with
    /// <c>new DataSample&lt;T&gt;(time, value) { IsValid = ..., IsMissing = ... }</c>.
    /// </summary>
    public record DataSample<TValue> : IDataSample
    {
        public DataSample(DateTime time, TValue value)
        {
            Time = time;
            Value = value;
        }

        public DateTime Time { get; init; }

        /// <summary>When the sample was written; left unset (default) until it is saved, the store then stamps the save time.</summary>
        public DateTime UpdatedTime { get; init; }

        public TValue Value { get; init; }

        public DataSampleStatus Status { get; init; } = DataSampleStatus.Raw;

        public string? Tag { get; init; }

        public bool IsValid { get; init; } = true;

        public bool IsMissing { get; init; }

        public bool IsForecast() => this is ForecastData.IForecastDataSample;

        // The Duplicate* copies are new samples: their UpdatedTime is cleared so saving them stamps the save time.
        public DataSample<TValue> DuplicateWithTime(DateTime time) => this with { Time = time, UpdatedTime = default };

        public DataSample<TValue> DuplicateWithTimeAndStatus(DateTime time, DataSampleStatus status)
            => this with { Time = time, Status = status, UpdatedTime = default };

        public DataSample<TValue> DuplicateWithTimeStatusAndTag(DateTime time, DataSampleStatus status, string tag)
            => this with { Time = time, Status = status, Tag = tag, UpdatedTime = default };

        /// <summary>The plain (non-forecast) copy kept by the store, stamped with the save time unless already set.</summary>
        internal DataSample<TValue> ToStored(DateTime savedAt)
            => new DataSample<TValue>(this) { UpdatedTime = UpdatedTime == default ? savedAt : UpdatedTime };
    }

    public class DataSampleBuilder<TValue>
    {
        private DataSample<TValue> sample;

        public DataSampleBuilder(DataSample<TValue> sample)
        {
            this.sample = sample;
        }

        public DataSampleBuilder<TValue> WithUpdatedTime(DateTime updatedTime)
        {
            sample = sample with { UpdatedTime = updatedTime };
            return this;
        }

        public DataSampleBuilder<TValue> WithStatus(DataSampleStatus status)
        {
            sample = sample with { Status = status };
            return this;
        }

        public DataSampleBuilder<TValue> WithTag(string tag)
        {
            sample = sample with { Tag = tag };
            return this;
        }

        public DataSample<TValue> Build() => sample with { };
    }

    public static class DataSampleHelper
    {
        public static bool IsValidAndNotMissing<TValue>(DataSample<TValue> sample) => sample.IsValid && !sample.IsMissing;

        public static DataSample<TValue> CreateRaw<TValue>(DateTime time, TValue value)
            => new DataSample<TValue>(time, value) { Status = DataSampleStatus.Raw };
    }

    public static class DateTimeExtensions
    {
        public static DateTime TruncateMillisecond(this DateTime time)
            => new DateTime(time.Ticks - (time.Ticks % TimeSpan.TicksPerSecond), time.Kind);
    }

    public static class ReadOnlyCollectionExtensions
    {
        public static IReadOnlyCollection<T> ToReadOnlyCollection<T>(this IEnumerable<T> source) => source.ToList().AsReadOnly();
    }

    /// <summary>One sample together with its series.</summary>
    public class TimeSeriesDataSample<TValue>
    {
        public TimeSeriesDataSample(TimeSeriesBase<TValue> timeSeries, DataSample<TValue> dataSample)
        {
            TimeSeries = timeSeries;
            DataSample = dataSample;
        }

        public ITimeSeries TimeSeries { get; }

        public DataSample<TValue> DataSample { get; }
    }

    public enum TableTimeSeriesColumnDataType
    {
        String,
        Double,
    }

    public class TableTimeSeriesColumn
    {
        public TableTimeSeriesColumn(string name, TableTimeSeriesColumnDataType dataType)
        {
            Name = name;
            DataType = dataType;
        }

        public string Name { get; }

        public TableTimeSeriesColumnDataType DataType { get; }
    }

    /// <summary>A table value (columns and rows) stored as one sample of a table series.</summary>
    public class TableField
    {
        private readonly List<object[]> rows = new();

        public TableField(TableTimeSeriesColumn[] columns)
        {
            Columns = columns;
        }

        public IReadOnlyList<TableTimeSeriesColumn> Columns { get; }

        /// <summary>The rows added so far, for the host to read.</summary>
        public IReadOnlyList<object[]> Rows => rows;

        public void AddRow(object[] values)
        {
            if (values.Length != Columns.Count)
            {
                throw new ArgumentException($"A row needs {Columns.Count} values, got {values.Length}.", nameof(values));
            }

            rows.Add(values);
        }
    }
}
