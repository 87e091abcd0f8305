// Stand-in for the host platform: general helpers of FendaVia.Em2s (collections, dates, strings, tracing, paths, localizable strings).
using System.Diagnostics;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;

namespace FendaVia.Em2s
{
    public static class CollectionExtensions
    {
        /// <summary>Adds every item (the items are read first, so a lazy query over the same collection is safe).</summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            ArgumentNullException.ThrowIfNull(collection);
            ArgumentNullException.ThrowIfNull(items);
            foreach (T item in items.ToList())
            {
                collection.Add(item);
            }
        }

        /// <summary>Removes every item (the items are read first, so a lazy query over the same collection is safe).</summary>
        public static void RemoveItems<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            ArgumentNullException.ThrowIfNull(collection);
            ArgumentNullException.ThrowIfNull(items);
            foreach (T item in items.ToList())
            {
                collection.Remove(item);
            }
        }
    }

    public static class EnumerableExtensions
    {
        /// <summary>Projects and drops the null results.</summary>
        public static IEnumerable<TResult> SelectNonNull<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, TResult> selector)
        {
            ArgumentNullException.ThrowIfNull(source);
            ArgumentNullException.ThrowIfNull(selector);
            foreach (TSource item in source)
            {
                TResult result = selector(item);
                if (result is not null)
                {
                    yield return result;
                }
            }
        }
    }

    public static class DateTimeHelper
    {
        /// <summary>Current UTC time truncated to whole seconds.</summary>
        public static DateTime UtcNowInSeconds => TruncateToSeconds(DateTime.UtcNow);

        /// <summary><see cref="DateTime.MaxValue"/> (UTC) truncated to whole seconds.</summary>
        public static DateTime UtcMaxValueInSeconds => TruncateToSeconds(DateTime.SpecifyKind(DateTime.MaxValue, DateTimeKind.Utc));

        /// <summary>The nearest multiple of <paramref name="step"/> (halfway rounds up); a non-positive step leaves the time as is.</summary>
        public static DateTime Round(this DateTime time, TimeSpan step)
        {
            if (step <= TimeSpan.Zero)
            {
                return time;
            }

            long half = step.Ticks / 2;
            long ticks = time.Ticks > DateTime.MaxValue.Ticks - half
                ? time.Ticks / step.Ticks * step.Ticks
                : (time.Ticks + half) / step.Ticks * step.Ticks;
            return new DateTime(ticks, time.Kind);
        }

        /// <summary>Same as <see cref="Round"/>.</summary>
        public static DateTime RoundDate(this DateTime time, TimeSpan step) => Round(time, step);

        /// <summary>The earlier of the two times.</summary>
        public static DateTime Min(this DateTime time, DateTime other) => time <= other ? time : other;

        /// <summary>The later of the two times.</summary>
        public static DateTime Max(this DateTime time, DateTime other) => time >= other ? time : other;

        private static DateTime TruncateToSeconds(DateTime time) =>
            new DateTime(time.Ticks - (time.Ticks % TimeSpan.TicksPerSecond), time.Kind);
    }

    public static class StringHelper
    {
        public static string FormatCurrentCulture(this string format, params object?[] args) =>
            string.Format(CultureInfo.CurrentCulture, format, args);

        public static string FormatCurrentUICulture(string format, params object?[] args) =>
            string.Format(CultureInfo.CurrentUICulture, format, args);

        public static string FormatInvariantCulture(string format, params object?[] args) =>
            string.Format(CultureInfo.InvariantCulture, format, args);
    }

    public static class TraceSourceExtensions
    {
        /// <summary>A trace source of that name, tracing every level to the host's console.</summary>
        public static TraceSource Create(string name) => new TraceSource(name, SourceLevels.All) { Listeners = { new ConsoleTraceListener() } };

        public static void TraceError(this TraceSource source, string message) =>
            source.TraceEvent(TraceEventType.Error, 0, message);

        public static void TraceWarning(this TraceSource source, string message) =>
            source.TraceEvent(TraceEventType.Warning, 0, message);

        public static void TraceException(this TraceSource source, Exception exception) =>
            source.TraceEvent(TraceEventType.Error, 0, exception?.ToString());
    }

    public static class PathHelper
    {
        public static void CreateDirectoriesIfNotExists(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }
    }

    /// <summary>A text resolved when it is read: from a resource property (in the current UI culture) or a plain string.</summary>
    public class LocalizableString
    {
        private readonly Func<string> resolve;

        private LocalizableString(Func<string> resolve)
        {
            this.resolve = resolve;
        }

        /// <summary>The static string property <paramref name="resourceName"/> of the resource class <paramref name="resourceType"/>.</summary>
        public static LocalizableString FromResource(Type resourceType, string resourceName)
        {
            ArgumentNullException.ThrowIfNull(resourceType);
            ArgumentNullException.ThrowIfNull(resourceName);
            PropertyInfo property = resourceType.GetProperty(resourceName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                ?? throw new ArgumentException($"The resource class {resourceType.FullName} has no static property '{resourceName}'.", nameof(resourceName));
            return new LocalizableString(() => (string?)property.GetValue(null) ?? string.Empty);
        }

        /// <summary>The resource read by the expression (e.g. <c>() => Resources.Label</c>), evaluated on each read.</summary>
        public static LocalizableString FromResource(Expression<Func<string>> resource)
        {
            ArgumentNullException.ThrowIfNull(resource);
            Func<string> compiled = resource.Compile();
            return new LocalizableString(() => compiled() ?? string.Empty);
        }

        public static LocalizableString FromString(string value) => new LocalizableString(() => value ?? string.Empty);

        public static LocalizableString FromFormatCurrentCulture(string format, object[] args) =>
            new LocalizableString(() => string.Format(CultureInfo.CurrentCulture, format, args));

        public static explicit operator string(LocalizableString value) => value?.ToString()!;

        public override string ToString() => resolve();
    }
}

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Kept apart from FendaVia.Em2s on purpose: an AsEnumerable&lt;T&gt;(this T) there would capture every LINQ
    /// <c>.AsEnumerable()</c> call written inside the FendaVia.Em2s namespaces.
    /// </summary>
    public static class ObjectEnumerableExtensions
    {
        /// <summary>A sequence holding this one object.</summary>
        public static IEnumerable<T> AsEnumerable<T>(this T item)
        {
            yield return item;
        }
    }
}
