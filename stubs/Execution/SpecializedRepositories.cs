// Stand-in for the host platform: the specialized-repositories database (EF Core on SQLite) with the user-simulation tables.
using FendaVia.Influx.Simulation;
using Microsoft.EntityFrameworkCore;

namespace FendaVia.Influx.SpecializedRepositories
{
    /// <summary>An Em2s simulation row; a user scenario has one InfluxUserSimulation row keyed by this Id.</summary>
    public class SimulationDatabase
    {
        public int Id { get; set; }
        public string? Name { get; set; } = string.Empty;
        public int ConfigurationVersionId { get; set; }
        public InfluxUserSimulationDatabase? InfluxUserSimulation { get; set; }
    }

    /// <summary>A user scenario row, keyed by SimulationId, which is also the foreign key to SimulationDatabase.Id.</summary>
    public class InfluxUserSimulationDatabase
    {
        public int SimulationId { get; set; }
        public SimulationDatabase Simulation { get; set; } = null!;
        public Guid TemplateId { get; set; }
        public DateTime Time { get; set; }
        public string? Description { get; set; } = string.Empty;
        public string? UserLoginName { get; set; } = string.Empty;
        public string? UserFullName { get; set; } = string.Empty;
        public bool Initialized { get; set; }
        public bool AssignedToRealTime { get; set; }
        public bool Deleted { get; set; }
        public bool ReadOnly { get; set; }
        public InfluxUserSimulationStatus Status { get; set; }
        public int? ParentSimulationId { get; set; }
        public Guid SubScenarioId { get; set; }
        public ICollection<InfluxUserSimulationLogDatabase> InfluxUserSimulationLogs { get; set; } = new List<InfluxUserSimulationLogDatabase>();
    }

    /// <summary>One log line of a user scenario.</summary>
    public class InfluxUserSimulationLogDatabase
    {
        public DateTime Time { get; set; }
        public string Operation { get; set; } = string.Empty;
    }

    /// <summary>The time window edited by a user scenario on one series.</summary>
    public class InfluxUserSimulationTimeSeriesChanges
    {
        public int SimulationId { get; set; }
        public Guid TimeSeriesId { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    public interface ISpecializedRepositoriesDataContext : IDisposable
    {
        DbSet<InfluxUserSimulationDatabase> InfluxUserSimulation { get; }
        DbSet<SimulationDatabase> Simulation { get; }
        DbSet<InfluxUserSimulationTimeSeriesChanges> InfluxUserSimulationTimeSeriesChanges { get; }
        int SaveChanges();
        Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
    }

    public interface ISpecializedRepositoriesFactory
    {
        ISpecializedRepositoriesDataContext CreateDataContext();
    }

    /// <summary>The EF Core context over the SQLite file.</summary>
    public class SpecializedRepositoriesDataContext : DbContext, ISpecializedRepositoriesDataContext
    {
        public SpecializedRepositoriesDataContext(DbContextOptions<SpecializedRepositoriesDataContext> options)
            : base(options)
        {
        }

        public DbSet<InfluxUserSimulationDatabase> InfluxUserSimulation => Set<InfluxUserSimulationDatabase>();
        public DbSet<SimulationDatabase> Simulation => Set<SimulationDatabase>();
        public DbSet<InfluxUserSimulationTimeSeriesChanges> InfluxUserSimulationTimeSeriesChanges => Set<InfluxUserSimulationTimeSeriesChanges>();

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<SimulationDatabase>(e =>
            {
                e.ToTable("Simulation");
                e.HasKey(s => s.Id);
                e.HasOne(s => s.InfluxUserSimulation)
                 .WithOne(u => u.Simulation)
                 .HasForeignKey<InfluxUserSimulationDatabase>(u => u.SimulationId)
                 .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity<InfluxUserSimulationDatabase>(e =>
            {
                e.ToTable("InfluxUserSimulation");
                e.HasKey(u => u.SimulationId);
                e.Property(u => u.SimulationId).ValueGeneratedNever();
                e.HasMany(u => u.InfluxUserSimulationLogs)
                 .WithOne()
                 .HasForeignKey("SimulationId")
                 .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity<InfluxUserSimulationLogDatabase>(e =>
            {
                e.ToTable("InfluxUserSimulationLog");
                e.Property<int>("Id");
                e.HasKey("Id");
            });

            modelBuilder.Entity<InfluxUserSimulationTimeSeriesChanges>(e =>
            {
                e.ToTable("InfluxUserSimulationTimeSeriesChanges");
                e.Property<int>("Id");
                e.HasKey("Id");
                e.HasIndex(c => new { c.SimulationId, c.TimeSeriesId });
            });
        }
    }

    /// <summary>Creates a new context per call on the SQLite file given by the setting "Influx:DatabasePath".</summary>
    public class SpecializedRepositoriesFactory : ISpecializedRepositoriesFactory
    {
        private readonly DbContextOptions<SpecializedRepositoriesDataContext> options;

        public SpecializedRepositoriesFactory(string databasePath)
        {
            DatabasePath = databasePath;
            options = new DbContextOptionsBuilder<SpecializedRepositoriesDataContext>()
                .UseSqlite($"Data Source={databasePath}")
                .Options;
        }

        /// <summary>The SQLite file in use.</summary>
        public string DatabasePath { get; }

        public ISpecializedRepositoriesDataContext CreateDataContext() => new SpecializedRepositoriesDataContext(options);

        /// <summary>Creates the schema if the file has none (called by the runtime at start).</summary>
        public void EnsureCreated()
        {
            using var context = new SpecializedRepositoriesDataContext(options);
            context.Database.EnsureCreated();
        }
    }
}
