/*
 * Walks a view's JSON tree and rewrites chart and sources-table widget configurations in place for
 * multi-scenario display. ExtendAsync parses the content, and InspectJsonNodeAsync recurses
 * through every object, including objects held directly in arrays. Each object that carries
 * widgetTypeName is dispatched by InspectWidgetAsync to the chart or table update. Those updates
 * hand nodes still attached to the root to clientContentModifier, so its edits appear when the
 * root is serialized back with the same options.
 */
using FendaVia.Influx.Client;
using Lordetro.Em2s.Application.BuildingBlocks.Json;
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace FendaVia.Influx.Scenario.Services
{
    internal class MultiScenarioViewContentExtender
    {
        private readonly JsonSerializerOptions jsonSerializerOptions;
        private readonly IClientContentModifier clientContentModifier;
        private readonly IInfluxSimulation[] simulations;

        internal MultiScenarioViewContentExtender(JsonSerializerOptions jsonSerializerOptions, IClientContentModifier clientContentModifier, IInfluxSimulation[] simulations)
        {
            this.jsonSerializerOptions = jsonSerializerOptions;
            this.clientContentModifier = clientContentModifier;
            this.simulations = simulations;
        }

        internal async Task<string> ExtendAsync(string content)
        {
            // This method extracts and converts JSON elements.

            var root = JsonNode.Parse(content)?.AsObject();
            // Parse returns null for the JSON literal null, which becomes this error. A root that
            // is not an object makes AsObject throw before this check.
            if (root == null)
                throw new InvalidOperationException("Invalid JSON content");

            await InspectJsonNodeAsync(root, simulations);

            return root.ToJsonString(jsonSerializerOptions);
        }

        private async Task InspectJsonNodeAsync(JsonObject node, IInfluxSimulation[] simulations)
        {
            // This method inspect each node.

            if (node.TryGetPropertyValue("widgetTypeName", out var widgetTypeName))
            {
                // The widget is handled before its properties are enumerated, so the loop below
                // then walks the already modified configuration and still reaches widgets nested
                // inside it.
                await InspectWidgetAsync(node, simulations, widgetTypeName);
            }

            // Recursive call, inspecting all tree branches down to nodes.
            foreach (var property in node)
            {
                // Values and nulls are skipped. Inside arrays only object elements are descended
                // into, so nested arrays are not searched.
                if (property.Value is JsonObject)
                {
                    await InspectJsonNodeAsync(property.Value.AsObject(), simulations);
                }
                else if (property.Value is JsonArray childrenAsArray)
                {
                    foreach (var childInArray in childrenAsArray)
                    {
                        if (childInArray is JsonObject)
                        {
                            await InspectJsonNodeAsync(childInArray.AsObject(), simulations);
                        }
                    }
                }
            }
        }

        private async Task InspectWidgetAsync(JsonObject node, IInfluxSimulation[] simulations, JsonNode widgetTypeName)
        {
            // A widget with a missing or null configuration is left untouched.
            if (node.TryGetPropertyValue("configuration", out var configuration) && configuration != null)
            {
                // For a JSON string value, ToString returns the unquoted text, which lets it match
                // these names. Other widget types fall through unchanged.
                switch (widgetTypeName?.ToString())
                {
                    case "chart-widget":
                        await UpdateChartWidgetAsync(simulations, configuration);
                        break;

                    case "sources-table-widget":
                        await UpdateTableWidgetAsync(simulations, configuration);
                        break;
                }
            }
        }

        private async Task UpdateTableWidgetAsync(IInfluxSimulation[] simulations, JsonNode tableWidgetJsonNode)
        {
            // The typed TableWidget is passed for reading. Edits must land on tableWidgetJsonNode,
            // the live node, to reach the output.
            var tableWidget = tableWidgetJsonNode.ToObject<TableWidget>(jsonSerializerOptions);
            await clientContentModifier.ProcessTableWidgetAsync(tableWidgetJsonNode, tableWidget, simulations);
        }

        private async Task UpdateChartWidgetAsync(IInfluxSimulation[] simulations, JsonNode widgetJsonNode)
        {
            // The chart may sit under chartConfiguration or be the configuration object itself.
            JsonNode chartConfigurationJsonNode = widgetJsonNode["chartConfiguration"] != null ? widgetJsonNode["chartConfiguration"] : widgetJsonNode;
            // Charts without groups are left as they are, including the tooltip option below.
            if (chartConfigurationJsonNode["groups"] == null)
                return;

            if (chartConfigurationJsonNode is JsonObject jsonObject)
            {
                if (!jsonObject.ContainsKey("options"))
                {
                    jsonObject["options"] = new JsonObject();
                }
                // Set whether or not options already existed, overwriting any earlier
                // enableTooltipSplit value.
                jsonObject["options"]["enableTooltipSplit"] = true;
            }

            // AsArray throws if groups is present but is not an array.
            foreach (var group in chartConfigurationJsonNode["groups"].AsArray())
            {
                if (group["series"] != null)
                {
                    JsonNode seriesJsonNode = group["series"];
                    // The typed list and the node come from the same array, so list positions
                    // match the JSON element positions that the duplication records refer to.
                    var series = seriesJsonNode.ToObject<Collection<ChartSerie>>(jsonSerializerOptions);
                    await clientContentModifier.ProcessChartAsync(seriesJsonNode, series, simulations);
                }
            }
        }
    }
}
