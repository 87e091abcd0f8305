/*
 * Copies, for one multi-scenario simulation, the value valid at a fixed forecast time from each
 * scalar or table-pattern series that its scenarios explicitly own. Each copy is saved as a
 * user-status sample tagged with the simulation's display name. ExecuteAsync first reads every
 * sample while this simulation's id is set in the query options. It then clears that id and saves
 * the copies through the generic helper. For each copy, the helper also queues an observed compute
 * on one shared dispatcher.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Scenario.MultiScenario;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lordetro.Em2s.Application.TimeSeries;

public class MultiScenarioTaskCopyValuesToRealTime : IScenarioTask
{
	private readonly InfluxSimulationMultiScenario multiScenario;

	public MultiScenarioTaskCopyValuesToRealTime(InfluxSimulationMultiScenario multiScenario)
	{
		this.multiScenario = multiScenario;
		// Fixed once at construction and truncated to the millisecond, so every read and every
		// saved copy use the same instant, even if execution starts later.
		this.ForecastTime = DateTime.UtcNow.TruncateMillisecond();
	}

	/// <inheritdoc />
	public int SimulationId => this.multiScenario.Id;

	/// <inheritdoc />
	public DateTime ForecastTime { get; }

	/// <inheritdoc />
	public string? TaskName => multiScenario.DisplayName + " - " + MultiScenarioResourcesUI.MultiScenarioTaskCopyValuesToRealTimeTaskName;

	/// <inheritdoc />
	public string NotificationName => ScenarioTaskManager.PredefinedScenarioTaskNotificationName;

	/// <inheritdoc />
	public bool IsCompleted { get; set; }

	/// <inheritdoc />
	public async Task ExecuteAsync(IInfluxTaskExecutionContext context)
	{
		context.CancellationToken.ThrowIfCancellationRequested();
        
		var timeSeries = this.multiScenario.Scenarios
		                     .SelectMany(scenario => scenario.GetTimeSeriesWhichExplicitlyBelongsToScenario());

		var observedForScalarSeries = new List<TimeSeriesDataSample<double>>();
		var observedForTableSeries = new List<TimeSeriesDataSample<TableField>>();
		// The reads below run with this simulation's id set in the query options, inside the
		// Capture scope.
		using (InfluxAsyncQueryOptions.Capture())
		{
			InfluxAsyncQueryOptions.SetSimulation(this.SimulationId);
			foreach (var ts in timeSeries)
			{
				context.CancellationToken.ThrowIfCancellationRequested();
				if (ts is ScalarTimeSeries scalarTimeSeries)
				{
					var observedDataSample = await scalarTimeSeries.GetValidDataSampleAsync(this.ForecastTime).ConfigureAwait(false);
					// Series with no valid sample at the forecast time are skipped, and series of
					// any other type are ignored.
					if (observedDataSample != null)
					{
						observedForScalarSeries.Add(new TimeSeriesDataSample<double>(scalarTimeSeries, observedDataSample));
					}
				}
				else if (ts is ScalarTablePatternTimeSeries tablePatternTimeSeries)
				{
					var observedDataSample = await tablePatternTimeSeries.GetValidDataSampleAsync(this.ForecastTime).ConfigureAwait(false);
					if (observedDataSample != null)
					{
						observedForTableSeries.Add(new TimeSeriesDataSample<TableField>(tablePatternTimeSeries, observedDataSample));
					}
				}
			}

			// The id is cleared only after all reads finish, so the saves and computes that follow
			// run without this simulation scope.
			InfluxAsyncQueryOptions.SetSimulation(null);
			using var computeDispatcher = context.ComputeDispatcherFactory.Create(this.TaskName ?? "");
			//first create observation data sample
			await this.SaveObservedDataSamplesToForecastTime(context, observedForScalarSeries, computeDispatcher).ConfigureAwait(false);
			await this.SaveObservedDataSamplesToForecastTime(context, observedForTableSeries, computeDispatcher).ConfigureAwait(false);
		}
	}

	private async Task SaveObservedDataSamplesToForecastTime<T>(IInfluxTaskExecutionContext context, List<TimeSeriesDataSample<T>> observedTimeSeriesDataSamples, IComputeDispatcher computeDispatcher)
	{
		foreach (var observedDataSample in observedTimeSeriesDataSamples)
		{
			context.CancellationToken.ThrowIfCancellationRequested();
			// Entries whose series is not a TimeSeriesBase of the same value type are skipped.
			var timeSeries = observedDataSample.TimeSeries as TimeSeriesBase<T>;
			if (timeSeries == null)
			{
				continue;
			}

			var duplicatedDataSample = observedDataSample.DataSample.DuplicateWithTimeStatusAndTag(this.ForecastTime, DataSampleStatus.User, multiScenario.DisplayName);

			await timeSeries.Source.SaveDataSampleAsync(duplicatedDataSample).ConfigureAwait(false);
			computeDispatcher.AppendObservedCompute(new[] { duplicatedDataSample }, timeSeries);
		}
	}
}
