/*
 * Adds lookups that cast a managed simulation to its user or multi scenario type, and helpers that
 * turn entities into tasks and run them one after another under one progress tree.
 */
using System;
using System.Collections.Generic;
using FendaVia.Influx.Entities.Models;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Scenario.MultiScenario;
using FendaVia.Influx.Scenario.UserScenario;
using EntityBase = FendaVia.Em2s.EntityBase;
using IEntityBase = FendaVia.Em2s.IEntityBase;
using TimeSeriesBase = FendaVia.Em2s.TimeSeries.TimeSeriesBase;
using TimeSeriesDataContainer = FendaVia.Em2s.TimeSeries.TimeSeriesDataContainer;

namespace FendaVia.Influx.Scenario;

public static class ScenarioExtensions
{
	public static InfluxSimulationUserScenario GetInfluxSimulationUserScenario(this IInfluxSimulationManager manager,
	                                                                           int simulationId)
	{
		// A direct cast: a simulation of another type throws InvalidCastException, while a null
		// result passes through as null.
		return (InfluxSimulationUserScenario)manager.GetSimulation(simulationId);
	}


	public static InfluxSimulationMultiScenario GetInfluxSimulationMultiScenario(this IInfluxSimulationManager manager,
	                                                                             int simulationId)
	{
		return (InfluxSimulationMultiScenario)manager.GetSimulation(simulationId);
	}

	internal static void ExecuteModels(this IEnumerable<ITask> tasks,
	                                   IInfluxTaskExecutionContext context)
	{
		var progresses = new List<TaskProgress>();

		foreach (var task in tasks)
		{
			// A sub-task is created for every task before any of them runs, each with weight 1. It
			// is named after the run configuration when the task has one, else after the task
			// itself.
			progresses.Add(context.Progress.CreateSubTask((task is ITaskWithRunConfiguration config
				                                              ? config.RunConfiguration
				                                              : (IEntityBase)task).Name, 1));
		}

		var order = 0;

		foreach (var task in tasks)
		{
			order++;

			// Cancellation is checked here only between tasks. If Execute throws, ReportEnd is not
			// called for that task and the remaining tasks do not run.
			context.CancellationToken.ThrowIfCancellationRequested();

			var progress = progresses[order - 1];
			progress.ReportProgress(0);

			task.Execute(new TaskExecutionContext(context, null, progress));

			progress.ReportEnd();
		}
	}

	/// <summary>
	/// This is lazy. Entities that are neither ITask nor RunConfigurationBase are skipped, and an
	/// ITask is yielded as is.
	/// </summary>
	internal static IEnumerable<ITask> GetTasksFromRunnables(this IEnumerable<EntityBase> entities)
	{
		foreach (var entity in entities)
		{
			if (entity is ITask task)
			{
				yield return task;
			}
			else if (entity is RunConfigurationBase runConfigurationBase)
			{
				yield return runConfigurationBase.CreateAssociatedTask();
			}
		}
	}
}
