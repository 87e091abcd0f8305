/*
 * Holds one scenario's time series grouped by category string. A CalculatedSerie group is always
 * present, and AddDependencies rebuilds it from the other groups through a dependency graph.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Scenario;



public class ScenarioTimeSeriesAssociation
{
	public Guid? ParentScenarioId { get; set; }
	public string ScenarioName { get; set; }

	public Guid ScenarioId { get; set; }

	public List<ITimeSeriesBase> GetAllTimeSeries()
	{
		return timeSeriesByType.SelectMany(d => d.Value).ToList();
	}

	public List<ITimeSeriesBase> GetTimeSeriesForType(string type)
	{
		// Returns the stored list itself, so a caller's changes alter this association. An unknown
		// category gives a fresh empty list that is not stored.
		if (timeSeriesByType.ContainsKey(type))
		{
			return timeSeriesByType[type];
		}

		return new List<ITimeSeriesBase>();
	}

	public void AddSeries(string type, IEnumerable<ITimeSeriesBase> series)
	{
		if (timeSeriesByType.ContainsKey(type) == false)
		{
			timeSeriesByType.Add(type, new List<ITimeSeriesBase>());
		}
		timeSeriesByType[type].AddRange(series);
	}

	public void AddDependencies(ITimeSeriesDependencyGraph dependencyGraph)
	{
		var sourceTimeSeries = new List<ITimeSeriesBase>();

		// Clearing first makes a repeat call rebuild the calculated group instead of appending to
		// it. The key always exists from the field initializer.
		timeSeriesByType[ScenarioTimeSeriesAssociatedManager.CalculatedSerie].Clear();

		var sourceTypes = timeSeriesByType.Keys.Where(key => key != ScenarioTimeSeriesAssociatedManager.CalculatedSerie);

		foreach (var key in sourceTypes)
		{
			sourceTimeSeries.AddRange(timeSeriesByType[key]);
		}
		
		foreach (var timeseries in sourceTimeSeries)
		{
			// Only TimeSeriesBase series are looked up in the graph. Targets are appended as
			// returned, so a target reached from two sources appears twice.
			if (timeseries is TimeSeriesBase series)
			{
				var aggregateTimeSeries =
					dependencyGraph.GetTargets(series);
				timeSeriesByType[ScenarioTimeSeriesAssociatedManager.CalculatedSerie].AddRange(aggregateTimeSeries);
			}
		}
	}

	readonly Dictionary<string, List<ITimeSeriesBase>> timeSeriesByType = new()
	                                                                      {
		                                                                      { ScenarioTimeSeriesAssociatedManager.CalculatedSerie, new List<ITimeSeriesBase>() }
	                                                                      };
}
