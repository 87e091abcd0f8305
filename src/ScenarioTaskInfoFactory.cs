/*
 * Turns a scenario task into a ScenarioTaskInfo snapshot that copies its simulation id, name,
 * forecast time, notification name and completion flag. The two overloads differ only in the
 * running flag and in whether a progress object is attached.
 */
namespace FendaVia.Influx.Scenario
{
    using FendaVia.Influx.Execution;
    using System;
    /// <summary>
    /// Builds the task snapshots returned by GetTasks. IsRunning is false for queued tasks and true
    /// for running ones.
    /// </summary>
    internal static class ScenarioTaskInfoFactory
    {
        /// <summary>
        /// Progress keeps its default here, because a queued task has no TaskProgress yet.
        /// </summary>
        internal static ScenarioTaskInfo Create(IScenarioTask scenarioTask)
        {
            return new ScenarioTaskInfo
            {
                SimulationId = scenarioTask.SimulationId,
                TaskDescription = scenarioTask.TaskName,
                ForecastTime = scenarioTask.ForecastTime,
                IsRunning = false,
                Type = scenarioTask.NotificationName,
                IsCompleted = scenarioTask.IsCompleted,
            };
        }
        internal static ScenarioTaskInfo Create(IScenarioTask scenarioTask, TaskProgress taskProgress)
        {
            return new ScenarioTaskInfo
            {
                SimulationId = scenarioTask.SimulationId,
                TaskDescription = scenarioTask.TaskName,
                ForecastTime = scenarioTask.ForecastTime,
                IsRunning = true,
                Progress = taskProgress,
                Type = scenarioTask.NotificationName,
                IsCompleted = scenarioTask.IsCompleted,
            };
        }
    }
}
