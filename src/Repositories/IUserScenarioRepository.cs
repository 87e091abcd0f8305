using FendaVia.Influx.Scenario.Services;
using FendaVia.Influx.SpecializedRepositories;

namespace FendaVia.Influx.Scenario.Repositories;

/// <summary>
/// Interface for creating userscenario in database
/// </summary>
public interface IUserScenarioRepository
{
    /// <summary>
    /// Creates a newly user scenario based on the provided <paramref name="userScenario"/> parameter.
    /// </summary>
    /// <param name="userScenario">Scenario containing all information needed to create a user scenario.</param>
    /// <param name="cancellationToken">A cancellation token to observe while waiting for the task to complete.</param>
    /// <returns>The created Influx simulation.</returns>
    Task<InfluxUserSimulationDatabase> CreateUserScenarioAsync(UserScenarioInfo userScenario, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns list of available sub-scenarios.
    /// </summary>
    /// <param name="parentSimulationId">Parent simulation id.</param>
    /// <returns>List of available sub-scenarios.</returns>
    IEnumerable<InfluxUserSimulationDatabase> GetSubScenarios(int parentSimulationId);

    /// <summary>
    /// Delete scenario for the given simulation id.
    /// </summary>
    /// <param name="simulationId">The simulation id of the scenario to delete.</param>
    /// <returns>A task indicating whether the scenario has been deleted.</returns>
    Task DeleteUserScenarioAsync(int simulationId);

    /// <summary>
    /// Get all presets.
    /// </summary>
    /// <param name="cancellationToken">A cancellation token to observe while waiting for the task to complete.</param>
    /// <returns>A task that represents the collection of the simulation database with Preset type.</returns>
    Task<IReadOnlyList<InfluxUserSimulationDatabase>> GetPresetsAsync(CancellationToken cancellationToken);
}
