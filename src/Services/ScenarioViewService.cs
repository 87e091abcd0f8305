/*
 * Narrows the simulation manager's list to the requested ids and passes the result to the
 * multi-scenario adapter, for entity details or for view JSON. For view content, a
 * "restrictToScenario" list in the JSON further filters that selection. When no simulation
 * remains, the adapter is not called and the input is returned unchanged. Dashboard settings are
 * read separately from the same JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FendaVia.Influx.Client;
using FendaVia.Influx.Scenario.MultiScenario;
using FendaVia.Influx.Scenario.UserScenario;
using FendaVia.Influx.Simulation;

namespace FendaVia.Influx.Scenario.Services
{
	public class ScenarioViewService : IScenarioViewService
	{
		private readonly IMultiScenarioViewContentAdapter multiScenarioViewContentAdapter;
		private readonly IInfluxSimulationManager influxSimulationManager;

		public ScenarioViewService(
			IMultiScenarioViewContentAdapter multiScenarioViewContentAdapter,
			IInfluxSimulationManager influxSimulationManager
		)
		{
			this.multiScenarioViewContentAdapter = multiScenarioViewContentAdapter;
			this.influxSimulationManager = influxSimulationManager;
		}

		public async Task AdaptEntityDetailsAsync(
			EntityDetails entityDetails,
			int[] simulationIds,
			CancellationToken cancellationToken = default
		)
		{
			IInfluxSimulation[] multiScenarios = GetSimulationForMultiScenarioDisplay(simulationIds);
			if (multiScenarios.Length > 0)
			{
				await multiScenarioViewContentAdapter.AdaptEntityDetailsAsync(entityDetails, multiScenarios);
			}
		}
		
		public async Task<string> AdaptContentAsync(
			string content,
			int[] simulationIds,
			CancellationToken cancellationToken = default
		)
		{
			// The content must parse as a JSON object; each item of restrictToScenario is compared
			// as text.
			JToken restrictedScenariosToken = JObject.Parse(content)["restrictToScenario"];
			IInfluxSimulation[] multiScenarios = GetSimulationForMultiScenarioDisplay(simulationIds);
			// An absent key means no filtering, while an empty array drops every user and
			// multi-scenario simulation but keeps default multi-scenarios.
			if (restrictedScenariosToken is not null)
			{
				multiScenarios = FilterRestrictedSimulations(
					multiScenarios,
					restrictedScenariosToken.Select(x => x.ToString()).ToList()
				);
			}
			
			if (multiScenarios.Length > 0)
			{
				content = await multiScenarioViewContentAdapter.AdaptViewContentAsync(content, multiScenarios);
            }

			return content;
		}
		
	
		public DashboardScenarioConfiguration GetDashboardScenarioConfiguration(string content)
		{
			DashboardScenarioConfiguration dashboardScenarioConfiguration = new();
			
			JObject json = JObject.Parse(content);
            // Left null when the key is absent, which differs from an empty list.
            dashboardScenarioConfiguration.RestrictToScenario = json["restrictToScenario"]?.Select(x => x.ToString()).ToList();
			dashboardScenarioConfiguration.DeselectOperationalScenario =
				json["deselectOperationalScenario"]?.ToObject<bool>() ?? false;
			Guid? defaultMasterScenarioId = json["defaultMasterScenario"]?.ToObject<Guid>();
			
			if (defaultMasterScenarioId is not null)
			{
                // Matches the simulation whose first multi-scenario id equals the configured one;
                // SingleOrDefault throws if more than one matches.
                IInfluxSimulation? operationalSimulation = influxSimulationManager.GetSimulations().SingleOrDefault(s => s.MultiScenarioIds.FirstOrDefault() == defaultMasterScenarioId);
				if (operationalSimulation is not null)
				{
                    dashboardScenarioConfiguration.DefaultMasterScenario = new SimulationInfo(operationalSimulation)
					{
						EntityId = defaultMasterScenarioId.Value
                    };				
				}
			}

			return dashboardScenarioConfiguration;
		}

		/// <summary>
		/// Cases are tried in order, so a default multi-scenario is kept unconditionally even if it
		/// is also an InfluxSimulationMultiScenario. A user scenario whose template is not listed
		/// still goes on to the later cases. A simulation that matches no case is dropped.
		/// </summary>
		IInfluxSimulation[] FilterRestrictedSimulations(IInfluxSimulation[] simulations, IList<string> restrictedScenarios)
		{
			List<IInfluxSimulation> filteredSimulations = new();
            
			foreach (IInfluxSimulation simulation in simulations)
			{
				switch (simulation)
				{
					case InfluxSimulationUserScenario influxSimulationUserScenario
						when restrictedScenarios.Contains(influxSimulationUserScenario.Template.Id.ToString()):
						filteredSimulations.Add(simulation);
						break;
					case InfluxSimulationDefaultMultiScenario influxSimulationDefaultMultiScenario:
						filteredSimulations.Add(influxSimulationDefaultMultiScenario);
						break;
					case InfluxSimulationMultiScenario influxSimulationMultiScenario:
						ScenarioEntity scenario = influxSimulationMultiScenario.Scenarios.FirstOrDefault();
						if (scenario is not null && restrictedScenarios.Contains(scenario.Id.ToString()))
						{
							filteredSimulations.Add(simulation);
                        }
						break;
				}
			}
			
			return filteredSimulations.ToArray();
		}

		/// <summary>
		/// Null or empty ids give an empty array; ids not known to the manager are ignored and the
		/// result follows the manager's order.
		/// </summary>
		IInfluxSimulation[] GetSimulationForMultiScenarioDisplay(int[] simulationIds)
		{
			return simulationIds?.Length > 0 ?
				influxSimulationManager.GetSimulations()
					.Where(s => simulationIds.Contains(s.Id))
					.ToArray() : [];
		}
		
	}
}
