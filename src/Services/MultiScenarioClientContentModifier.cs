using FendaVia.Influx.Client;
using FendaVia.Influx.SpecializedRepositories;
using FendaVia.Influx.TimeSeries;
using Lordetro.Em2s.Application.TimeSeries;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace FendaVia.Influx.Scenario.Services;

public class MultiScenarioClientContentModifier : IClientContentModifier
{
    private readonly IServiceProvider serviceProvider;

    private readonly IInfluxSimulationManager influxSimulationManager;

    private readonly ITimeSeriesByDataContainerRepository timeSeriesByDataContainerRepository;

    public MultiScenarioClientContentModifier(IServiceProvider serviceProvider, IInfluxSimulationManager influxSimulationManager, ITimeSeriesByDataContainerRepository timeSeriesByDataContainerRepository)
    {
        this.serviceProvider = serviceProvider;
        this.influxSimulationManager = influxSimulationManager;
        this.timeSeriesByDataContainerRepository = timeSeriesByDataContainerRepository;
    }

    public async Task ProcessChartAsync(JsonNode seriesJsonArray, IEnumerable<ChartSerie> chartSeries, IInfluxSimulation[] simulations)
    {
        //NOTE : for this extender, we use the main simulation to display the chart, so we remove it from the simulations list that will be used for generating differents graph as it will be already displayed by default...
        var mainSimulation = GetMainSimulation();
        // Reference comparison: the main simulation is removed only if the same instance is in the
        // array.
        var nonMainSimulation = simulations.Where(s => s != mainSimulation).ToArray();

        MultiScenarioChartModifier scenarioChartModifier = new MultiScenarioChartModifier(serviceProvider, timeSeriesByDataContainerRepository);
        await scenarioChartModifier.ProcessChartAsync(seriesJsonArray, chartSeries, nonMainSimulation);
    }


    /// <summary>
    /// Columns for the other simulations are added to the table JSON; the main simulation's name is
    /// passed so its own columns can be labelled.
    /// </summary>
    public Task ProcessTableWidgetAsync(JsonNode tablesJsonNode, TableWidget tableWidget, IInfluxSimulation[] simulations)
    {
        //NOTE : for this extender, we use the main simulation to display the table, so we remove it from the simulations list that will be used for generating differents columns as it will be already displayed by default...
        var mainSimulation = GetMainSimulation();
        var nonMainSimulation = simulations.Where(s => s != mainSimulation).ToArray();

        MultiScenarioTableModifier modifier = new MultiScenarioTableModifier();
        modifier.ProcessTableWidget(tablesJsonNode, tableWidget, nonMainSimulation, mainSimulation.DisplayName);

        return Task.CompletedTask;
    }

    private IInfluxSimulation GetMainSimulation()
    {
        var currentSimulation = influxSimulationManager.GetSimulationFromCurrentContext();

        // Without a simulation in the current context, the first REF simulation is used; First
        // throws if there is none.
        return currentSimulation ?? influxSimulationManager.GetSimulations().First(s => s.SimulationType == InfluxSimulationType.REF);
    }
}
