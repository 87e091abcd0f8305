/*
 * Runs the template's compute models for a user simulation, then clears its
 * CalibratedParametersComputed and RunOutdated statuses. The template is looked up by the
 * inherited TemplateId, and the success status it reports is RunComputed.
 */
namespace FendaVia.Influx.Scenario.UserScenario
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Em2s;
    using Influx.Execution;
    using Simulation;

    public class UserScenarioTaskCompute : UserScenarioTask
    {
        /// <summary>
        /// Holds the same simulation passed to the base class; it is used here for its id when
        /// clearing statuses.
        /// </summary>
        private readonly InfluxSimulationUserScenario influxUserSimulation;

        public UserScenarioTaskCompute(InfluxSimulationUserScenario influxUserSimulation)
            : base(influxUserSimulation, UserScenarioResourceUI.ComputeTaskName)
        {
            this.influxUserSimulation = influxUserSimulation;
        }

        #region Overrided members

        public override InfluxUserSimulationStatus StatusFlagToApplyOnSuccess => InfluxUserSimulationStatus.RunComputed;

        public override async Task ExecuteAsync(IInfluxTaskExecutionContext context)
        {
            var template = context.EntityStore.GetEntity<UserScenarioTemplate>(this.TemplateId);

            // Model execution is synchronous work moved onto the thread pool. The statuses below
            // are cleared only after it returns without throwing.
            await Task.Run(() => template.ComputeModels
                .GetTasksFromRunnables().ExecuteModels(context)).ConfigureAwait(false);

            context.ServiceProvider.GetService<IInfluxSimulationManager>().UnsetStatuses(
                this.influxUserSimulation.Id,
                new List<InfluxUserSimulationStatus> { InfluxUserSimulationStatus.CalibratedParametersComputed, InfluxUserSimulationStatus.RunOutdated });
        }

        #endregion
    }
}
