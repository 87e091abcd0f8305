/*
 * Exposes the scenario manager's user scenario lookup through the user scenario info service
 * interface.
 */
using System.Threading.Tasks;
using FendaVia.Influx.Scenario;
using FendaVia.Influx.Scenario.UserScenario;
using Lordetro.Em2s.Application.BuildingBlocks;
using Lordetro.Em2s.Application.BuildingBlocks.Services;

namespace FendaVia.Influx.Scenario.Services
{
    public class UserScenarioInfoService : IUserScenarioInfoService
    {
        private readonly IScenarioManager scenarioManager;

        public UserScenarioInfoService(IScenarioManager scenarioManager)
        {
            this.scenarioManager = scenarioManager;
        }
        /// <summary>
        /// Returns whatever the manager gives for this simulation id, which may be null.
        /// </summary>
        public async Task<IUserScenarioInfo?> GetUserScenarioInfoAsync(int simulationId)
        {
            return await scenarioManager.GetUserScenarioAsync(simulationId);
        }
    }
}
