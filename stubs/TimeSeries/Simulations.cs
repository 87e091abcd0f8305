// Stand-in for the host platform: Influx simulations (the REF real-time one and the module's), the simulation manager and the ambient simulation id.
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Simulation;
using FendaVia.Influx.SpecializedRepositories;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// The ambient simulation of the current async flow (null = real time). Each async flow (request, Task.Run branch)
    /// has its own value; Capture() returns a scope that restores the value it found.
    /// </summary>
    public static class InfluxAsyncQueryOptions
    {
        private static readonly AsyncLocal<int?> Current = new();

        public static int? SimulationId => Current.Value;

        public static void SetSimulation(int? simulationId) => Current.Value = simulationId;

        public static IDisposable Capture() => new Restore(Current.Value);

        private sealed class Restore(int? previous) : IDisposable
        {
            public void Dispose() => Current.Value = previous;
        }
    }
}

namespace FendaVia.Influx
{
    public enum InfluxSimulationType
    {
        REF,
        MultiScenario,
        DefaultMultiScenario,
        UserScenario,
    }

    public enum InfluxSimulationModelsStrategy
    {
        AllModels,
        ExecuteActiveModels,
    }

    public interface IInfluxSimulation
    {
        int Id { get; }

        string DisplayName { get; }

        InfluxSimulationType SimulationType { get; }

        IReadOnlyList<Guid> MultiScenarioIds { get; }

        DateTime? SnapshotTime { get; }

        TimeSeriesDataContainer TimeSeriesDataContainer { get; }
    }

    public class InfluxSimulationTimeSeriesManagers
    {
        public InfluxSimulationTimeSeriesManagers(ITimeSeriesManager timeSeriesManager, ITimeSeriesForecastDataManager timeSeriesForecastManager)
        {
            TimeSeriesManager = timeSeriesManager;
            TimeSeriesForecastManager = timeSeriesForecastManager;
        }

        public ITimeSeriesManager TimeSeriesManager { get; }

        public ITimeSeriesForecastDataManager TimeSeriesForecastManager { get; }
    }

    public abstract class InfluxSimulation : IInfluxSimulation
    {
        private Lazy<InfluxSimulationTimeSeriesManagers>? customManagers;

        protected InfluxSimulation(int id, string name, TimeSeriesDataContainer timeSeriesDataContainer)
        {
            Id = id;
            DisplayName = name;
            TimeSeriesDataContainer = timeSeriesDataContainer;
        }

        public int Id { get; }

        public string DisplayName { get; }

        public InfluxSimulationType SimulationType { get; protected set; }

        public TimeMode TimeMode { get; protected set; }

        public bool IsAlwaysDisplayed { get; protected set; }

        public bool HideScenario { get; protected set; }

        public IReadOnlyList<Guid> MultiScenarioIds { get; protected set; } = [];

        public TimeSeriesDataContainer TimeSeriesDataContainer { get; }

        public abstract InfluxSimulationModelsStrategy ModelsExecutionQueryStrategy { get; }

        public abstract DateTime? SnapshotTime { get; }

        /// <summary>
        /// Routes this simulation's reads and writes through the wrappers the factories build around the base managers.
        /// The factories run on first use, not here: derived constructors call this before setting what the wrappers
        /// read (InfluxSimulationUserScenario sets Template afterwards).
        /// </summary>
        public void UseCustomInfluxTimeSeriesManagers(Func<ITimeSeriesManager, ITimeSeriesManager> timeSeriesManagerFactory, Func<ITimeSeriesForecastDataManager, ITimeSeriesForecastDataManager> forecastManagerFactory)
        {
            customManagers = new Lazy<InfluxSimulationTimeSeriesManagers>(() => new InfluxSimulationTimeSeriesManagers(
                timeSeriesManagerFactory(HostServices.Get<TimeSeriesManager>()),
                forecastManagerFactory(HostServices.Get<TimeSeriesForecastDataManager>())));
        }

        /// <summary>The wrappers installed by UseCustomInfluxTimeSeriesManagers, or null (then the simulation reads real time).</summary>
        internal InfluxSimulationTimeSeriesManagers? CustomTimeSeriesManagers => customManagers?.Value;
    }

    /// <summary>The REF simulation: real time, on the default container.</summary>
    public sealed class RealTimeInfluxSimulation : InfluxSimulation
    {
        public RealTimeInfluxSimulation(int id, TimeSeriesDataContainer defaultContainer)
            : base(id, "REF", defaultContainer)
        {
            SimulationType = InfluxSimulationType.REF;
        }

        public override InfluxSimulationModelsStrategy ModelsExecutionQueryStrategy => InfluxSimulationModelsStrategy.AllModels;

        public override DateTime? SnapshotTime => null;
    }

    public interface IInfluxSimulationManager
    {
        IInfluxSimulation GetSimulation(int id);

        IInfluxSimulation? GetSimulationByName(string name);

        IInfluxSimulation[] GetSimulations();

        IInfluxSimulation? GetSimulationFromCurrentContext();

        IEnumerable<IInfluxSimulation> GetSimulationsToCompare(int? currentSimulationId, IEnumerable<MultiScenarioEntity>? scenariosToIgnore);

        void AddSimulation(IInfluxSimulation simulation);

        void RemoveSimulation(int id);

        void SetSimulationStatus(int id, InfluxUserSimulationStatus status);

        void UnsetStatuses(int id, IEnumerable<InfluxUserSimulationStatus> statuses);
    }

    /// <summary>
    /// The registered simulations, in registration order, plus the REF (real-time) simulation created at construction.
    /// REF has id 0, which no stored simulation uses (database ids start at 1); a registered simulation with the same
    /// id as REF still wins in GetSimulation.
    /// </summary>
    public class InfluxSimulationManager : IInfluxSimulationManager
    {
        public const int RefSimulationId = 0;

        private readonly List<IInfluxSimulation> simulations = new();
        private readonly ISpecializedRepositoriesFactory repositoriesFactory;

        public InfluxSimulationManager(TimeSeriesDataContainerManager containers, ISpecializedRepositoriesFactory repositoriesFactory)
        {
            this.repositoriesFactory = repositoriesFactory;
            RefSimulation = new RealTimeInfluxSimulation(RefSimulationId, containers.Default);
        }

        public IInfluxSimulation RefSimulation { get; }

        /// <summary>The simulation with that id, or null when there is none.</summary>
        public IInfluxSimulation GetSimulation(int id)
        {
            lock (simulations)
            {
                return simulations.FirstOrDefault(s => s.Id == id) ?? (id == RefSimulationId ? RefSimulation : null!);
            }
        }

        public IInfluxSimulation? GetSimulationByName(string name)
        {
            lock (simulations)
            {
                return GetAll().FirstOrDefault(s => s.DisplayName == name);
            }
        }

        public IInfluxSimulation[] GetSimulations()
        {
            lock (simulations)
            {
                return GetAll().ToArray();
            }
        }

        /// <summary>The simulation of the ambient id (InfluxAsyncQueryOptions), or null when there is no id or no such simulation.</summary>
        public IInfluxSimulation? GetSimulationFromCurrentContext()
            => InfluxAsyncQueryOptions.SimulationId is int id ? GetSimulation(id) : null;

        /// <summary>
        /// The comparison columns: the registered multi-scenario simulations (type MultiScenario: neither REF, the default
        /// multi-scenario, which is real time itself, nor user scenarios) other than the current one, leaving out those
        /// whose scenario is in <paramref name="scenariosToIgnore"/>; in registration order.
        /// </summary>
        public IEnumerable<IInfluxSimulation> GetSimulationsToCompare(int? currentSimulationId, IEnumerable<MultiScenarioEntity>? scenariosToIgnore)
        {
            var ignoredIds = scenariosToIgnore?.Select(s => s.Id).ToHashSet() ?? [];
            lock (simulations)
            {
                return simulations
                    .Where(s => s.SimulationType == InfluxSimulationType.MultiScenario && s.Id != currentSimulationId)
                    .Where(s => !s.MultiScenarioIds.Any(ignoredIds.Contains))
                    .ToList();
            }
        }

        /// <summary>Registers the simulation; one already registered with the same id is replaced.</summary>
        public void AddSimulation(IInfluxSimulation simulation)
        {
            lock (simulations)
            {
                simulations.RemoveAll(s => s.Id == simulation.Id);
                simulations.Add(simulation);
            }
        }

        public void RemoveSimulation(int id)
        {
            lock (simulations)
            {
                simulations.RemoveAll(s => s.Id == id);
            }
        }

        /// <summary>Adds the status flags to the user simulation's row (InfluxUserSimulationDatabase.Status); the flags already set are kept.</summary>
        public void SetSimulationStatus(int id, InfluxUserSimulationStatus status)
            => UpdateStatus(id, current => current.SetStatus(status));

        /// <summary>Clears the given status flags on the user simulation's row.</summary>
        public void UnsetStatuses(int id, IEnumerable<InfluxUserSimulationStatus> statuses)
        {
            var toClear = statuses.ToList();
            UpdateStatus(id, current => toClear.Aggregate(current, (s, flag) => s & ~flag));
        }

        private void UpdateStatus(int id, Func<InfluxUserSimulationStatus, InfluxUserSimulationStatus> change)
        {
            // A simulation without a user-simulation row (not a user scenario, or its row is gone) has no status to change.
            using var context = repositoriesFactory.CreateDataContext();
            var row = context.InfluxUserSimulation.FirstOrDefault(s => s.SimulationId == id);
            if (row is null)
            {
                return;
            }

            row.Status = change(row.Status);
            context.SaveChanges();
        }

        private IEnumerable<IInfluxSimulation> GetAll() => simulations.Prepend(RefSimulation);
    }
}
