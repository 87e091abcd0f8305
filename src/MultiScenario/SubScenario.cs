/*
 * Defines a persisted sub-scenario that lists the entities it should execute, and validates that
 * each one can actually run.
 */
namespace FendaVia.Influx.Scenario.MultiScenario
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;
    using FendaVia.Influx.Entities.Models;
    using FendaVia.Influx.Execution;
    using FendaVia.Influx.Scenario.UserScenario;

    [DataContract(Namespace = "http://schemas.fendavia.com/influx/scenario/1.0.0")]
    [LocalizableDisplayName(typeof(MultiScenarioResourcesUI), nameof(MultiScenarioResourcesUI.SubScenario))]
    public class SubScenario : InfluxEntity
    {
        public SubScenario()
        {
            this.ModelsToExecuteCollection = new EntityCollection<EntityBase>();
        }

        /// <summary>
        /// Accepts any EntityBase; runnability is only enforced later by OnValidate, not when items
        /// are added.
        /// </summary>
        public IList<EntityBase> ModelsToExecute => this.ModelsToExecuteCollection.Collection;

        [DataMember(Name = nameof(ModelsToExecute))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(UserScenarioResourceUI), nameof(UserScenarioResourceUI.ComputeModels))]
        private EntityCollection<EntityBase> ModelsToExecuteCollection { get; set; }

        /// <summary>
        /// Each entity that is neither an ITask nor a RunConfigurationBase adds its own NotRunnable
        /// error naming it, so three such entries give three errors. An empty list adds none beyond
        /// the base checks.
        /// </summary>
        protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
        {
            base.OnValidate(context);
            foreach (EntityBase entity in this.ModelsToExecute)
            {
                if (!(entity is ITask) && !(entity is RunConfigurationBase))
                {
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.NotRunnable, StringHelper.FormatCurrentCulture(ScenarioResourceUI.EntityMustBeRunnable, entity.Name)));
                }
            }
        }
    }
}
