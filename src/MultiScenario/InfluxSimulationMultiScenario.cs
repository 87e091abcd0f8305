/*
 * Wraps scenarios as Influx simulations. The first constructor turns one ScenarioEntity into a
 * simulation: it copies the entity's time mode and display flags, and records the entity's id as
 * the only multi-scenario id. It also swaps in scenario-aware time series and forecast managers
 * that receive both the scenario container and the fallback container. The second constructor only
 * passes id, name and container to the base, and leaves Scenarios and MultiScenarioIds for a
 * subclass to fill.
 */
namespace FendaVia.Influx.Scenario.MultiScenario
{
    using FendaVia.Em2s;
    using FendaVia.Em2s.TimeSeries;
    using FendaVia.Em2s.TimeSeries.ForecastData;
    using FendaVia.Influx.Entities;
    using FendaVia.Influx.SpecializedRepositories;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class InfluxSimulationMultiScenario : InfluxSimulation
    {
        public InfluxSimulationMultiScenario(
            int id,
            ScenarioEntity scenario,
            TimeSeriesDataContainer scenarioContainer,
            TimeSeriesDataContainer fallbackContainer,
            ITimeSeriesByDataContainerRepository timeSeriesByDataContainerRepository,
            IScenarioTimeSeriesAssociatedManager scenarioTimeSeriesAssociatedManager)
            : base(id, scenario.Name, scenarioContainer)
        {
            this.TimeMode = scenario.ScenarioType;
            this.SimulationType = InfluxSimulationType.MultiScenario;
            this.IsAlwaysDisplayed = scenario.AlwaysDisplayed;
            this.HideScenario = scenario.HideScenario;
            this.MultiScenarioIds = new List<Guid> { scenario.Id };
            this.Scenarios = scenario.AsEnumerable().ToList();
            // Each lambda receives an m or f argument from the base and builds a scenario manager
            // around it, passing both containers and both repositories.
            this.UseCustomInfluxTimeSeriesManagers(
                m => new ScenarioTimeSeriesManager(scenario, scenarioContainer, fallbackContainer, m, timeSeriesByDataContainerRepository, scenarioTimeSeriesAssociatedManager),
                f => new ScenarioForecastTimeSeriesManager(scenario, scenarioContainer, fallbackContainer, f, timeSeriesByDataContainerRepository, scenarioTimeSeriesAssociatedManager));
        }

        public InfluxSimulationMultiScenario(int id, string name, TimeSeriesDataContainer scenarioContainer)
            : base(id, name, scenarioContainer)
        {
        }

        public IReadOnlyList<ScenarioEntity> Scenarios { get; init; }

        public override InfluxSimulationModelsStrategy ModelsExecutionQueryStrategy => InfluxSimulationModelsStrategy.AllModels;

        public override DateTime? SnapshotTime => null;

        public bool IsDefault => this.SimulationType == InfluxSimulationType.DefaultMultiScenario;

        /// <summary>
        /// Returns this simulation's Id; the default multi-scenario subclass overrides it to return
        /// null.
        /// </summary>
        public virtual int? GetSimulationIdForTaskRunner()
        {
            return this.Id;
        }
    }
}
