// Stand-in for the host platform: time-series data sources of chart series and the context they are resolved in.
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Influx.TimeSeries
{
    /// <summary>What a data source is resolved with: the services and the time of the request.</summary>
    public class DataSourceContext
    {
        public DataSourceContext(System.IServiceProvider serviceProvider, DateTime time)
        {
            ServiceProvider = serviceProvider;
            Time = time;
        }

        public System.IServiceProvider ServiceProvider { get; }

        public DateTime Time { get; }
    }

    /// <summary>Marks a time-series source whose values are produced by a model.</summary>
    public interface IModelDataSource
    {
    }

    /// <summary>A data source that can be shown once per simulation.</summary>
    public interface ISimulationDataSource
    {
    }

    public interface IMultiScenarioDisplayDataSource
    {
        bool MultiScenarioDisplay { get; }
    }

    public interface IScalarTimeSeriesDataSource
    {
        bool MultiScenarioDisplay { get; set; }

        ScalarTimeSeries? GetScalarTimeSeries(DataSourceContext context);

        bool IsQueryForecastData();
    }

    /// <summary>
    /// A chart serie showing one scalar time series, e.g.
    /// {"type":"scalarTimeSeries","timeSeriesId":"...","queryForecastData":true,"multiScenarioDisplay":true}.
    /// </summary>
    public class ScalarTimeSeriesDataSource : DataSourceBase, IScalarTimeSeriesDataSource, ISimulationDataSource
    {
        public Guid TimeSeriesId { get; set; }

        /// <summary>True when the serie shows forecast values rather than observed ones.</summary>
        public bool QueryForecastData { get; set; }

        public bool MultiScenarioDisplay { get; set; }

        /// <summary>The series with <see cref="TimeSeriesId"/> in the entity store, or null when there is none.</summary>
        public ScalarTimeSeries? GetScalarTimeSeries(DataSourceContext context)
        {
            var store = context.ServiceProvider.GetRequiredService<IExecutionEntityStore>();
            return store.TryGetEntity<ScalarTimeSeries>(TimeSeriesId);
        }

        public bool IsQueryForecastData() => QueryForecastData;
    }

    /// <summary>
    /// The series an entity has attached under a tag (e.g. a catchment's raw rain), shown once per simulation when
    /// MultiScenarioDisplay is set: {"type":"attachedTimeSeries","entityId":"...","tag":"RawRain","multiScenarioDisplay":true}.
    /// </summary>
    public class AttachedTimeSeriesDataSource : DataSourceBase, ISimulationDataSource, IMultiScenarioDisplayDataSource
    {
        public Guid EntityId { get; set; }

        public string? Tag { get; set; }

        public bool MultiScenarioDisplay { get; set; }
    }

    /// <summary>A scalar serie of user data, optionally pinned to one scenario.</summary>
    public class UDScalarTimeSeriesDataSource : ScalarTimeSeriesDataSource
    {
        public Guid? ScenarioId { get; set; }
    }
}
