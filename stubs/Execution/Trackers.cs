// Stand-in for the host platform: the time-series tracker manager and the worksite (equipment constraint) containers, both recording their calls.
namespace FendaVia.Influx.Execution
{
    public interface ITimeSeriesTrackerManager
    {
        void ExtendTrackerForSimulation(Guid modelId, int simulationId);
        void AddToTrackerSimulation(Guid modelId, int simulationId);
        void ClearTrackerForSimulation(int simulationId);
    }

    /// <summary>One call made to the tracker manager (ModelId is null for a clear).</summary>
    public sealed record TrackerCall(string Operation, Guid? ModelId, int SimulationId);

    /// <summary>Records every tracker call, in order.</summary>
    public class TimeSeriesTrackerManager : ITimeSeriesTrackerManager
    {
        private readonly List<TrackerCall> calls = new();

        public IReadOnlyList<TrackerCall> Calls
        {
            get
            {
                lock (calls)
                {
                    return calls.ToList();
                }
            }
        }

        public void ExtendTrackerForSimulation(Guid modelId, int simulationId) => Record(nameof(ExtendTrackerForSimulation), modelId, simulationId);

        public void AddToTrackerSimulation(Guid modelId, int simulationId) => Record(nameof(AddToTrackerSimulation), modelId, simulationId);

        public void ClearTrackerForSimulation(int simulationId) => Record(nameof(ClearTrackerForSimulation), null, simulationId);

        private void Record(string operation, Guid? modelId, int simulationId)
        {
            lock (calls)
            {
                calls.Add(new TrackerCall(operation, modelId, simulationId));
            }
        }
    }

    /// <summary>The changes tracked on series for a run.</summary>
    public class TimeSeriesTrackerChangeSet
    {
    }
}

namespace FendaVia.Influx.EquipmentConstraint
{
    public interface IEquipmentConstraintManager
    {
        void CreateWorksiteDataContainer(int simulationId, DateTime startTime, DateTime endTime);
        void DeleteWorksiteDataContainer(int simulationId);
    }

    /// <summary>The worksite window of a scenario.</summary>
    public sealed record WorksiteContainer(int SimulationId, DateTime StartTime, DateTime EndTime);

    /// <summary>Keeps one worksite container per simulation.</summary>
    public class EquipmentConstraintManager : IEquipmentConstraintManager
    {
        private readonly Dictionary<int, WorksiteContainer> containers = new();

        /// <summary>The worksite containers that exist now.</summary>
        public IReadOnlyList<WorksiteContainer> WorksiteContainers
        {
            get
            {
                lock (containers)
                {
                    return containers.Values.ToList();
                }
            }
        }

        public void CreateWorksiteDataContainer(int simulationId, DateTime startTime, DateTime endTime)
        {
            lock (containers)
            {
                containers[simulationId] = new WorksiteContainer(simulationId, startTime, endTime);
            }
        }

        public void DeleteWorksiteDataContainer(int simulationId)
        {
            lock (containers)
            {
                containers.Remove(simulationId);
            }
        }
    }
}
