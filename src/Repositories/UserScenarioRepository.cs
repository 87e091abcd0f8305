/*
 * Stores user scenarios through short-lived data contexts from the specialized repositories
 * factory, and each public method creates and disposes its own context. Creating a scenario builds
 * a simulation record, links it to a user-simulation record, adds a first log entry, and rejects a
 * name already used by a top-level scenario. Deleting is soft: it sets the Deleted flag on the
 * scenario and on its direct children, and the children are saved in a separate context. Presets
 * are the read-only scenarios that are not deleted.
 */
using Microsoft.EntityFrameworkCore;
using FendaVia.Em2s;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Scenario.Services;
using FendaVia.Influx.Scenario.UserScenario;
using FendaVia.Influx.SpecializedRepositories;

namespace FendaVia.Influx.Scenario.Repositories;

public class UserScenarioRepository : IUserScenarioRepository
{
    private readonly ISpecializedRepositoriesFactory specializedRepositoriesFactory;
    private readonly IExecutionEntityStore store;
    private readonly IInfluxContext influxContext;

    public UserScenarioRepository(
        ISpecializedRepositoriesFactory specializedRepositoriesFactory,
        IExecutionEntityStore store,
         IInfluxContext influxContext)
    {
        this.store = store;
        this.specializedRepositoriesFactory = specializedRepositoriesFactory;
        this.influxContext = influxContext;
    }

    public async Task<InfluxUserSimulationDatabase?> CreateUserScenarioAsync(UserScenarioInfo userScenario, CancellationToken cancellationToken = default)
    {
        using var repository = CreateRepository();
        // The name check covers only top-level scenarios (no parent), so a sub-scenario may reuse
        // a name that another scenario already has.
        var alreadyExistsSimulation = await repository.InfluxUserSimulation
                .Include(s => s.Simulation)
                .AnyAsync(s => s.Simulation.Name == userScenario.Name
                    && s.ParentSimulationId == null).ConfigureAwait(false);

        // A duplicate name gives null rather than an exception, so callers must check for null
        // before using the result.
        if (alreadyExistsSimulation)
        {
            return null;
        }

        var template = store.GetEntity<UserScenarioTemplate>(userScenario.TemplateId);
        var templateTimeStep = template.ModelTimeStep;
        // The forecast time is aligned to the template's model time step before it is stored.
        var roundedTime = userScenario.ForecastTime.Round(templateTimeStep);
        var userLoginName = influxContext.CurrentUserIdentifier;
        var userFullName = influxContext.CurrentUserIdentifier;

        var simulationDatabase = new SimulationDatabase
        {
            ConfigurationVersionId = influxContext.Simulation.VersionId,
            Name = userScenario.Name
        };

        // A new scenario starts on hold, not initialized, not assigned to real time and not
        // deleted.
        var userSimulationDatabase = new InfluxUserSimulationDatabase
        {
            TemplateId = userScenario.TemplateId,
            Time = roundedTime,
            Description = userScenario.Description,
            UserLoginName = userLoginName,
            UserFullName = userFullName,
            Initialized = false,
            AssignedToRealTime = false,
            Deleted = false,
            Status = Simulation.InfluxUserSimulationStatus.OnHold,
            ParentSimulationId = userScenario.ParentSimulationId,
            SubScenarioId = userScenario.SubScenarioId,
            ReadOnly = userScenario.ReadOnly
        };

        // Linking through the navigation property means adding the simulation also inserts the
        // user-simulation record and its log entry, all in the one SaveChanges call.
        simulationDatabase.InfluxUserSimulation = userSimulationDatabase;

        userSimulationDatabase.InfluxUserSimulationLogs.Add(new()
        {
            Time = DateTime.UtcNow,
            Operation = UserScenarioResourceUI.SimulationCreated,
        });

        repository.Simulation.Add(simulationDatabase);
        await repository.SaveChangesAsync();

        // After the save, this entity carries the keys generated by the database.
        return userSimulationDatabase;
    }

    public IEnumerable<InfluxUserSimulationDatabase> GetSubScenarios(int parentSimulationId)
    {
        using var repository = CreateRepository();

        // ToList materializes the rows before the context is disposed on return, so callers get
        // plain objects with no live query behind them.
        return repository.InfluxUserSimulation.AsQueryable()
            .Where(x => x.ParentSimulationId == parentSimulationId)
            .ToList();
    }

    public async Task DeleteUserScenarioAsync(int simulationId)
    {
        using var repository = CreateRepository();

        // Every user simulation is streamed and then filtered in memory. SingleOrDefaultAsync
        // throws if more than one non-deleted row has this id.
        var userSimulation = await repository.InfluxUserSimulation.AsAsyncEnumerable()
            .SingleOrDefaultAsync(e => e.SimulationId == simulationId && !e.Deleted)
            .ConfigureAwait(false);

        // An unknown id, or one already deleted, does nothing, and its sub-scenarios are left
        // untouched.
        if (userSimulation is null)
        {
            return;
        }

        userSimulation.Deleted = true;
        // The children are flagged and saved in their own context before the parent's flag is
        // saved. If the later save fails, the children stay deleted.
        await DeleteSubScenariosAsync(simulationId);
        await repository.SaveChangesAsync().ConfigureAwait(false);
    }

    public async Task<IReadOnlyList<InfluxUserSimulationDatabase>> GetPresetsAsync(CancellationToken cancellationToken)
    {
        using var repository = CreateRepository();

        // Simulation is included so callers can still read the linked simulation, such as its
        // name, after the context is disposed.
        return await repository.InfluxUserSimulation
            .Include(s => s.Simulation)
            .Where(e => !e.Deleted && e.ReadOnly).ToListAsync(cancellationToken).ConfigureAwait(false);
    }

    private async Task DeleteSubScenariosAsync(int parentSimulationId)
    {
        using var repository = CreateRepository();
        // Each row is loaded and checked in memory, and change tracking records the flags that are
        // set. Only direct children are matched, so grandchildren keep their state.
        await repository.InfluxUserSimulation.AsAsyncEnumerable()
            .ForEachAsync(simulation =>
            {
                if (simulation.ParentSimulationId == parentSimulationId && !simulation.Deleted)
                {
                    simulation.Deleted = true;
                }
            }).ConfigureAwait(false);

        await repository.SaveChangesAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Each call gives a new context, which the caller owns and must dispose.
    /// </summary>
    private ISpecializedRepositoriesDataContext CreateRepository() =>
        specializedRepositoriesFactory.CreateDataContext();
}
