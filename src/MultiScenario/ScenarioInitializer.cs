/*
 * Registers one engine simulation and one InfluxSimulationMultiScenario for each non-default
 * scenario, plus one shared InfluxSimulationDefaultMultiScenario for all default scenarios. A
 * non-default scenario reuses the simulation named with the multi-scenario prefix and its id, or
 * adds one on the default simulation's version. That simulation is wrapped with the scenario's own
 * container and the default container. Trackers of the scenario's parent models and compute models
 * are then extended to the simulation id.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Entities.Models;
using FendaVia.Influx.Execution;
using FendaVia.Influx.SpecializedRepositories;

namespace FendaVia.Influx.Scenario.MultiScenario;
using Simulation = FendaVia.Em2s.Execution.Simulation;

public sealed class ScenarioInitializer
{
	private readonly ISimulationManager simulationManager;
	private readonly IInfluxSimulationManager influxSimulationManager;
	private readonly IEntityStore entityStore;
	private readonly ITimeSeriesDataContainerManager timeSeriesDataContainerManager;
	private readonly ITimeSeriesByDataContainerRepository timeSeriesByDataContainerRepository;
	private readonly IScenarioTimeSeriesAssociatedManager scenarioTimeSeriesAssociatedManager;
	private readonly ITimeSeriesTrackerManager tracker;

	public ScenarioInitializer(ISimulationManager simulationManager, IInfluxSimulationManager influxSimulationManager, IEntityStore entityStore,
	                           ITimeSeriesDataContainerManager timeSeriesDataContainerManager, ITimeSeriesByDataContainerRepository timeSeriesByDataContainerRepository, IScenarioTimeSeriesAssociatedManager scenarioTimeSeriesAssociatedManager, ITimeSeriesTrackerManager tracker)
	{
		this.simulationManager = simulationManager;
		this.influxSimulationManager = influxSimulationManager;
		this.entityStore = entityStore;
		this.timeSeriesDataContainerManager = timeSeriesDataContainerManager;
		this.timeSeriesByDataContainerRepository = timeSeriesByDataContainerRepository;
		this.scenarioTimeSeriesAssociatedManager = scenarioTimeSeriesAssociatedManager;
		this.tracker = tracker;
	}

	public async Task InitializeAsync(CancellationToken cancellationToken = default)
	{
		Simulation em2sDefaultSimulation = this.simulationManager.GetDefault();
		Simulation[] allEm2sSimulations = this.simulationManager.Get(new SimulationCriteria());

		TimeSeriesDataContainer defaultContainer = await this.timeSeriesDataContainerManager.GetDefaultAsync(cancellationToken).ConfigureAwait(false);
		var scenarios = this.entityStore.GetEntities<ScenarioEntity>();
		foreach (var scenario in scenarios.Where(s => !s.IsDefaultScenario).ToList())
		{
			// Register Simulation
			var em2sSimulationUniqueName = $"{Consts.MultiScenarioPrefix}{scenario.Id}";
			// The name depends only on the scenario id, so an existing simulation with that name
			// is reused rather than added again; SingleOrDefault throws if two share it.
			var em2sSimulation = allEm2sSimulations.SingleOrDefault(s => s.Name == em2sSimulationUniqueName);
			if (em2sSimulation == null)
			{
				em2sSimulation = new Simulation(em2sDefaultSimulation.VersionId, em2sSimulationUniqueName);
				this.simulationManager.Add(em2sSimulation);
			}

			TimeSeriesDataContainer scenarioContainer = await this.timeSeriesDataContainerManager.GetAsync(em2sSimulationUniqueName, cancellationToken).ConfigureAwait(false);
			this.influxSimulationManager.AddSimulation(new InfluxSimulationMultiScenario(em2sSimulation.Id, scenario, scenarioContainer, defaultContainer, this.timeSeriesByDataContainerRepository, this.scenarioTimeSeriesAssociatedManager));
            
			// The id sequence is lazy, so a run configuration with no Model ancestor throws here,
			// partway through the loop, after earlier scenarios are already registered.
			foreach (var modelId in GetTrackerOwnerIds(scenario))
			{
				this.tracker.ExtendTrackerForSimulation(modelId, em2sSimulation.Id);
			}
		}
        
		var defaultScenarios = scenarios.Where(s => s.IsDefaultScenario).ToList();
		// With no default scenario, nothing is registered. Otherwise all defaults share the
		// default simulation id, and their names are joined, e.g. "A, B".
		if (defaultScenarios.Count > 0)
		{
			this.influxSimulationManager.AddSimulation(new InfluxSimulationDefaultMultiScenario(em2sDefaultSimulation.Id, string.Join(", ", defaultScenarios.Select(s => s.Name)), defaultScenarios, defaultContainer));
		}
	}

	/// <summary>
	/// Yields the nearest Model ancestor of each run configuration, then each compute model's id.
	/// Duplicates are kept, so two configurations under one model extend its tracker twice.
	/// </summary>
	private static IEnumerable<Guid> GetTrackerOwnerIds(ScenarioEntity scenario)
	{
		foreach (var runConfig in scenario.ModelConfigurations)
		{
			var parent = GetParentModel(runConfig);
			if (parent == null)
			{
				throw new InvalidOperationException($"Invalid runConfiguration '{runConfig.Id}' - Parent model not found.");
			}

			yield return parent.Id;
		}

		foreach (var computeModel in scenario.ComputeModels)
		{
			yield return computeModel.Id;
		}
        
	}
    
	/// <summary>
	/// The walk starts at the entity's parent, so the entity itself is never returned. It returns
	/// null when no ancestor is a Model.
	/// </summary>
	private static Model? GetParentModel(EntityBase entity)
	{
		while (entity.Parent is not null)
		{
			if (entity.Parent is Model parentModel)
			{
				return parentModel;
			}

			entity = entity.Parent;
		}

		return null;
	}
}
