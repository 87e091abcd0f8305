/*
 * Adds a non-hierarchical container node for UserScenarioTemplate entities under the tree's models
 * node. It then sets RainfallModel entities to show their RainfallSourceInput and
 * RainfallExecutionConfiguration children as folders, each with a localized resource name.
 */
using FendaVia.Em2s;
using Lordetro.Em2s.Configuration.Services;
using Lordetro.Em2s.Configuration.Services.ConfigurationTree;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Scenario.MultiScenario.Entities;
using FendaVia.Influx.Scenario.MultiScenario.Rainfall;
using FendaVia.Influx.Scenario.MultiScenario.Rainfall.Entities;

namespace FendaVia.Influx.Scenario.UserScenario;

public sealed class ConfigurationTreeBuilder : IConfigurationTreeServiceBuilder
{
    public void Configure(IConfigurationTreeService treeService)
    {
        ValidationHelper.IsNotNull(treeService);
        // The models node is looked up first because AddNode below attaches the new container by
        // this node's Id.
        NodeContainerNode modelsNode = treeService.GetModelsNode();

        // Hierarchical mode is turned off for this container. Its display name is localized, while
        // its Name uses the resource string's current value.
        var userSimulation = EntityContainerNode
            .Create<UserScenarioTemplate>()
            .WithHierarchicalMode(false)
            .WithDisplayName(LocalizableString.FromResource(() => UserScenarioResourceUI.UserSimulation))
            .WithName(UserScenarioResourceUI.UserSimulation)
            .Build();

        treeService.AddNode(userSimulation, modelsNode.Id);

        // The two folder calls are chained, each on the result of the previous one, starting from
        // the RainfallModel hierarchy.
        treeService
            .HierarchyForType<RainfallModel>()
            .AddChildInHierarchyAsFolder<RainfallSourceInput>(LocalizableString.FromResource(typeof(RainfallResources), nameof(RainfallResources.RainfallSourceInput)))
            .AddChildInHierarchyAsFolder<RainfallExecutionConfiguration>(LocalizableString.FromResource(typeof(RainfallResources), nameof(RainfallResources.RainfallExecutionConfiguration)));
    }
}
