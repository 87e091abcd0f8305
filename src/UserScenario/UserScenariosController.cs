/*
 * Serves the api/user-scenarios HTTP API. Templates are read directly from the entity store, and
 * the scenario, preset and simulation operations are forwarded to IScenarioManager. Results are
 * turned into status codes: 204 for finished commands, 404 or 409 when the manager returns null,
 * and 200 with data for queries. The controller keeps no state beyond its two injected services.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using FendaVia.Em2s;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Scenario.Services;

namespace FendaVia.Influx.Scenario.UserScenario;

[Route("api/user-scenarios")]
[NewtonsoftJsonConvention]
[ApiExplorerSettings(GroupName = "UrbanDrainage")]
public class UserScenariosController : ControllerBase
{
    /// <summary>
    /// Only GetTemplates reads this store. Every other action goes through scenarioManager.
    /// </summary>
    private readonly IExecutionEntityStore entityStore;
    private readonly IScenarioManager scenarioManager;

    public UserScenariosController(IExecutionEntityStore entityStore, IScenarioManager scenarioManager)
    {
        this.entityStore = entityStore;
        this.scenarioManager = scenarioManager;
    }

    [HttpGet("templates")]
    [ProducesResponseType(200)]
    [ProducesResponseType(500)]
    public ActionResult<IEnumerable<TemplateResult>> GetTemplates()
    {
        // OfType drops entities that are not templates, and OrderBy sorts the rest by Name. The
        // query is deferred, so it runs when the response is serialized. An empty store yields an
        // empty list, not an error.
        var templateResults = entityStore.Entities.OfType<UserScenarioTemplate>()
            .OrderBy(e => e.Name)
            .Select(e => new TemplateResult(e));

        return Ok(templateResults);
    }


    [HttpPost]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    [ProducesResponseType(409)]
    [ProducesResponseType(500)]
    public async Task<IActionResult> Create([FromBody] CreateUserScenarioRequest createRequest)
    {
        // Body binding or validation failures return 400 before the manager is called.
        if (!ModelState.IsValid) return BadRequest();

        // The request is mapped to a UserScenarioInfo first. A null result is reported as a name
        // clash with 409, and any non-null result gives 204.
        var cloneScenario =
            await scenarioManager.CreateAndInitializeUserScenarioAsync(
                UserScenarioInfoMapper.ToUserScenarioInfo(createRequest)).ConfigureAwait(false);
        if (cloneScenario == null)
                return Conflict("Name should be unique.");
    

        return NoContent();
    }
    
    [HttpPost("preset")]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    [ProducesResponseType(409)]
    [ProducesResponseType(500)]
    public async Task<IActionResult> CreatePreset([FromBody] CreatePresetRequest createPresetRequest)
    {
        if (!ModelState.IsValid) return BadRequest();

        // Only an InvalidOperationException is turned into a Problem response, which defaults to
        // status 500 and carries the exception message. Any other exception propagates.
        try
        {
            // The preset is stamped with DateTimeHelper.UtcNowInSeconds and takes its name and
            // simulation id from the request.
            var newPreset = new Preset(DateTimeHelper.UtcNowInSeconds, createPresetRequest.Name, createPresetRequest.SimulationId);
            await scenarioManager.CreateNewPresetAsync(newPreset).ConfigureAwait(false);

           
        }
        catch (InvalidOperationException ex)
        {
            return Problem(ex.Message);
        }

        return NoContent();
    }

    
    [HttpGet("presets")]
    [ProducesResponseType(200)]
    [ProducesResponseType(500)]
    public async Task<ActionResult<IReadOnlyList<PresetResponse>>> GetPresets() {
        // The manager's list is returned unchanged, with no mapping.
        var presets = await scenarioManager.GetPresetsAsync().ConfigureAwait(false);
        return Ok(presets);
    }


    /// <summary>
    /// Applies a preset on a user scenario.
    /// </summary>
    [HttpPost("preset/apply")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(500)]
    public async Task<ActionResult<AppliedPresetResponse>> ApplyPreset([FromBody] ApplyPresetRequest applyPresetRequest)
    {
        if (!ModelState.IsValid) return BadRequest();
        // The request object is passed straight to the manager, and its result is returned with
        // 200 without a null check.
        var appliedPresetResponse = await scenarioManager.ApplyPresetOnUserScenarioAsync(applyPresetRequest)
            .ConfigureAwait(false);
        return Ok(appliedPresetResponse);
    }
    
    /// <summary>
    /// The int route constraint keeps non-numeric segments from matching this action.
    /// </summary>
    [HttpDelete]
    [Route("simulations/{simulationId:int}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(500)]
    public async Task<IActionResult> DeleteScenarioAndSimulation([FromRoute] int simulationId)
    {
        await scenarioManager.DeleteScenarioAndSimulationAsync(simulationId).ConfigureAwait(false);
        return NoContent();
    }

    [HttpDelete]
    [Route("preset/{id:int}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(500)]
    public async Task<IActionResult> DeletePreset([FromRoute] int id)
    {
        await scenarioManager.DeleteScenarioAndSimulationAsync(id).ConfigureAwait(false);
        return NoContent();
    }
    /// <summary>
    /// Gets user scenarios.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(200)]
    [ProducesResponseType(500)]
    public async Task<ActionResult<IReadOnlyList<UserScenarioResponse>>> GetUserScenarios()
    {
        var userScenarioResponse = await scenarioManager.GetUserScenariosAsync(false).ConfigureAwait(false);
        return Ok(userScenarioResponse);
    }


    /// <summary>
    /// Start compute an existent simulation.
    /// </summary>
    [HttpPost("simulations/{simulationId}/start-compute")]
    [ProducesResponseType(204)]
    [ProducesResponseType(500)]
    public async Task<IActionResult> StartSimulationCompute(int simulationId)
    {
        // Returns 204 once the manager call has finished.
        await scenarioManager.StartSimulationComputeAsync(simulationId);
        return NoContent();
    }

    /// <summary>
    /// Applies the changes of a user scenario to real time.
    /// </summary>
    [HttpPost("simulations/{simulationId}/apply-to-real-time")]
    [ProducesResponseType(204)]
    [ProducesResponseType(500)]
    public async Task<IActionResult> ApplyChangesToRealTime(int simulationId)
    {
        // Returns 204 once the manager has applied the scenario's changes to real time.
        await scenarioManager.ApplyUserScenarioChangesToRealTimeAsync(simulationId)
            .ConfigureAwait(false);
        return NoContent();
    }

    /// <summary>
    /// Gets the determined scenario.
    /// </summary>
    [HttpGet]
    [Route("{id:guid}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(500)]
    public async Task<ActionResult<ScenarioDetailsResponse>> GetUserScenarioTemplateDetails(
        [BindRequired] Guid id)
    {
        // The guid route constraint and BindRequired make sure id is bound from the route. A null
        // result gives 404. Otherwise ScenarioMapper shapes the details into the response.
        var scenarioDetails = await scenarioManager.GetUserScenarioTemplateDetailsAsync(id).ConfigureAwait(false);

        if (scenarioDetails == null) return NotFound($"Cannot found the requested user scenario {id} nor the associated groups.");

        return Ok(ScenarioMapper.ToScenarioDetailsResponse(scenarioDetails));
    }

    [HttpGet]
    [Route("preset/details/{simulationId:int}")]
    public async Task<ActionResult<ScenarioDetailsResponse>> GetPresetDetails(
    [BindRequired] int simulationId)
    {
        // Follows the same null-to-404 and mapping steps as template details, using the simulation
        // id.
        var scenarioDetails = await scenarioManager.GetPresetDetails(simulationId).ConfigureAwait(false);
        
        if (scenarioDetails == null) return NotFound($"Cannot found the requested preset {simulationId}.");

        return Ok(ScenarioMapper.ToScenarioDetailsResponse(scenarioDetails));
    }
}
