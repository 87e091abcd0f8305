/*
 * Holds the settings for a rainfall model run and connects them to the run framework: the
 * configuration creates the RainfallModelTask that executes it and reads its output time series
 * from its parent model. Validation runs in two stages: one requires at least one source input,
 * and the other rejects configuration versions where inputs share a name. Inputs are exposed as a
 * list over a private entity collection, which is serialized and persisted under the name Inputs.
 */
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Entities.Models;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Scenario.MultiScenario.Rainfall.Execution;

using static FendaVia.Em2s.ValidationContextExtensions;

namespace FendaVia.Influx.Scenario.MultiScenario.Rainfall.Entities;

[DataContract(Namespace = "http://schemas.fendavia.com/influx/scenario/1.0.0")]
[LocalizableDisplayName(typeof(RainfallResources), nameof(RainfallResources.RainfallExecutionConfiguration))]
public class RainfallExecutionConfiguration : RunConfigurationBase
{
    /// <summary>
    /// Defaults for a new configuration are a 5-minute scheduler period, 6 hours of spin-up, 1 hour
    /// of raw rain forecast, no inputs and a static forecast horizon. Both durations satisfy their
    /// non-zero PositiveValue rules.
    /// </summary>
    public RainfallExecutionConfiguration()
    {
        InfluxScheduler = new InfluxSchedulerConfiguration
        {
            Period = new PeriodSpan(5, PeriodSpanUnit.Minutes)
        };

        SpinupDuration = TimeSpan.FromHours(6);
        RawRainForecast = TimeSpan.FromHours(1);
        InputsCollection = new EntityCollection<RainfallSourceInput>();
        Forecast = new ModelStaticForecastHorizon();
    }

    /// <summary>
    /// Gets or sets a value indicating the spin up duration
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [PositiveValue(allowZero: false)]
    [LocalizableDisplayName(typeof(RainfallResources), nameof(RainfallResources.SpinupDuration))]
    public TimeSpan SpinupDuration { get; set; }

    /// <summary>
    /// The duration of the raw rain forecast
    /// </summary>
    [LocalizableDisplayName(typeof(RainfallResources), nameof(RainfallResources.RawRainForecast))]
    [DataMember]
    [ConfigurationPersistable]
    [PositiveValue(allowZero: false)]
    public TimeSpan RawRainForecast { get; set; }

    /// <summary>
    /// Gets the collection of rainfall source inputs for the scenario object.
    /// </summary>
    public IList<RainfallSourceInput> Inputs => InputsCollection.Collection;

    /// <summary>
    /// Gets or sets the collection of rainfall source input entities.
    /// </summary>
    [DataMember(Name = nameof(Inputs))]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(RainfallResources), nameof(RainfallResources.RainfallSourceInputs))]
    private EntityCollection<RainfallSourceInput> InputsCollection { get; set; }

    public override ITaskWithRunConfiguration CreateAssociatedTask()
    {
        return new RainfallModelTask(this);
    }

    public override IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(IExecutionEntityStore entityStore)
    {
        // Only a parent of type Model supplies outputs; otherwise an empty list is returned.
        if (Parent is Model model)
        {
            return model.GetOutputTimeSeries(entityStore);
        }

        return new List<ITimeSeriesBase>();
    }

    protected override void OnValidate(IObjectValidationContext context)
    {
        base.OnValidate(context);

        if (Inputs.Count == 0)
        {
            context.AddError(RainfallResources.AtLeastOneSourceRequired);
        }
    }

    protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
    {
        base.OnValidate(context);

        // Input names are compared with default string equality, so case matters. For example,
        // inputs named A, B, A give one error, on the third; A, A, A give two.
        var inputNames = new List<string>();

        foreach (RainfallSourceInput item in Inputs)
        {
            // Null entries and inputs without a name are skipped, so they never count as
            // duplicates.
            if (string.IsNullOrEmpty(item?.RainfallInput?.Name))
            {
                continue;
            }

            if (inputNames.Contains(item.RainfallInput.Name))
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Blocking, StringHelper.FormatCurrentUICulture(RainfallResources.ErrorSeveralInputsWithSameName, item.RainfallInput.Name)));
            }
            else
            {
                inputNames.Add(item.RainfallInput.Name);
            }
        }
    }
}
