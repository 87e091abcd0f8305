/*
 * Declares the scenario operations used by callers such as ScenarioController: creating and
 * deleting user scenarios and presets, starting computation, applying changes to real time,
 * applying presets and reading scenario details. Every method returns a task and takes an optional
 * cancellation token.
 */
using FendaVia.Influx.Execution;
using FendaVia.Influx.Scenario.Services.Models;
using FendaVia.Influx.Scenario.UserScenario;

namespace FendaVia.Influx.Scenario.Services;

/// <summary>
/// Interface representing a scenario manager service.
/// </summary>
public interface IScenarioManager : IService
{
    /// <summary>
    /// The two creation variants take the same input and return the same type.
    /// </summary>
    Task<InfluxSimulationUserScenario> CreateUserScenarioAsync(UserScenarioInfo userScenario, CancellationToken cancellationToken = default);

    Task<InfluxSimulationUserScenario> CreateAndInitializeUserScenarioAsync(UserScenarioInfo userScenario, CancellationToken cancellationToken = default);

    Task<InfluxSimulationUserScenario> CreateNewPresetAsync(Preset preset, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<PresetResponse>> GetPresetsAsync(CancellationToken cancellationToken = default);

    Task DeleteScenarioAndSimulationAsync(int simulationId, CancellationToken cancellationToken = default);

    /// <summary>
    /// ScenarioController calls this with the defaults, so sub-scenarios are included there.
    /// </summary>
    Task<IReadOnlyList<UserScenarioResponse>> GetUserScenariosAsync(bool includeSubScenarios = true, CancellationToken cancellationToken = default);

    Task<UserScenarioResponse> GetUserScenarioAsync(int simulationId, CancellationToken cancellationToken = default);

    Task StartSimulationComputeAsync(int simulationId, CancellationToken cancellationToken = default);

    Task ApplyUserScenarioChangesToRealTimeAsync(int simulationId, CancellationToken cancellationToken = default);

    Task ApplyMultiScenarioChangesToRealTimeAsync(int simulationId, CancellationToken cancellationToken = default);

    Task<List<Models.Scenario>> GetMultiScenariosWithoutDefaultAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Backs the operational endpoint of ScenarioController, whose result is mapped with
    /// ScenarioMapper.
    /// </summary>
    Task<ScenarioDetails> GetOperationalScenarioDetailsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Multi-scenarios and user scenario templates are looked up by Guid, whereas user scenarios
    /// and presets are addressed by int simulation id.
    /// </summary>
    Task<ScenarioDetails> GetMultiScenarioDetailsAsync(Guid id, CancellationToken cancellationToken = default);

    Task<ScenarioDetails> GetUserScenarioTemplateDetailsAsync(Guid id, CancellationToken cancellationToken = default);

    Task<ScenarioDetails> GetPresetDetails(int simulationId, CancellationToken cancellationToken = default);

    Task<AppliedPresetResponse> ApplyPresetOnUserScenarioAsync(ApplyPresetRequest applyPresetRequest, CancellationToken cancellationToken = default);
}
