/*
 * Exposes multi-scenario reads and the apply-to-real-time action over HTTP. Each action hands the
 * request to the injected scenario manager and turns its models into response objects through the
 * ScenarioMapper extensions.
 */
using FendaVia.Em2s;
using FendaVia.Influx;
using FendaVia.Influx.Scenario.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FendaVia.Influx.Scenario
{
    [Route("api/multiscenarios")]
    [NewtonsoftJsonConvention]
    [ApiExplorerSettings(GroupName = "UrbanDrainage")]
    public class MultiScenarioController : ControllerBase
    {
        private readonly IScenarioManager scenarioManager;

        public MultiScenarioController(IScenarioManager scenarioManager)
        {
            this.scenarioManager = scenarioManager;
        }

        [HttpGet]
        [ProducesResponseType(200)]
        [ProducesResponseType(500)]
        public async Task<ActionResult<IEnumerable<ScenarioResponse>>> GetMultiScenariosWithoutDefault()
        {
            // No cancellation token is passed, so the manager call runs to completion even if the
            // client disconnects.
            var scenarioInformation = await scenarioManager.GetMultiScenariosWithoutDefaultAsync(default).ConfigureAwait(false);

            return Ok(scenarioInformation.ToScenarioResponse());
        }

        /// <summary>
        /// The guid constraint stops non-GUID segments from matching this action, so a malformed id
        /// never reaches the manager.
        /// </summary>
        [HttpGet("{id:guid}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        public async Task<ActionResult<ScenarioDetailsResponse>> GetMultiScenarioDetails([Microsoft.AspNetCore.Mvc.ModelBinding.BindRequired] Guid id)
        {
            var scenarioDetails = await scenarioManager.GetMultiScenarioDetailsAsync(id, default).ConfigureAwait(false);
            // A null result from the manager is the only not-found signal; any other result is
            // mapped and returned with 200.
            if (scenarioDetails is null)
            {
                return NotFound($"Cannot find the requested scenario {id} nor the associated groups.");
            }

            return Ok(scenarioDetails.ToScenarioDetailsResponse());
        }

        [HttpPost("simulations/{simulationId:int}/apply-to-real-time")]
        [ProducesResponseType(204)]
        [ProducesResponseType(500)]
        public async Task<IActionResult> ApplyMultiScenarioChangesToRealTime([Microsoft.AspNetCore.Mvc.ModelBinding.BindRequired] int simulationId)
        {
            // Returns 204 with no body once the manager finishes; there is no catch here, so
            // failures propagate as exceptions.
            await scenarioManager.ApplyMultiScenarioChangesToRealTimeAsync(simulationId, default).ConfigureAwait(false);
            return NoContent();
        }

    }
}
