// Stand-in for the host platform: data edit forms and time-series groups (the series a user may edit or copy).
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s
{
    /// <summary>A form through which users edit series; the host fills <see cref="TimeSeries"/>.</summary>
    public class DataEditForm : EntityBase
    {
        /// <summary>The series shown on the form, in order.</summary>
        public List<TimeSeriesBase> TimeSeries { get; } = new();

        /// <summary>The scalar series of the form.</summary>
        public IEnumerable<ScalarTimeSeries> GetScalarTimeSeries() => TimeSeries.OfType<ScalarTimeSeries>().ToList();

        /// <summary>Every series of the form (the ones a scenario copies).</summary>
        public IEnumerable<TimeSeriesBase> GetTimeSeriesToCopy() => TimeSeries.ToList();
    }
}

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>A named group of scalar series; the host fills <see cref="TimeSeries"/>.</summary>
    public class TimeSeriesGroup : EntityBase
    {
        public List<ScalarTimeSeries> TimeSeries { get; } = new();
    }

    public static class TimeSeriesGroupExtensions
    {
        /// <summary>The series of all the groups, in order (repeats kept).</summary>
        public static IEnumerable<TimeSeriesBase> GetTimeSeries(this IEnumerable<TimeSeriesGroup> groups)
        {
            ArgumentNullException.ThrowIfNull(groups);
            return groups.SelectMany(group => group.TimeSeries).ToList();
        }
    }
}

namespace FendaVia.Influx.Entities
{
    using FendaVia.Em2s;

    public static class DataEditFormExtensions
    {
        /// <summary>The series to copy of all the forms, in order (repeats kept).</summary>
        public static IEnumerable<TimeSeriesBase> GetSeriesForScenarioCopy(this IEnumerable<DataEditForm> forms)
        {
            ArgumentNullException.ThrowIfNull(forms);
            return forms.SelectMany(form => form.GetTimeSeriesToCopy()).ToList();
        }
    }
}
