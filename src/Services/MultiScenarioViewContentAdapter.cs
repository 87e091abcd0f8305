using Microsoft.AspNetCore.Mvc;

using FendaVia.Em2s;
using FendaVia.Influx.Client;
using Lordetro.Em2s.Application.BuildingBlocks.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace FendaVia.Influx.Scenario.Services;

public class MultiScenarioViewContentAdapter : IMultiScenarioViewContentAdapter
{
    private readonly JsonSerializerOptions jsonSerializerOptions;

    private readonly IServiceProvider serviceProvider;
    private readonly IClientContentModifier clientContentModifier;

    public MultiScenarioViewContentAdapter(Microsoft.Extensions.Options.IOptions<JsonOptions> options, IServiceProvider serviceProvider, IClientContentModifier clientContentModifier = null)
    {
        // Defaults are left out when writing, and names are camel-cased to match the client JSON;
        // only the converters are taken from the MVC options.
        this.jsonSerializerOptions = new JsonSerializerOptions()
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        jsonSerializerOptions.Converters.AddRange(options.Value.JsonSerializerOptions.Converters);
        this.serviceProvider = serviceProvider;
        this.clientContentModifier = clientContentModifier;
    }

    /// <summary>
    /// Works on the raw dashboard JSON, while AdaptEntityDetailsAsync works on the typed element
    /// tree.
    /// </summary>
    public async Task<string> AdaptViewContentAsync(string content, IInfluxSimulation[] simulations)
    {
        // Do nothing, if no simulations.
        if (clientContentModifier == null || simulations.Length == 0)
            return content;

        // Use another class for the actual edition, so the logic is easier to figure
        var visitor = new MultiScenarioViewContentExtender(jsonSerializerOptions, clientContentModifier, simulations);
        return await visitor.ExtendAsync(content);
    }

    /// <summary>
    /// Treats a details or information page.
    /// </summary>
    /// <param name="element">Details or information as a UIElement.</param>
    public async Task AdaptEntityDetailsAsync(UIElement element, IInfluxSimulation[] simulations)
    {
        // Do nothing, if no simulations.
        if (clientContentModifier == null || simulations.Length == 0)
            return;

        // Use another class for the actual edition, so the logic is easier to figure
        var visitor = new MultiScenarioEntityDetailExtender(jsonSerializerOptions, clientContentModifier, serviceProvider, simulations);
        await visitor.ExtendAsync(element);
    }
}
