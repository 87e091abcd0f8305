using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Scenario;

/// <summary>
/// Manages the execution of scenario tasks.
/// </summary>
public interface IScenarioTaskManager : IService
{
    /// <summary>
    /// Adds a task to the manager.
    /// </summary>
    /// <param name="task">The task to be added to the manager</param>
    void AddTask(IScenarioTask task);

    /// <summary>
    /// Cancels the tasks for a given simulation.
    /// </summary>
    /// <param name="simulationId">The ID of the simulation.</param>
    void CancelSimulationTasks(int simulationId);

    /// <summary>
    /// Gets the tasks that are currently being processed or that are scheduled to be processed
    /// </summary>
    /// <returns>An array of task informations</returns>
    ScenarioTaskInfo[] GetTasks();

    /// <summary>
    /// Determines whether the simulation has pending operations.
    /// </summary>
    /// <param name="simulationId">The ID of the simulation.</param>
    /// <returns>
    ///   <c>true</c> if the simulation has pending operations; otherwise, <c>false</c>.
    /// </returns>
    bool SimulationHasPendingOperations(int simulationId);
}
