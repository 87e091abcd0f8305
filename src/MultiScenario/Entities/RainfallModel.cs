/*
 * Defines a serializable rainfall model entity. It adds a persistable PersistInputResult flag and
 * reports that it supports optimized storage. It gathers its rainfall inputs from its child
 * execution configurations, through either a save-changes context or an execution entity store.
 */
using FendaVia.Influx.Execution;
using FendaVia.Influx.Scenario.MultiScenario.Rainfall.Entities;
using FendaVia.Influx.Scenario.MultiScenario.Rainfall;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;
using System.Linq;
using System.Runtime.Serialization;


namespace FendaVia.Influx.Scenario.MultiScenario.Entities
{
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/scenario/1.0.0")]
    [LocalizableDisplayName(typeof(RainfallResources), nameof(RainfallResources.RainfallModel))]
    public class RainfallModel : InfluxRainfallModel
    {
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(RainfallResources), nameof(RainfallResources.PersistInputResult))]
        [PositiveValue(false)]
        public bool PersistInputResult { get; set; }
        public RainfallModel() 
        {
        }

        public override bool SupportOptimizedStorage => true;

        /// <summary>
        /// Looks up child configurations by the model's Id, flattens the inputs of every one, and
        /// keeps each distinct RainfallInput once, so an input shared by two configurations is
        /// returned a single time.
        /// </summary>
        public override RainfallInput[] GetInputs(IInfluxEntitySaveChangesContext context)
        {
            context.GetChildren<RainfallSourceInput>(Id);

            return context.GetChildren<RainfallExecutionConfiguration>(Id).SelectMany(c => c.Inputs)
                .Select(source => source.RainfallInput).Distinct().ToArray();
        }

        /// <summary>
        /// Flattens and deduplicates inputs the same way as the context overload, but the store
        /// looks up children by this entity rather than by its Id.
        /// </summary>
        public override RainfallInput[] GetInputs(IExecutionEntityStore entityStore)
        {
            return entityStore.GetChildren<RainfallExecutionConfiguration>(this).SelectMany(c => c.Inputs)
                .Select(source => source.RainfallInput).Distinct().ToArray();
        }
    }
}
