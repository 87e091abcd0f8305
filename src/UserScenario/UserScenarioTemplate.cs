/*
 * Defines the configurable template for user scenarios. It holds time settings for the model step,
 * expiration, retention and the hindcast and forecast horizons, plus an
 * ExtendDataWhenApplyingScenario flag. It also holds collections of time series, time-series
 * groups, edit forms, reports, models and scenarios to ignore in comparison. The collections are
 * persisted through private EntityCollection properties and exposed as public lists.
 * GetTimeSeriesToCopy merges the directly listed and grouped series with those from edit forms.
 * Validation checks that compute and initialization models are runnable and that edit forms have
 * no duplicates.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Entities.Models;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Scenario.UserScenario;

[DataContract(Namespace = "http://schemas.fendavia.com/influx/scenario/1.0.0")]
[LocalizableDisplayName(typeof(UserScenarioResourceUI), nameof(UserScenarioResourceUI.UserSimulationTemplate))]
public class UserScenarioTemplate : InfluxEntity
{
    /// <summary>
    /// Defaults are a 5-minute model step, 1-hour expiration, 7-day retention, zero hindcast and
    /// 7-day forecast. Every collection starts empty.
    /// </summary>
    public UserScenarioTemplate()
        : base()
    {
        ModelTimeStep = TimeSpan.FromMinutes(5);
        ExpirationDuration = TimeSpan.FromHours(1);
        RetentionDuration = TimeSpan.FromDays(7);

        ComputeModelsCollection = new EntityCollection<EntityBase>();
        InitializationModelsCollection = new EntityCollection<EntityBase>();
        EditFormsCollection = new EntityCollection<DataEditForm>();
        ReportsCollection = new EntityCollection<ReportBase>();
        TimeSeriesGroupCollection = new EntityCollection<TimeSeriesGroup>();
        TimeSeriesCollection = new EntityCollection<ScalarTimeSeries>();
        HindcastHorizon = TimeSpan.Zero;
        ForecastHorizon = TimeSpan.FromDays(7);
        ScenariosToIgnoreForComparisonCollection = new EntityCollection<MultiScenarioEntity>();
    }

    /// <summary>
    /// Each public list returns the Collection of its private persisted property. Editing the list,
    /// for example adding a group, therefore changes what is persisted.
    /// </summary>
    public IList<TimeSeriesGroup> TimeSeriesGroup => TimeSeriesGroupCollection.Collection;

    public IList<ScalarTimeSeries> TimeSeries => TimeSeriesCollection.Collection;

    public IList<DataEditForm> EditForms => EditFormsCollection.Collection;

    public IList<ReportBase> Reports => ReportsCollection.Collection;

    public IList<EntityBase> InitializationModels => InitializationModelsCollection.Collection;

    public IList<EntityBase> ComputeModels => ComputeModelsCollection.Collection;
    public IList<MultiScenarioEntity> ScenariosToIgnoreForComparison => ScenariosToIgnoreForComparisonCollection.Collection;

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(UserScenarioResourceUI), nameof(UserScenarioResourceUI.HindcastHorizon))]
    [PositiveValue(true)]
    public TimeSpan HindcastHorizon { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(UserScenarioResourceUI), nameof(UserScenarioResourceUI.ForecastHorizon))]
    [PositiveValue(true)]
    public TimeSpan ForecastHorizon { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(UserScenarioResourceUI), nameof(UserScenarioResourceUI.ModelTimeStep))]
    [PositiveValue(false)]
    public TimeSpan ModelTimeStep { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(UserScenarioResourceUI), nameof(UserScenarioResourceUI.ExpirationDuration))]
    [PositiveValue(false)]
    public TimeSpan ExpirationDuration { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(UserScenarioResourceUI), nameof(UserScenarioResourceUI.RetentionDuration))]
    [PositiveValue(false)]
    public TimeSpan RetentionDuration { get; set; }

    /// <summary>
    /// Each private collection is serialized under the name of its public list accessor, so
    /// TimeSeriesGroupCollection is stored as TimeSeriesGroup. Renaming a public accessor changes
    /// the stored member name.
    /// </summary>
    [DataMember(Name = nameof(TimeSeriesGroup))]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(ScenarioResourceUI), nameof(ScenarioResourceUI.TimeSeriesGroup))]
    private EntityCollection<TimeSeriesGroup> TimeSeriesGroupCollection { get; set; }

    [DataMember(Name = nameof(TimeSeries))]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(ScenarioResourceUI), nameof(ScenarioResourceUI.TimeSeries))]
    private EntityCollection<ScalarTimeSeries> TimeSeriesCollection { get; set; }

    [DataMember(Name = nameof(EditForms))]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(UserScenarioResourceUI), nameof(UserScenarioResourceUI.EditForms))]
    private EntityCollection<DataEditForm> EditFormsCollection { get; set; }

    [DataMember(Name = nameof(Reports))]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(UserScenarioResourceUI), nameof(UserScenarioResourceUI.Reports))]
    private EntityCollection<ReportBase> ReportsCollection { get; set; }

    [DataMember(Name = nameof(InitializationModels))]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(UserScenarioResourceUI), nameof(UserScenarioResourceUI.InitializationModels))]
    private EntityCollection<EntityBase> InitializationModelsCollection { get; set; }

    [DataMember(Name = nameof(ComputeModels))]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(UserScenarioResourceUI), nameof(UserScenarioResourceUI.ComputeModels))]
    private EntityCollection<EntityBase> ComputeModelsCollection { get; set; }

    [DataMember(Name = nameof(ScenariosToIgnoreForComparison))]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(ScenarioResourceUI), nameof(ScenarioResourceUI.ScenariosToIgnoreForComparison))]
    private EntityCollection<MultiScenarioEntity> ScenariosToIgnoreForComparisonCollection { get; set; }

    /// <summary>
    /// The constructor sets no value here, so a template created in code starts with false.
    /// </summary>
    [DataMember(Name = nameof(ExtendDataWhenApplyingScenario))]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(UserScenarioResourceUI), nameof(UserScenarioResourceUI.ExtendDataWhenApplyingScenario))]
    public bool ExtendDataWhenApplyingScenario { get; set; }

    /// <summary>
    /// Group-based series are added first, followed by series from edit forms. Distinct then drops
    /// entries that compare equal, so a series that is listed directly and also appears on a form
    /// is returned once.
    /// </summary>
    public IReadOnlyList<TimeSeriesBase> GetTimeSeriesToCopy()
    {
        List<TimeSeriesBase> timeSeries = [];
        timeSeries.AddRange(GetGroupTimeSeries());
        timeSeries.AddRange(GetEditableTimeSeries());
        return timeSeries.Distinct().ToList();
    }

    public IReadOnlyList<TimeSeriesBase> GetGroupTimeSeries()
    {
        List<TimeSeriesBase> timeSeries = [];
        // Null entries in the direct list are skipped. Series taken from groups on the next line
        // are added without this filter.
        timeSeries.AddRange(
            TimeSeries
                .Where(ts => ts is not null)
                .ToList());
        timeSeries.AddRange(TimeSeriesGroup.GetTimeSeries());
        return timeSeries.Distinct().ToList();
    }

    public IReadOnlyList<TimeSeriesBase> GetEditableTimeSeries()
    {
        // Series referenced by edit forms come from the GetSeriesForScenarioCopy extension and are
        // de-duplicated here, separately from GetTimeSeriesToCopy.
        return EditForms
            .GetSeriesForScenarioCopy()
            .Distinct()
            .ToList();
    }

    /// <summary>
    /// Base validation runs first. Problems are then recorded as errors on the context rather than
    /// thrown, so every invalid model is reported in one pass before the edit-form duplicate check.
    /// </summary>
    protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
    {
        base.OnValidate(context);

        foreach (EntityBase computeModel in ComputeModels)
        {
            // A model passes if it is either an ITask or a RunConfigurationBase. A
            // RunConfigurationBase that is not an ITask is accepted, and anything else gets an
            // EntityMustBeRunnable error naming it.
            if (computeModel is not ITask && computeModel is not RunConfigurationBase)
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, StringHelper.FormatCurrentCulture(ScenarioResourceUI.EntityMustBeRunnable, computeModel.Name)));
            }
        }

        foreach (EntityBase initializationModel in InitializationModels)
        {
            // The same runnable rule and error message apply to initialization models.
            if (initializationModel is not ITask && initializationModel is not RunConfigurationBase)
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, StringHelper.FormatCurrentCulture(ScenarioResourceUI.EntityMustBeRunnable, initializationModel.Name)));
            }
        }

        AddErrorsWhenDuplicateOnEntityForms(context, EditForms);
    }

    private void AddErrorsWhenDuplicateOnEntityForms(IConfigurationVersionObjectValidationContext context, IEnumerable<DataEditForm> entityGroupsForms)
    {
        // The available series are the direct list plus every group's series, flattened. Unlike
        // GetGroupTimeSeries, this list is neither null-filtered nor de-duplicated before it is
        // passed to EntitiesValidationHelper.
        List<ScalarTimeSeries> availableTimeSeries = [];
        availableTimeSeries.AddRange(TimeSeries);
        availableTimeSeries.AddRange(TimeSeriesGroup.SelectMany(group => group.TimeSeries));
        EntitiesValidationHelper.AddErrorsWhenDuplicateOnEntityForms(entityGroupsForms, availableTimeSeries, context);
    }
}
