/*
 * Serves read-only HTTP endpoints under api/scenarios that combine running simulations, stored
 * user scenarios and scenario/time-series associations into client responses. The simulated
 * endpoint merges two sources: the simulation manager's in-memory simulations and the scenario
 * manager's user scenario records. A user scenario simulation is kept only when its record has a
 * status valid for analysing data. The other endpoints each forward to one injected service and
 * map its result into a response model. The three services arrive through the constructor and are
 * kept for the controller's lifetime.
 */
using System.ComponentModel.DataAnnotations;
using System.Net.Mime;

using Influx.AspNetCore;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using FendaVia.Influx.Scenario.MultiScenario;
using FendaVia.Influx.Scenario.Services;
using FendaVia.Influx.Scenario.Services.Models;
using FendaVia.Influx.Simulation;

namespace FendaVia.Influx.Scenario.Controllers;

[Route("api/scenarios")]
[ApiExplorerSettings(GroupName = "UrbanDrainage")]
public class ScenarioController : ControllerBase
{
    private readonly IInfluxSimulationManager simulationManager;
    private readonly IScenarioManager scenarioManager;
    private readonly IScenarioTimeSeriesAssociatedManager scenarioTimeSeriesAssociationManager;

    public ScenarioController(
        IInfluxSimulationManager simulationManager,
        IScenarioManager scenarioManager,
        IScenarioTimeSeriesAssociatedManager scenarioTimeSeriesAssociationManager)
    {
        this.simulationManager = simulationManager;
        this.scenarioManager = scenarioManager;
        this.scenarioTimeSeriesAssociationManager = scenarioTimeSeriesAssociationManager;
    }

    [HttpGet("simulated")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    public async Task<ActionResult<IEnumerable<SimulationInfo>>> GetSimulatedScenarios()
    {
        // Results keep insertion order: default multi-scenarios first, then the other
        // multi-scenarios, then user scenarios; simulations of any other type are never added.
        var results = new List<SimulationInfo>();

        // get the multi scenario default & other scenarios
        IInfluxSimulation[] simulations = simulationManager.GetSimulations();

        // Default multi-scenarios are not sorted, so their order follows the array returned by the
        // simulation manager.
        IEnumerable<SimulationInfo> defaultSimulationInfos = simulations
            .OfType<InfluxSimulationMultiScenario>()
            .Where(s => s.IsDefault)
            .Select(simulation => new SimulationInfo(simulation));

        results.AddRange(defaultSimulationInfos);

        // A multi-scenario with no scenarios gets Guid.Empty as its EntityId instead of failing.
        IEnumerable<SimulationInfo> multiScenariosSimulationInfos = simulations
            .OfType<InfluxSimulationMultiScenario>()
            .Where(s => !s.IsDefault)
            .OrderBy(s => s.DisplayName)
            .Select(simulation => new SimulationInfo(simulation)
            {
                // MultiScenario has only one scenario template
                EntityId = simulation.Scenarios.FirstOrDefault()?.Id ?? Guid.Empty,
            });

        results.AddRange(multiScenariosSimulationInfos);

        // Get user scenario

        IReadOnlyList<UserScenarioResponse> userScenarios = await scenarioManager.GetUserScenariosAsync().ConfigureAwait(false);
        // This is a lazy query: it is re-filtered for every simulation tested in the Where and
        // Select below, against the list already awaited above.
        IEnumerable<UserScenarioResponse> validUserScenarios = userScenarios.Where(s => s.StatusResponse.Status.IsValidForAnalyzingData());

        IEnumerable<SimulationInfo> userScenariosSimulationInfos = simulations
            .OfType<Scenario.UserScenario.InfluxSimulationUserScenario>()
            .Where(s => validUserScenarios.Any(v => v.SimulationId == s.Id))
            .OrderBy(s => s.DisplayName)
            .Select(simulation =>
            {
                // The Where above ensures a match exists; SingleOrDefault still throws
                // InvalidOperationException if two valid records share this SimulationId.
                var userScenario = validUserScenarios.SingleOrDefault(v => v.SimulationId == simulation.Id);
                // EntityId is the template's id, not the record's, while the dates come from the
                // user scenario record rather than from the simulation.
                return new SimulationInfo(simulation)
                {
                    StartDate = userScenario?.StartTime,
                    EndDate = userScenario?.EndTime,
                    EntityId = simulation.Template.Id
                };
            });

        results.AddRange(userScenariosSimulationInfos);

        return Ok(results);
    }

    [HttpGet]
    [ProducesResponseType(StatusCodes.Status200OK)]
    public async Task<ActionResult<IEnumerable<ScenarioResponseBase>>> GetScenariosResponses()
    {
        // Returns one entry per stored association, carrying only its scenario id and name.
        IEnumerable<ScenarioResponseBase> response = scenarioTimeSeriesAssociationManager.GetAll()
           .Select(association => new ScenarioResponseBase
           {
               Id = association.ScenarioId,
               Name = association.ScenarioName
           });

        return Ok(response);
    }

    [HttpGet("operational")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<ScenarioDetailsResponse>> GetOperationalScenarioDetails()
    {
        // ScenarioMapper converts the service's details model into the response type returned to
        // the client.
        var scenarioDetails = await scenarioManager.GetOperationalScenarioDetailsAsync().ConfigureAwait(false);
        return Ok(ScenarioMapper.ToScenarioDetailsResponse(scenarioDetails));
    }

    /// <summary>
    /// Gets the time series association for the scenario.
    /// </summary>
    /// <param name="scenarioId">The id of the scenario</param>
    [HttpGet("{scenarioId}/timeseries")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    public async Task<ActionResult<ScenarioTimeSeriesAssociationResponse>> GetScenarioTimeSeriesAssociation(Guid scenarioId)
    {
        // Wraps the association returned for scenarioId in its response model.
        var scenarioTimeSeriesAssociation = new ScenarioTimeSeriesAssociationResponse(scenarioTimeSeriesAssociationManager.Get(scenarioId));

        return Ok(scenarioTimeSeriesAssociation);
    }
}
