// Stand-in for the host platform: data container criteria providers (which containers a run reads from).
using FendaVia.Influx.Execution.Containers.DataContainerCriteria;

namespace FendaVia.Influx.Execution
{
    public interface IInfluxTimeSeriesDataContainerCriteriaProvider
    {
        InfluxTimeSeriesDataContainerCriteria GetDataContainerCriteria();
    }
}

namespace FendaVia.Influx.Execution.Containers.DataContainerCriteria
{
    public class InfluxTimeSeriesDataContainerCriteria
    {
        /// <summary>Names (or name prefixes) of the containers to read from.</summary>
        public IList<string> ContainersNames { get; set; } = new List<string>();
    }

    public abstract class InfluxTimeSeriesDataContainerCriteriaProviderBase : IInfluxTimeSeriesDataContainerCriteriaProvider
    {
        /// <summary>Name of the real-time (default) data container.</summary>
        public string DefaultContainerName => FendaVia.Em2s.TimeSeries.TimeSeriesDataContainerManager.DefaultContainerName;

        public abstract InfluxTimeSeriesDataContainerCriteria GetDataContainerCriteria();
    }
}
