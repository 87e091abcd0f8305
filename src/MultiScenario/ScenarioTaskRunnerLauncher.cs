/*
 * Runs a task once for each multi-scenario simulation whose scenarios use the task's run
 * configuration or model. Each run is a separate Task.Run with its own sub-progress and that
 * simulation's id set in the query options. With no match, the task runs once with the given
 * context.
 */
using FendaVia.Influx.Entities;
using FendaVia.Influx.Entities.Models;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Scenario.MultiScenario;

namespace FendaVia.Influx.Scenario.MultiScenario;

public sealed class ScenarioTaskRunnerLauncher : ITaskRunnerLauncher
{
	private readonly IInfluxSimulationManager influxSimulationManager;

	public ScenarioTaskRunnerLauncher(IInfluxSimulationManager influxSimulationManager)
	{
		this.influxSimulationManager = influxSimulationManager;
	}

	/// <inheritdoc />
	public Task RunTaskAsync(ITask taskToExecute, IInfluxTaskExecutionContext executionContext, CancellationToken cancellationToken = default)
	{
		Em2s.ValidationHelper.IsNotNull(taskToExecute);
		Em2s.ValidationHelper.IsNotNull(executionContext);
		var entityId = FindEntityId(taskToExecute);
		var multiScenarios = new List<InfluxSimulationMultiScenario>();
		// Tasks that are neither run-configuration tasks nor models get no id and fall back to a
		// single run.
		if (entityId.HasValue)
		{
			multiScenarios = this.influxSimulationManager.GetSimulations()
			                  .OfType<InfluxSimulationMultiScenario>()
			                  .Where(m => m.Scenarios != null && m.Scenarios.Any(s => s.HasModelConfiguration(entityId.Value) || s.HasComputeModel(entityId.Value)))
			                  .ToList();
		}
		if (multiScenarios.Count == 0)
		{
			return Task.Run(() => { taskToExecute.Execute(executionContext); }, cancellationToken);
		}

		return Task.WhenAll(multiScenarios
			.Select(s =>
			{
				var subProgress = executionContext.Progress.CreateSubTask(s.DisplayName, 1);
				return Task.Run(() =>
				{
					InfluxAsyncQueryOptions.SetSimulation(s.GetSimulationIdForTaskRunner());
					var scenarioExecutionContext = new TaskExecutionContext(executionContext, executionContext.Parameters, subProgress);
					taskToExecute.Execute(scenarioExecutionContext);
				}, cancellationToken);
			}));
	}

	/// <summary>
	/// A run-configuration task is checked before Model, so it yields its configuration's id. A
	/// model yields its own id, and anything else yields null.
	/// </summary>
	private static Guid? FindEntityId(ITask task)
	{
		if (task is ITaskWithRunConfiguration taskWithRunConfiguration)
		{
			return taskWithRunConfiguration.RunConfiguration.Id;
		}

		if (task is Model model)
		{
			return model.Id;
		}

		return null;
	}
}
