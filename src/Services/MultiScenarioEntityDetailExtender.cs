using FendaVia.Em2s;
using FendaVia.Influx.Client;
using FendaVia.Influx.TimeSeries;
using Lordetro.Em2s.Application.BuildingBlocks.Json;
using Lordetro.Em2s.Application.TimeSeries;
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace FendaVia.Influx.Scenario.Services;

/// <summary>
/// Walks a detail-page element tree and rewrites its charts and tables in place for each
/// simulation.
/// </summary>
internal class MultiScenarioEntityDetailExtender
{
    private readonly JsonSerializerOptions jsonSerializerOptions;
    private readonly IInfluxSimulation[] simulations;
    private readonly IClientContentModifier clientContentModifier;
    private readonly IServiceProvider serviceProvider;
    private readonly HashSet<UIElement> processed = new HashSet<UIElement>();

    internal MultiScenarioEntityDetailExtender(JsonSerializerOptions jsonSerializerOptions, IClientContentModifier clientContentModifier, IServiceProvider serviceProvider, IInfluxSimulation[] simulations)
    {
        this.jsonSerializerOptions = jsonSerializerOptions;
        this.clientContentModifier = clientContentModifier;
        this.serviceProvider = serviceProvider;
        this.simulations = simulations;
    }

    internal async Task ExtendAsync(UIElement element)
    {
        // Infinite loop protection.
        if (processed.Contains(element))
            return;
        // Marking before descending keeps an element reached twice, or through a cycle, from being
        // processed again.
        processed.Add(element);

        // Règles d'extension.
        switch (element)
        {
            case Chart chartWidget:
                await UpdateChartWidgetAsync(chartWidget);
                break;

            case TableWidget tableWidget:
                await UpdateTableWidgetAsync(tableWidget);
                break;

            case IUIElementContent content:
                // Un panel peut descendre en profondeur et nous même aussi.
                await ExtendAsync(content.Content);
                break;

            case IUIElementContainer container:
                // Un panel peut descendre en profondeur et nous même aussi.
                foreach (var child in container.Children)
                    await ExtendAsync(child);
                break;

            default:
                // Autrement, l'élément est laissé tel quel.
                break;
        }
    }

    private static bool ShouldDuplicateForMultiScenario(DataSourceContext dataSourceContext, IScalarTimeSeriesDataSource scalarTimeSeriesDataSource)
    {
        // Only series whose time series comes from a model data source get the multi-scenario
        // flag.
        return scalarTimeSeriesDataSource
            .GetScalarTimeSeries(dataSourceContext)?.Source is IModelDataSource;
    }

    private void SetMultiScenarioDisplayToScalarTimeSeriesDataSource(Collection<ChartSerie> chartSeries)
    {
        var dataSourceContext = new DataSourceContext(serviceProvider, DateTimeHelper.UtcNowInSeconds);
        foreach (var chartSerie in chartSeries)
        {
            if (chartSerie.DataSource is not IScalarTimeSeriesDataSource scalarTimeSeriesDataSource)
                continue;

            if (ShouldDuplicateForMultiScenario(dataSourceContext, scalarTimeSeriesDataSource))
            {
                scalarTimeSeriesDataSource.MultiScenarioDisplay = true;
            }
        }
    }

    private async Task UpdateTableWidgetAsync(TableWidget tableWidget)
    {
        // Convert to JsonNode to work on the same principles as this visitor
        var json = JsonSerializer.Serialize(tableWidget, jsonSerializerOptions);
        var tableJsonObject = JsonNode.Parse(json).AsObject();

        // Pick Infragraphic specific content and duplicate with everything for each simulation
        await clientContentModifier.ProcessTableWidgetAsync(tableJsonObject, tableWidget, simulations);

        // Convert back again, this way we don't have to manually update each field in the UIElement, nice!
        var updatedTable = JsonSerializer.Deserialize<TableWidget>(tableJsonObject.ToString(), jsonSerializerOptions);
        // Only the columns are copied back; every other change made to the table JSON is dropped.
        if ((tableWidget.DataSource as SourcesTableDataSource) != null)
        {
            (tableWidget.DataSource as SourcesTableDataSource).Columns = (updatedTable.DataSource as SourcesTableDataSource).Columns;
        }
    }

    private async Task UpdateChartWidgetAsync(Chart chart)
    {
        var newGroups = new Collection<ChartGroup>();
        foreach (var group in chart.Groups)
        {
            newGroups.Add(group);

            // Convert to JsonNode to work on the same principles as this visitor
            var json = JsonSerializer.Serialize(group.Series, jsonSerializerOptions);
            var seriesJsonArray = JsonNode.Parse(json).AsArray();

            // The flag is set after the series have been serialized, so it is not in the JSON; it
            // reaches the modifier only through the serie objects passed next.
            SetMultiScenarioDisplayToScalarTimeSeriesDataSource(group.Series);

            // Pick Infragraphic specific content and duplicate with everything for each simulation
            await clientContentModifier.ProcessChartAsync(seriesJsonArray, group.Series, simulations);

            // Convert back again, this way we don't have to manually update each field in the UIElement, nice!
            group.Series = JsonSerializer.Deserialize<Collection<ChartSerie>>(seriesJsonArray.ToString(), jsonSerializerOptions);
        }
        chart.Groups = newGroups;
    }
}
