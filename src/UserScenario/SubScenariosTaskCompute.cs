/*
 * Runs the template's sub-scenarios for a user simulation and marks each sub-scenario simulation
 * RunComputed. ExecuteAsync loads the template, the sub-scenario simulations already recorded for
 * this simulation, and the template's sub-scenario definitions. If any recorded simulation exists,
 * each one is rerun. Otherwise a user scenario is created for each definition and then run. All
 * runs start together and are awaited with Task.WhenAll inside one captured query-options scope.
 */
namespace FendaVia.Influx.Scenario.UserScenario
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Em2s;
    using Force.DeepCloner;
    using Influx.Execution;
    using Influx.Scenario.MultiScenario;
    using Influx.Scenario.Repositories;
    using Influx.Scenario.Services;
    using Influx.Simulation;
    using Influx.SpecializedRepositories;

    public class SubScenariosTaskCompute : UserScenarioTask
    {
        #region Constructors

        public SubScenariosTaskCompute(InfluxSimulationUserScenario influxUserSimulation)
            : base(influxUserSimulation, UserScenarioResourceUI.ComputeTaskName)
        {
        }

        #endregion

        #region Overrided members

        public override InfluxUserSimulationStatus StatusFlagToApplyOnSuccess => InfluxUserSimulationStatus.RunComputed;

        public override async Task ExecuteAsync(IInfluxTaskExecutionContext context)
        {
            var scenarioTemplate = context.EntityStore.GetEntity<UserScenarioTemplate>(this.TemplateId);
            var existingSubScenarios = context.ServiceProvider.GetService<IUserScenarioRepository>()
                .GetSubScenarios(this.SimulationId).ToList();
            var subScenarios = context.EntityStore.GetChildren<SubScenario>(scenarioTemplate);
            // Shared starting point for every created sub-scenario; ForecastTime is the current
            // UTC time when the task runs, not the parent's simulation time.
            var scenarioInfo = new UserScenarioInfo(scenarioTemplate)
            {
                Name = SimulationName,
                ParentSimulationId = SimulationId,
                TemplateId = scenarioTemplate.Id,
                ForecastTime = DateTime.UtcNow,
            };
            using (InfluxAsyncQueryOptions.Capture())
            {
                // The choice is all or nothing: if the repository returns even one sub-scenario
                // simulation, only those are rerun. Template sub-scenarios without a simulation
                // are not created; with three defined and one recorded, only that one runs.
                await Task.WhenAll(
                    existingSubScenarios.Any() ?
                        existingSubScenarios.Select(existingSubScenario => ExecuteExistingSubScenarioAsync(existingSubScenario, subScenarios, context))
                        : subScenarios.Select(subScenario => CreateAndExecuteSubScenarioAsync(scenarioInfo, subScenario, context)));
            }
        }

        private async Task ExecuteExistingSubScenarioAsync(InfluxUserSimulationDatabase existingSubScenario, IEnumerable<SubScenario> subScenarios, IInfluxTaskExecutionContext context)
        {
            var influxSimulationManager = context.ServiceProvider.GetService<IInfluxSimulationManager>();
            // Single throws if the recorded SubScenarioId matches no template sub-scenario, or
            // more than one. That fails this task and so the whole WhenAll.
            var subScenario = subScenarios.Single(x => x.Id == existingSubScenario.SubScenarioId);

            // Set before the models run so that their queries target this sub-scenario's
            // simulation rather than the parent's.
            InfluxAsyncQueryOptions.SetSimulation(existingSubScenario.SimulationId);

            // Task.Run moves the synchronous model execution onto the thread pool, letting the
            // sub-scenarios started by WhenAll run concurrently.
            await Task.Run(() =>
                subScenario.ModelsToExecute
                    .GetTasksFromRunnables()
                    .ExecuteModels(context)).ConfigureAwait(false);

            // Reached only if the models finish without throwing; a failed run leaves this
            // sub-scenario's status unchanged here.
            influxSimulationManager.SetSimulationStatus(existingSubScenario.SimulationId, this.StatusFlagToApplyOnSuccess);
        }

        private async Task CreateAndExecuteSubScenarioAsync(UserScenarioInfo scenarioInfo, SubScenario subScenario, IInfluxTaskExecutionContext context)
        {
            var influxSimulationManager = context.ServiceProvider.GetService<IInfluxSimulationManager>();
            var scenarioManager = context.ServiceProvider.GetService<IScenarioManager>();
            // Each concurrent creation works on its own deep copy, so the name and SubScenarioId
            // set below never leak between sub-scenarios.
            var scenarioInfoToUse = scenarioInfo.DeepClone();
            // For a parent named A and a sub-scenario named B, the created scenario is named "A >
            // B".
            scenarioInfoToUse.Name = $"{scenarioInfoToUse.Name} > {subScenario.Name}";
            scenarioInfoToUse.SubScenarioId = subScenario.Id;
            var createdUserScenario = await scenarioManager.CreateUserScenarioAsync(scenarioInfoToUse);

            InfluxAsyncQueryOptions.SetSimulation(createdUserScenario.Id);

            await Task.Run(() =>
                subScenario.ModelsToExecute
                    .GetTasksFromRunnables().ExecuteModels(context)).ConfigureAwait(false);

            influxSimulationManager.SetSimulationStatus(createdUserScenario.Id, this.StatusFlagToApplyOnSuccess);
        }

        #endregion
    }
}
