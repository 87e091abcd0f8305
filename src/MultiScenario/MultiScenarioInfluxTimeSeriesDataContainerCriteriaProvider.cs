/*
 * Supplies the container criteria for multi-scenario time-series data, listing the base class's
 * default container name followed by the multi-scenario prefix constant.
 */
using System.Diagnostics.CodeAnalysis;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Execution.Containers.DataContainerCriteria;

namespace FendaVia.Influx.Scenario.MultiScenario;

[ExcludeFromCodeCoverage]
public sealed class MultiScenarioInfluxTimeSeriesDataContainerCriteriaProvider : InfluxTimeSeriesDataContainerCriteriaProviderBase
{
    public override InfluxTimeSeriesDataContainerCriteria GetDataContainerCriteria()
    {
        return new InfluxTimeSeriesDataContainerCriteria
        {
            ContainersNames = new List<string> { DefaultContainerName, Consts.MultiScenarioPrefix }
        };
    }
}
