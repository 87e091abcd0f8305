using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Scenario;

/// <summary>
/// An interface for tasks that manage scenarios
/// </summary>
public interface IScenarioTask
{
    /// <summary>
    /// Gets the ID of the simulation that generated the scenario task.
    /// </summary>
    int SimulationId { get; }
    /// <summary>
    /// Time the scenario forecast is computed for.
    /// </summary>
    DateTime ForecastTime { get; }

    /// <summary>
    /// Gets the name of the scenario task.
    /// </summary>
    string TaskName { get; }

    /// <summary>
    /// Gets the notification name.
    /// The notification name is used to display in user information when processing is underway
    /// </summary>
    string NotificationName { get; }

    /// <summary>
    /// Gets a value indicating whether a scenario is completed.
    /// </summary>
    bool IsCompleted { get; set; }

    /// <summary>
    /// Executes the scenario associated with the given simulation.
    /// </summary>
    /// <param name="context">The execution context.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    Task ExecuteAsync(IInfluxTaskExecutionContext context);
}
