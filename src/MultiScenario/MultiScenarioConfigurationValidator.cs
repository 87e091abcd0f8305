/*
 * Reports an error for each scheduler-enabled run configuration that no scenario references, but
 * only when one parent has two or more such configurations. A single unreferenced configuration
 * per parent is accepted.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities.Models;
using FendaVia.Influx.Scenario.MultiScenario;

namespace FendaVia.Influx.Scenario.MultiScenario;

/// <summary>
/// This klass validates the configurations of multi scenario model.
/// </summary>
/// <seealso cref="Em2s.Configuration.IConfigurationVersionValidator" />
public sealed class MultiScenarioConfigurationValidator : IConfigurationVersionValidator
{
	/// <inheritdoc />
	public void Validate(IConfigurationVersionValidationContext context)
	{
		List<IGrouping<EntityBase, RunConfigurationBase>> configurationsByParent =
			context.EntityStore.OfType<RunConfigurationBase>()
			    .Where(r => r.InfluxScheduler.Enable)
			    .GroupBy(r => r.Parent)
			    .ToList();
		List<ScenarioEntity> scenarios = context.EntityStore.OfType<ScenarioEntity>().ToList();
		foreach (IGrouping<EntityBase, RunConfigurationBase> parentGroup in configurationsByParent)
		{
			List<RunConfigurationBase> configurationsNotUsedInScenarios = parentGroup.Where(r => !scenarios.Any(s => s.HasModelConfiguration(r.Id)))
			                                                                      .ToList();
			// Example: a parent has three enabled configurations and one of them is used by a
			// scenario. The two unused ones each get an error; with only one unused, none is
			// reported.
			if (configurationsNotUsedInScenarios.Count <= 1)
			{
				continue;
			}
			foreach (var item in configurationsNotUsedInScenarios)
			{
				context.AddError(string.Format(MultiScenarioResourcesUI.ErrorModelConfigurationNotUsedInScenarios, item.Name));
			}
		}
	}
}
