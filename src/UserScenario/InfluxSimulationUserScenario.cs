/*
 * Represents a user-scenario simulation built from a stored simulation record. It fixes the
 * simulation time as UTC and copies the read-only flag and template. It also replaces the base
 * simulation's default time-series managers with user-scenario managers. These managers read from
 * a scenario container backed by a fallback container and may be linked to a parent simulation's
 * managers.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Simulation;
using FendaVia.Influx.SpecializedRepositories;

namespace FendaVia.Influx.Scenario.UserScenario;

public class InfluxSimulationUserScenario : InfluxSimulation, IReadOnlyInfluxSimulation
{
    public InfluxSimulationUserScenario(
        InfluxUserSimulationDatabase simulation,
        string name,
        UserScenarioTemplate template,
        TimeSeriesDataContainer scenarioContainer,
        TimeSeriesDataContainer fallbackContainer,
        ISpecializedRepositoriesFactory specializedRepositoriesFactory,
        IScenarioTimeSeriesAssociatedManager scenarioTimeSeriesAssociatedManager,
        ITimeSeriesByDataContainerRepository timeSeriesByDataContainerRepository,
        InfluxSimulationTimeSeriesManagers? parentTimeSeriesManagers)
        : base(simulation.SimulationId, name, scenarioContainer)
    {
        SimulationType = InfluxSimulationType.UserScenario;
        // SpecifyKind only relabels the stored time and does not convert it, so 10:00 with
        // unspecified kind becomes 10:00 UTC. SnapshotTime returns this same value.
        SimulationTime = DateTime.SpecifyKind(simulation.Time, DateTimeKind.Utc);
        // Each factory receives the default manager from the base, m for plain series and f for
        // forecast series, and wraps it with the same containers and repositories. When
        // parentTimeSeriesManagers is null, null is passed as the parent manager.
        UseCustomInfluxTimeSeriesManagers(
            m => new UserScenarioTimeSeriesManager(this, scenarioContainer, fallbackContainer, m, specializedRepositoriesFactory, scenarioTimeSeriesAssociatedManager, timeSeriesByDataContainerRepository, parentTimeSeriesManagers?.TimeSeriesManager!),
            f => new UserScenarioForecastTimeSeriesManager(this, scenarioContainer, fallbackContainer, f, specializedRepositoriesFactory, scenarioTimeSeriesAssociatedManager, timeSeriesByDataContainerRepository, parentTimeSeriesManagers?.TimeSeriesForecastManager!));
        ScenarioContainer = scenarioContainer;
        FallbackContainer = fallbackContainer;
        Template = template;
        IsReadOnly = simulation.ReadOnly;
    }

    /// <summary>
    /// Only active models are executed for this simulation type.
    /// </summary>
    public override InfluxSimulationModelsStrategy ModelsExecutionQueryStrategy => InfluxSimulationModelsStrategy.ExecuteActiveModels;

    public override DateTime? SnapshotTime => SimulationTime;

    public DateTime SimulationTime { get; }

    public UserScenarioTemplate Template { get; }

    /// <summary>
    /// This is settable after construction, unlike the values set from the database record, and it
    /// stays null until a caller assigns it.
    /// </summary>
    public int? SimulationIdToCopy { get; set; }

    public TimeSeriesDataContainer ScenarioContainer { get; }

    public TimeSeriesDataContainer FallbackContainer { get; }

    /// <summary>
    /// This stays null until a caller sets it, since the constructor does not assign it.
    /// </summary>
    public TimeSeriesDataContainer? ParentScenarioContainer { get; set; }

    public bool IsReadOnly { get; }
}
