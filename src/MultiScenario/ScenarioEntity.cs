/*
 * Defines the persisted scenario entity: a set of model configurations, compute models, time
 * series, time series groups and edit forms that together decide which models a scenario runs and
 * which series it owns. Each list is stored in a private EntityCollection that is serialized under
 * the public property's name and exposed through a read-write IList view. Two validation passes
 * check it. A local pass requires at least one model. A configuration-wide pass compares this
 * scenario with every ScenarioEntity in the entity store for duplicate names, duplicated model
 * configurations, default-scenario coverage and edit form duplicates.
 */
namespace FendaVia.Influx.Scenario.MultiScenario
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Runtime.Serialization;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;
    using FendaVia.Em2s.TimeSeries;
    using FendaVia.Influx.Entities;
    using FendaVia.Influx.Entities.Models;

    [DataContract(Namespace = "http://schemas.fendavia.com/influx/scenario/1.0.0")]
    [LocalizableDisplayName(typeof(MultiScenarioResourcesUI), nameof(MultiScenarioResourcesUI.Scenario))]
    public sealed class ScenarioEntity : MultiScenarioEntity
    {
        /// <summary>
        /// Creates every backing collection up front so the public list properties have a
        /// collection to read from on a newly built entity.
        /// </summary>
        public ScenarioEntity()
        {
            this.ModelConfigurationsCollection = new EntityCollection<RunConfigurationBase>();
            this.TimeSeriesGroupCollection = new EntityCollection<TimeSeriesGroup>();
            this.TimeSeriesCollection = new EntityCollection<ScalarTimeSeries>();
            this.EditFormsCollection = new EntityCollection<DataEditForm>();
            this.ComputeModelsCollection = new EntityCollection<FendaVia.Influx.Entities.Model>();
            this.ScenariosToIgnoreForComparisonCollection = new EntityCollection<MultiScenarioEntity>();
        }

        public IList<RunConfigurationBase> ModelConfigurations => this.ModelConfigurationsCollection.Collection;

        public IList<TimeSeriesGroup> TimeSeriesGroup => this.TimeSeriesGroupCollection.Collection;

        public IList<ScalarTimeSeries> TimeSeries => this.TimeSeriesCollection.Collection;

        public IList<DataEditForm> EditForms => this.EditFormsCollection.Collection;

        public IList<FendaVia.Influx.Entities.Model> ComputeModels => this.ComputeModelsCollection.Collection;

        public IList<MultiScenarioEntity> ScenariosToIgnoreForComparison => this.ScenariosToIgnoreForComparisonCollection.Collection;

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MultiScenarioResourcesUI), nameof(MultiScenarioResourcesUI.IsDefault))]
        [Required]
        public bool IsDefaultScenario { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MultiScenarioResourcesUI), nameof(MultiScenarioResourcesUI.HideScenario))]
        [Required]
        public bool HideScenario { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MultiScenarioResourcesUI), nameof(MultiScenarioResourcesUI.AlwaysDisplayed))]
        [Required]
        public bool AlwaysDisplayed { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MultiScenarioResourcesUI), nameof(MultiScenarioResourcesUI.ScenarioType))]
        [Required]
        public TimeMode ScenarioType { get; set; }

        /// <summary>
        /// Serialized under the name EditForms, matching the public view, so persisted data refers
        /// to the public name rather than the private property.
        /// </summary>
        [DataMember(Name = nameof(EditForms))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MultiScenarioResourcesUI), nameof(MultiScenarioResourcesUI.EditForms))]
        private EntityCollection<DataEditForm> EditFormsCollection { get; set; }

        [DataMember(Name = nameof(ComputeModels))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MultiScenarioResourcesUI), nameof(MultiScenarioResourcesUI.ComputeModels))]
        private EntityCollection<FendaVia.Influx.Entities.Model> ComputeModelsCollection { get; set; }

        [DataMember(Name = nameof(ModelConfigurations))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MultiScenarioResourcesUI), nameof(MultiScenarioResourcesUI.ComputeModelConfigurations))]
        private EntityCollection<RunConfigurationBase> ModelConfigurationsCollection { get; set; }

        [DataMember(Name = nameof(TimeSeriesGroup))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MultiScenarioResourcesUI), nameof(MultiScenarioResourcesUI.TimeSeriesGroup))]
        private EntityCollection<TimeSeriesGroup> TimeSeriesGroupCollection { get; set; }

        [DataMember(Name = nameof(TimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MultiScenarioResourcesUI), nameof(MultiScenarioResourcesUI.TimeSeries))]
        private EntityCollection<ScalarTimeSeries> TimeSeriesCollection { get; set; }

        [DataMember(Name = nameof(ScenariosToIgnoreForComparison))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(MultiScenarioResourcesUI), nameof(MultiScenarioResourcesUI.ScenariosToIgnoreForComparison))]
        private EntityCollection<MultiScenarioEntity> ScenariosToIgnoreForComparisonCollection { get; set; }

        /// <summary>
        /// Joins the copied series and the editable series, then removes repeats by default
        /// equality. A series that is both listed directly and in an edit form therefore appears
        /// once, at its first position.
        /// </summary>
        public IReadOnlyList<TimeSeriesBase> GetTimeSeriesWhichExplicitlyBelongsToScenario()
        {
            List<TimeSeriesBase> allScenarioSeries = new List<TimeSeriesBase>();
            allScenarioSeries.AddRange(this.GetCopiedTimeSeries());
            allScenarioSeries.AddRange(this.GetEditableTimeSeries());
            return allScenarioSeries.Distinct().ToList();
        }

        /// <summary>
        /// Direct series come first with null entries dropped, followed by those the groups yield;
        /// repeats are removed, keeping the first occurrence.
        /// </summary>
        public IReadOnlyList<TimeSeriesBase> GetCopiedTimeSeries()
        {
            List<TimeSeriesBase> allScenarioSeries = new List<TimeSeriesBase>();
            allScenarioSeries.AddRange(this.TimeSeries.Where(ts => ts != null).ToList());
            allScenarioSeries.AddRange(this.TimeSeriesGroup.GetTimeSeries());
            return allScenarioSeries.Distinct().ToList();
        }

        public IReadOnlyList<TimeSeriesBase> GetEditableTimeSeries()
        {
            return this.EditForms.GetSeriesForScenarioCopy().Distinct().ToList();
        }

        /// <summary>
        /// Local pass: a scenario with neither model configurations nor compute models reports a
        /// single empty-configuration error.
        /// </summary>
        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);
            if (this.ModelConfigurations.Count == 0 && this.ComputeModels.Count == 0)
            {
                context.AddError(MultiScenarioResourcesUI.ErrorEmptyModelConfiguration);
            }
        }

        /// <summary>
        /// Configuration-wide pass. Each helper adds its own message, so one scenario can collect
        /// several errors plus the default-type warning in one run.
        /// </summary>
        protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
        {
            base.OnValidate(context);

            this.AddErrorForDuplicatedModelConfiguration(context);
            IEnumerable<ScenarioEntity> scenarios = context.EntityStore.OfType<ScenarioEntity>();
            AddErrorForNameOnDuplicatedScenarioNames(context, scenarios);
            this.AddErrorsWhenProblemOnDefaultStateForScenarios(context, scenarios);
            this.AddErrorsWhenDuplicateOnEntityForms(context, this.EditForms);
            this.AddWarningWhenDefaultAndNotObservationAndForecast(context);
        }

        /// <summary>
        /// Looks at all scenarios in the store, not just this one. Every scenario validated
        /// therefore reports the error when any two scenarios share a name, even if its own name is
        /// unique.
        /// </summary>
        private static void AddErrorForNameOnDuplicatedScenarioNames(IConfigurationVersionObjectValidationContext context, IEnumerable<ScenarioEntity> scenarios)
        {
            if (scenarios.GroupBy(c => c.Name).Any(g => g.Count() > 1))
            {
                context.AddError(MultiScenarioResourcesUI.ErrorScenarioNameShouldBeUnique);
            }
        }

        private void AddWarningWhenDefaultAndNotObservationAndForecast(IConfigurationVersionObjectValidationContext context)
        {
            // Only a warning: a default scenario with another time mode still passes validation.
            if (this.IsDefaultScenario && this.ScenarioType != TimeMode.ObservationAndForecast)
            {
                context.AddWarning(MultiScenarioResourcesUI.WarningDefaultScenarioShouldBeObservationAndForecast);
            }
        }

        /// <summary>
        /// Gathers direct series and the series inside each group, without removing repeats, and
        /// hands them with the edit forms to the shared helper.
        /// </summary>
        private void AddErrorsWhenDuplicateOnEntityForms(IConfigurationVersionObjectValidationContext context, IEnumerable<DataEditForm> entityGroupsForms)
        {
            var series = new List<ScalarTimeSeries>();
            series.AddRange(this.TimeSeries);
            series.AddRange(this.TimeSeriesGroup.SelectMany(group => group.TimeSeries));

            EntitiesValidationHelper.AddErrorsWhenDuplicateOnEntityForms(entityGroupsForms, series, context);
        }

        /// <summary>
        /// Compares the models this scenario targets (parent ids of its configurations plus compute
        /// model ids) with those of the other default scenarios. Example: default A runs M1. A
        /// default B also running M1 gets the one-default error. A non-default C running only M2
        /// gets the at-least-one-default error, while a non-default D running M1 passes.
        /// </summary>
        private void AddErrorsWhenProblemOnDefaultStateForScenarios(IConfigurationVersionObjectValidationContext context, IEnumerable<ScenarioEntity> scenarios)
        {
            // Excludes this scenario by Id so a default scenario is not compared with itself.
            var scenariosToCheckModels = scenarios.Where(s => s.IsDefaultScenario && s.Id != this.Id);

            var modelsFromScenarios = new List<Guid?>();
            modelsFromScenarios.AddRange(scenariosToCheckModels.SelectMany(s => s.ModelConfigurations.SelectNonNull(c => c.Parent?.Id)));
            modelsFromScenarios.AddRange(scenariosToCheckModels.SelectMany(s => s.ComputeModels.SelectNonNull(c => c?.Id)));

            var modelsFromCurrentScenarioConfiguration = new List<Guid?>();
            modelsFromCurrentScenarioConfiguration.AddRange(this.ModelConfigurations.SelectNonNull(c => c.Parent?.Id));
            modelsFromCurrentScenarioConfiguration.AddRange(this.ComputeModels.SelectNonNull(c => c?.Id));

            // Intersect yields distinct ids, and only emptiness is tested, so one shared model is
            // enough to trigger or satisfy the check.
            var duplicateModels = modelsFromCurrentScenarioConfiguration.Intersect(modelsFromScenarios);
            if (this.IsDefaultScenario)
            {
                if (duplicateModels.Any())
                {
                    context.AddError(MultiScenarioResourcesUI.ErrorMoreThanOneDefaultScenarioForTheSameModel);
                }
            }
            else
            {
                // A non-default scenario with no models at all also lands here, since the
                // intersection is empty.
                if (!duplicateModels.Any())
                {
                    context.AddError(MultiScenarioResourcesUI.ErrorAtLeastOneScenarioShouldBeDefaultForAModel);
                }
            }
        }

        /// <summary>
        /// Two configurations with the same parent Id count as duplicates; configurations without a
        /// parent are skipped rather than grouped together.
        /// </summary>
        private void AddErrorForDuplicatedModelConfiguration(IConfigurationVersionObjectValidationContext context)
        {
            if (this.ModelConfigurations
                    .Where(c => c.Parent != null)
                    .GroupBy(c => c.Parent.Id)
                    .Any(g => g.Count() > 1))
            {
                context.AddError(MultiScenarioResourcesUI.ErrorDuplicatedModelConfiguration);
            }
        }
    }
}
