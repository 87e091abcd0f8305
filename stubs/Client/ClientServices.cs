// Stand-in for the host platform: the dashboard services the module implements and the dashboard scenario settings.
using System.Text.Json.Nodes;
using FendaVia.Influx.Simulation;

namespace FendaVia.Influx.Client
{
    /// <summary>Scenario settings read from a dashboard's JSON.</summary>
    public class DashboardScenarioConfiguration
    {
        public List<string>? RestrictToScenario { get; set; }

        public bool DeselectOperationalScenario { get; set; }

        public SimulationInfo? DefaultMasterScenario { get; set; }
    }

    /// <summary>Rewrites chart series and table widgets of client content for the simulations shown.</summary>
    public interface IClientContentModifier
    {
        Task ProcessChartAsync(JsonNode seriesJsonArray, IEnumerable<ChartSerie> chartSeries, IInfluxSimulation[] simulations);

        Task ProcessTableWidgetAsync(JsonNode tablesJsonNode, TableWidget tableWidget, IInfluxSimulation[] simulations);
    }

    /// <summary>Adapts dashboard JSON and detail element trees to several simulations.</summary>
    public interface IMultiScenarioViewContentAdapter
    {
        Task<string> AdaptViewContentAsync(string content, IInfluxSimulation[] simulations);

        Task AdaptEntityDetailsAsync(UIElement element, IInfluxSimulation[] simulations);
    }

    /// <summary>What the dashboards call to show several scenarios side by side.</summary>
    public interface IScenarioViewService
    {
        Task AdaptEntityDetailsAsync(EntityDetails entityDetails, int[] simulationIds, CancellationToken cancellationToken = default);

        Task<string> AdaptContentAsync(string content, int[] simulationIds, CancellationToken cancellationToken = default);

        DashboardScenarioConfiguration GetDashboardScenarioConfiguration(string content);
    }
}
