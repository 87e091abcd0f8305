/*
 * A named preset tied to a templated simulation id. The constructor leaves UserName unset, and
 * only an object initializer can set it.
 */
using System;

namespace FendaVia.Influx.Scenario.UserScenario;

public class Preset
{
	public Preset(DateTime creationTime, string name, int simulationId)
	{
		CreationTime = creationTime;
		Name = name;
		TemplatedSimulationId = simulationId;
	}


	public string Name { get; init; }
	public DateTime CreationTime { get; init; }
	public string UserName { get; init; }
	public int TemplatedSimulationId { get; init; }
}
