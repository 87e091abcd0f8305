// Stand-in for the host platform: the compute dispatcher, which records the recomputations it is asked for.
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;

namespace Lordetro.Em2s.Application.TimeSeries
{
    public interface IComputeDispatcher : IDisposable
    {
        void AppendObservedCompute<T>(IEnumerable<DataSample<T>> samples, TimeSeriesBase<T> timeSeries);

        void AppendForecastCompute<T>(IEnumerable<ForecastDataSample<T>> samples, DateTime forecastTime, TimeSeriesBase<T> timeSeries);

        void AppendObservedAndForecastCompute<T>(IEnumerable<DataSample<T>> samples, DateTime forecastTime, TimeSeriesBase<T> timeSeries);
    }

    public interface IComputeDispatcherFactory
    {
        IComputeDispatcher Create(string name);
    }

    public enum ComputeKind
    {
        Observed,
        Forecast,
        ObservedAndForecast,
    }

    /// <summary>One recomputation asked of a dispatcher: which dispatcher (its label), what kind, for which series and sample times.</summary>
    public record ComputeRequest(string DispatcherName, ComputeKind Kind, Guid TimeSeriesId, string TimeSeriesName, DateTime? ForecastTime, IReadOnlyList<DateTime> SampleTimes);

    /// <summary>Creates dispatchers that all record into <see cref="Requests"/>, for the host to read.</summary>
    public class ComputeDispatcherFactory : IComputeDispatcherFactory
    {
        private readonly List<ComputeRequest> requests = new();

        /// <summary>Every recomputation asked so far, in order.</summary>
        public IReadOnlyList<ComputeRequest> Requests
        {
            get
            {
                lock (requests)
                {
                    return requests.ToList();
                }
            }
        }

        public IComputeDispatcher Create(string name) => new ComputeDispatcher(name, this);

        private void Record(ComputeRequest request)
        {
            lock (requests)
            {
                requests.Add(request);
            }
        }

        private sealed class ComputeDispatcher(string name, ComputeDispatcherFactory factory) : IComputeDispatcher
        {
            public void AppendObservedCompute<T>(IEnumerable<DataSample<T>> samples, TimeSeriesBase<T> timeSeries)
                => Append(ComputeKind.Observed, samples, null, timeSeries);

            public void AppendForecastCompute<T>(IEnumerable<ForecastDataSample<T>> samples, DateTime forecastTime, TimeSeriesBase<T> timeSeries)
                => Append(ComputeKind.Forecast, samples, forecastTime, timeSeries);

            public void AppendObservedAndForecastCompute<T>(IEnumerable<DataSample<T>> samples, DateTime forecastTime, TimeSeriesBase<T> timeSeries)
                => Append(ComputeKind.ObservedAndForecast, samples, forecastTime, timeSeries);

            public void Dispose()
            {
            }

            private void Append<T>(ComputeKind kind, IEnumerable<DataSample<T>> samples, DateTime? forecastTime, TimeSeriesBase<T> timeSeries)
                => factory.Record(new ComputeRequest(name, kind, timeSeries.Id, timeSeries.Name, forecastTime, samples.Select(s => s.Time).ToList()));
        }
    }
}
