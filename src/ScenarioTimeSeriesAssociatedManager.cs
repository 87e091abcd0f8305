/*
 * Keeps an in-memory map from a scenario or template id to the time series that scenario may
 * touch, grouped by category. The constructor runs Start, which runs Init, so the map is filled
 * from the entity store as soon as the manager exists. Init builds one association per user
 * scenario template, one per sub-scenario of each template, and one per non-default scenario
 * entity. Each association is finished by adding the series that its own series lead to through
 * the dependency graph. Callers then use Get or GetScenarioAuthorizedTimeSeries to filter series
 * against a scenario.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Options;
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Scenario.MultiScenario;
using FendaVia.Influx.Scenario.UserScenario;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Scenario;


internal class ScenarioTimeSeriesAssociatedManager : IScenarioTimeSeriesAssociatedManager, IService
{
	/// <summary>
	/// These are the category keys used by ScenarioTimeSeriesAssociation. Each value equals its own
	/// identifier, e.g. CopiedSerie is "CopiedSerie".
	/// </summary>
	public const string CopiedSerie     = nameof(CopiedSerie);
	public const string EditableSerie   = nameof(EditableSerie);
	public const string ModelResult     = nameof(ModelResult);
	public const string CalculatedSerie = nameof(CalculatedSerie);


	private readonly IExecutionEntityStore         store;
	private readonly IInfluxContext                context;
	private readonly System.Diagnostics.TraceSource       traceSource = Consts.CreateTraceSource();
	/// <summary>
	/// Keyed by template, sub-scenario or scenario id. It is filled by Init and Add and read by Get
	/// and GetAll, and it is a plain Dictionary with no locking.
	/// </summary>
	private readonly Dictionary<Guid, ScenarioTimeSeriesAssociation> seriesForEntity = new();

	public ScenarioTimeSeriesAssociatedManager(IExecutionEntityStore store, IInfluxContext context)
	{
		this.store        = store;
		this.context      = context;

		Start();
	}

	public void Init()
	{
		var subScenarios  = store.GetEntities<SubScenario>();
		var templates     = store.GetEntities<UserScenarioTemplate>();

		foreach (var template in templates)
		{
			// Sub-scenarios are tied to a template by Parent.Id. The filter is lazy and runs over
			// the full sub-scenario list again for each template.
			var innerSubs = subScenarios.Where(sub => sub.Parent.Id == template.Id);

			foreach (var association in GetScenarioInformationForTemplate(template, innerSubs))
			{
				Add(association.ScenarioId, association);
			}
		}

		// Default scenarios get no association, so Get returns null for them and
		// GetScenarioAuthorizedTimeSeries returns an empty list.
		var scenarios = from scenario in store.GetEntities<ScenarioEntity>() where scenario.IsDefaultScenario == false select scenario;
		foreach (var scenario in scenarios)
		{
			Add(scenario.Id, GetScenarioTimeSeriesAssociationInformation(scenario));
		}
	}

	public IReadOnlyList<ScenarioTimeSeriesAssociation> GetAll()
	{
		// Returns a new list of the current values, but the associations inside are the same
		// instances held here.
		return seriesForEntity.Values.ToList();
	}

	public void Add(Guid entityId, ScenarioTimeSeriesAssociation entityTimeSeriesAssociationInformation)
	{
		// A second Add for the same id replaces the stored association. Because scenario entities
		// are added last in Init, one sharing an id with a template or sub-scenario would win.
		if (seriesForEntity.ContainsKey(entityId))
		{
			seriesForEntity[entityId] = entityTimeSeriesAssociationInformation;
			return;
		}

		seriesForEntity.Add(entityId, entityTimeSeriesAssociationInformation);
	}

	public ScenarioTimeSeriesAssociation Get(Guid scenarioId)
	{
		if (seriesForEntity.ContainsKey(scenarioId))
		{
			return seriesForEntity[scenarioId];
		}

		// An unknown id gives null rather than throwing.
		return null;
	}

	public IEnumerable<ITimeSeries<TValue>> GetScenarioAuthorizedTimeSeries<TValue>(Guid                         entityId,
	                                                                                IEnumerable<ITimeSeries<TValue>> timeSeries,
	                                                                                TimeSeriesDataContainer          scenarioContainer)
	{
		var scenario = Get(entityId);

		if (scenario == null)
		{
			return new List<ITimeSeries<TValue>>();
		}

		var scenarioTimeSeries = scenario.GetAllTimeSeries();

		// Inner join on Id keeps only input series that belong to the scenario; a series listed in
		// several categories of the scenario still matches once.
		var authorizedTimeSeries = timeSeries.Join(scenarioTimeSeries.DistinctBy(s => s.Id),
		                                           i => i.Id,
		                                           s => s.Id,
		                                           (series, scenarioSeries) => series)
		                                     .ToList();
		// Warnings are written only when some input series were dropped, one per dropped series.
		// Except compares the series objects themselves. For example, 5 inputs with 3 in the
		// scenario return 3 series and log 2 warnings.
		if (authorizedTimeSeries.Count != timeSeries.Count())
		{
			foreach (var rejectedTimeSeries in timeSeries.Except(authorizedTimeSeries))
			{
				traceSource.TraceWarning($"Timeseries {rejectedTimeSeries.Id} can't be updated on scenario container {scenarioContainer.Name} (#{scenarioContainer.Id})");
			}
		}

		return authorizedTimeSeries;
	}

	public void Start()
	{
		Init();
	}

	/// <summary>
	/// Nothing is released on stop, and the map stays as built.
	/// </summary>
	public void Stop()
	{
	}

	private List<ScenarioTimeSeriesAssociation> GetScenarioInformationForTemplate(UserScenarioTemplate template,
	                                                                              IEnumerable<SubScenario> subScenarios)
	{
		var associations = new List<ScenarioTimeSeriesAssociation>();

		// The template's own association has no ParentScenarioId, while its sub-scenarios point
		// back to it.
		var defaultScenarioTimeSeries = new ScenarioTimeSeriesAssociation();
		defaultScenarioTimeSeries.ScenarioId = template.Id;
		defaultScenarioTimeSeries.ScenarioName = template.GetInfluxFullName();

		var copiedSeries = template.GetGroupTimeSeries();
		var editableTimeSeries = template.GetEditableTimeSeries();

		defaultScenarioTimeSeries.AddSeries(CopiedSerie, copiedSeries);
		defaultScenarioTimeSeries.AddSeries(EditableSerie, editableTimeSeries);

		var modelsWithOutputSeries = template.ComputeModels.OfType<IModelWithOutputSeries>();
		// Template outputs come from both compute and initialization models. Each sub-scenario
		// below takes only the outputs of its ModelsToExecute.
		var initModels = template.InitializationModels.OfType<IModelWithOutputSeries>();

		foreach (var compute in modelsWithOutputSeries)
		{
			defaultScenarioTimeSeries.AddSeries(ModelResult, compute.GetOutputTimeSeries(store));
		}

		foreach (var initModel in initModels)
		{
			defaultScenarioTimeSeries.AddSeries(ModelResult, initModel.GetOutputTimeSeries(store));
		}

		// Dependencies are added last because AddDependencies reads every other category. If it
		// were called earlier, CalculatedSerie would miss the model outputs.
		defaultScenarioTimeSeries.AddDependencies(context.GetService<IExecutionApplication>().ExecutionManager.EntityStore.TimeSeriesDependencyGraph);

		associations.Add(defaultScenarioTimeSeries);

		foreach (var subScenario in subScenarios)
		{
			var simulatedTimeSeriesForScenario = new ScenarioTimeSeriesAssociation();
			simulatedTimeSeriesForScenario.ScenarioId = subScenario.Id;
			simulatedTimeSeriesForScenario.ScenarioName = subScenario.GetInfluxFullName();
			simulatedTimeSeriesForScenario.ParentScenarioId = template.Id;
			// Each sub-scenario repeats the template's copied and editable series, and AddSeries
			// copies them into its own list.
			simulatedTimeSeriesForScenario.AddSeries(CopiedSerie, copiedSeries);
			simulatedTimeSeriesForScenario.AddSeries(EditableSerie, editableTimeSeries);

			var modelWithOutput = subScenario.ModelsToExecute.OfType<IModelWithOutputSeries>();

			foreach (var compute in modelWithOutput)
			{
				simulatedTimeSeriesForScenario.AddSeries(ModelResult, compute.GetOutputTimeSeries(store));
			}

			simulatedTimeSeriesForScenario.AddDependencies(context.GetService<IExecutionApplication>().ExecutionManager.EntityStore.TimeSeriesDependencyGraph);

			associations.Add(simulatedTimeSeriesForScenario);
		}

		return associations;
	}

	private ScenarioTimeSeriesAssociation GetScenarioTimeSeriesAssociationInformation(ScenarioEntity scenario)
	{
		var simulatedTimeSeriesForScenario = new ScenarioTimeSeriesAssociation();
		simulatedTimeSeriesForScenario.ScenarioId = scenario.Id;
		simulatedTimeSeriesForScenario.ScenarioName = scenario.GetInfluxFullName();

		simulatedTimeSeriesForScenario.AddSeries(CopiedSerie, scenario.GetCopiedTimeSeries());
		simulatedTimeSeriesForScenario.AddSeries(EditableSerie, scenario.GetEditableTimeSeries());


		// For a scenario entity, model results come from compute models that expose output series
		// and from every model configuration.
		var computes = scenario.ComputeModels;
		var configs = scenario.ModelConfigurations;

		var computeWithOutputSeries = computes.OfType< IModelWithOutputSeries>();
		foreach (var compute in computeWithOutputSeries)
		{
			simulatedTimeSeriesForScenario.AddSeries(ModelResult, compute.GetOutputTimeSeries(store));
		}

		foreach (var modelConfiguration in configs)
		{
			simulatedTimeSeriesForScenario.AddSeries(ModelResult, modelConfiguration.GetOutputTimeSeries(store));
		}

		simulatedTimeSeriesForScenario.AddDependencies(context.GetService<IExecutionApplication>().ExecutionManager.EntityStore.TimeSeriesDependencyGraph);

		return simulatedTimeSeriesForScenario;
	}
}
