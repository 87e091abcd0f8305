/*
 * Base for user-scenario tasks. It holds the user simulation and exposes its id, template id,
 * name, time and data container. Subclasses supply the success status and the work in
 * ExecuteAsync, and the error status defaults to Error.
 */
namespace FendaVia.Influx.Scenario.UserScenario
{
    using System;
    using System.Threading.Tasks;
    using Em2s;
    using Em2s.TimeSeries;
    using Influx.Execution;
    using Simulation;

    public abstract class UserScenarioTask : IScenarioTask
    {
        private readonly InfluxSimulationUserScenario influxUserSimulation;

        protected UserScenarioTask(InfluxSimulationUserScenario influxSimulationUserScenario, string operationName)
        {
            // Rejecting null here lets every derived property below dereference the simulation
            // without further checks.
            ValidationHelper.IsNotNull(influxSimulationUserScenario, nameof(influxSimulationUserScenario));
            this.influxUserSimulation = influxSimulationUserScenario;
            this.OperationName = operationName;
        }

        #region Overrided Member

        public abstract InfluxUserSimulationStatus StatusFlagToApplyOnSuccess { get; }

        public virtual InfluxUserSimulationStatus StatusFlagToApplyOnError => InfluxUserSimulationStatus.Error;

        public abstract Task ExecuteAsync(IInfluxTaskExecutionContext context);

        #endregion

        #region Members

        public int SimulationId => this.influxUserSimulation.Id;

        /// <summary>
        /// Read through the simulation's Template on each access, so it follows any change to that
        /// reference.
        /// </summary>
        public Guid TemplateId => this.influxUserSimulation.Template.Id;

        public int? SimulationIdToCopy => this.influxUserSimulation.SimulationIdToCopy;

        public string SimulationName => this.influxUserSimulation.DisplayName;

        public DateTime ForecastTime => this.influxUserSimulation.SimulationTime;

        public TimeSeriesDataContainer ScenarioContainer => this.influxUserSimulation.ScenarioContainer;

        public string OperationName { get; }

        /// <summary>
        /// For a simulation named A with operation B, TaskName is "A - B"; TracePrefix embeds the
        /// same text.
        /// </summary>
        public string TaskName => $"{this.SimulationName} - {this.OperationName}";

        /// <summary>
        /// Subclasses may override this to report under a different notification, as the preset
        /// task does.
        /// </summary>
        public virtual string NotificationName => ScenarioTaskManager.UserScenarioTaskNotificationName;

        public bool IsCompleted { get; set; }

        protected string TracePrefix => $"UserScenarioTaskInitialization - {this.TaskName}:";

        #endregion
    }
}
