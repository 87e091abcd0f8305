// Stand-in for the host platform: Em2s simulations stored in the database's Simulation table, and the simulation manager over it.
using FendaVia.Influx.SpecializedRepositories;

namespace FendaVia.Em2s.Execution
{
    /// <summary>An Em2s simulation; its Id is assigned by ISimulationManager.Add.</summary>
    public class Simulation
    {
        public Simulation(int versionId, string name)
        {
            VersionId = versionId;
            Name = name;
        }

        public int Id { get; internal set; }
        public string Name { get; }
        public int VersionId { get; }
    }

    public class SimulationCriteria
    {
        /// <summary>Only this simulation; null means all.</summary>
        public int? SimulationId { get; set; }
    }

    public interface ISimulationManager
    {
        Simulation GetDefault();
        Simulation[] Get(SimulationCriteria criteria);
        void Add(Simulation simulation);
        void Delete(Simulation simulation);
    }

    /// <summary>Em2s simulations backed by the Simulation table of the specialized-repositories database.</summary>
    public class SimulationManager : ISimulationManager
    {
        /// <summary>Name of the real-time simulation (the same name as the real-time data container).</summary>
        public const string DefaultSimulationName = "RealTime";

        /// <summary>The stand-in host holds one configuration version, numbered 1.</summary>
        public const int ConfigurationVersionId = 1;

        private readonly ISpecializedRepositoriesFactory factory;
        private readonly object sync = new();

        public SimulationManager(ISpecializedRepositoriesFactory factory)
        {
            this.factory = factory;
        }

        /// <summary>The real-time simulation: the row named "RealTime" with no user scenario, created once if missing.</summary>
        public Simulation GetDefault()
        {
            lock (sync)
            {
                using var context = factory.CreateDataContext();
                var row = context.Simulation
                    .Where(s => s.Name == DefaultSimulationName && s.InfluxUserSimulation == null)
                    .OrderBy(s => s.Id)
                    .FirstOrDefault();
                if (row is null)
                {
                    row = new SimulationDatabase { Name = DefaultSimulationName, ConfigurationVersionId = ConfigurationVersionId };
                    context.Simulation.Add(row);
                    context.SaveChanges();
                }

                return ToSimulation(row);
            }
        }

        public Simulation[] Get(SimulationCriteria criteria)
        {
            using var context = factory.CreateDataContext();
            IQueryable<SimulationDatabase> rows = context.Simulation;
            if (criteria.SimulationId is int id)
            {
                rows = rows.Where(s => s.Id == id);
            }

            return rows.OrderBy(s => s.Id).AsEnumerable().Select(ToSimulation).ToArray();
        }

        public void Add(Simulation simulation)
        {
            using var context = factory.CreateDataContext();
            var row = new SimulationDatabase { Name = simulation.Name, ConfigurationVersionId = simulation.VersionId };
            context.Simulation.Add(row);
            context.SaveChanges();
            simulation.Id = row.Id;
        }

        /// <summary>Deletes the row; the user-scenario row and its logs go with it (cascade).</summary>
        public void Delete(Simulation simulation)
        {
            using var context = factory.CreateDataContext();
            var row = context.Simulation.SingleOrDefault(s => s.Id == simulation.Id);
            if (row is not null)
            {
                context.Simulation.Remove(row);
                context.SaveChanges();
            }
        }

        private static Simulation ToSimulation(SimulationDatabase row) =>
            new(row.ConfigurationVersionId, row.Name) { Id = row.Id };
    }
}
