/*
 * Builds the default multi-scenario simulation, which groups several scenarios under one
 * simulation instead of wrapping a single one. It uses the base class's lightweight constructor
 * and fills the scenario list and the id list itself.
 */
namespace FendaVia.Influx.Scenario.MultiScenario
{
    using FendaVia.Em2s.TimeSeries;
    using FendaVia.Influx.Entities;
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Linq;

    public class InfluxSimulationDefaultMultiScenario : InfluxSimulationMultiScenario
    {
        public InfluxSimulationDefaultMultiScenario(int id, string name, IEnumerable<ScenarioEntity> scenarios, TimeSeriesDataContainer fallbackContainer)
            : base(id, name, fallbackContainer)
        {
            this.SimulationType = InfluxSimulationType.DefaultMultiScenario;
            // The null check runs after the base constructor, so id, name and container are
            // already stored when a null list throws.
            if (scenarios == null)
            {
                throw new ArgumentNullException(nameof(scenarios));
            }

            this.Scenarios = scenarios.ToList();
            this.MultiScenarioIds = this.Scenarios.Select(s => s.Id).ToImmutableList();
        }

        public override InfluxSimulationModelsStrategy ModelsExecutionQueryStrategy => InfluxSimulationModelsStrategy.AllModels;

        public override DateTime? SnapshotTime => null;

        public override int? GetSimulationIdForTaskRunner()
        {
            return null;
        }
    }
}
