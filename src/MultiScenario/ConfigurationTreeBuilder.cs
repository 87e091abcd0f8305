/*
 * Adds scenario entries to the configuration tree: a non-hierarchical container node for scenario
 * entities placed under the models node, and a sub-scenario folder inside the user scenario
 * template hierarchy.
 */
using FendaVia.Em2s;
using Lordetro.Em2s.Configuration.Services;
using Lordetro.Em2s.Configuration.Services.ConfigurationTree;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Scenario.UserScenario;
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Influx.Scenario.MultiScenario;

[ExcludeFromCodeCoverage]
public sealed class ConfigurationTreeBuilder : IConfigurationTreeServiceBuilder
{
    public void Configure(IConfigurationTreeService treeService)
    {
        ValidationHelper.IsNotNull(treeService);

        // Only the Id of the models node is needed, as the parent when the scenario node is added.
        NodeContainerNode modelNode = treeService.GetModelsNode();

        var scenarioModelNode = EntityContainerNode.Create<ScenarioEntity>()
            .WithHierarchicalMode(false)
            .WithDisplayName(LocalizableString.FromResource(() => MultiScenarioResourcesUI.LabelScenarioModel))
            .WithName(MultiScenarioResourcesUI.LabelScenarioModel)
            .Build();

        treeService.HierarchyForType<UserScenarioTemplate>()
            .AddChildInHierarchyAsFolder<SubScenario>(LocalizableString.FromString(MultiScenarioResourcesUI.SubScenarios));

        treeService.AddNode(scenarioModelNode, modelNode.Id);
    }
}
