/*
 * Defines the edit form for UserScenarioTemplate. A single Configure call passes a fluent chain to
 * the metadata service, naming the properties to show and nesting them in labelled groups. The
 * class has no fields, so nothing carries over between calls.
 */
using System.Diagnostics.CodeAnalysis;
using FendaVia.Em2s;
using Lordetro.Em2s.Configuration.Services;

namespace FendaVia.Influx.Scenario.UserScenario;

/// <summary>
/// ExcludeFromCodeCoverage keeps this declarative form definition out of code-coverage figures.
/// </summary>
[ExcludeFromCodeCoverage]
public sealed class ConfigurationFormBuilder : IFormMetadataBuilder
{

    /// <inheritdoc />
    public void Configure(IFormMetadataService metadataService)
    {
        // The argument is checked before it is used as the root of the chain.
        ValidationHelper.IsNotNull(metadataService);
        // Each BeginGroup needs a matching EndGroup. TimeSeriesToCopy opens inside
        // EditingAndCopyingData, so it becomes a subgroup of it. The last three Show calls come
        // after every group is closed, so they sit at the top level of the form.
        metadataService.ForType<UserScenarioTemplate>(AllFieldsBehavior.AllowListMode)
            .BeginGroup(UserScenarioResourceUI.ScenarioPeriods)
                .Show(e => e.HindcastHorizon)
                .Show(e => e.ForecastHorizon)
                .Show(e => e.ModelTimeStep)
            .EndGroup()
            .BeginGroup(UserScenarioResourceUI.ScenarioRetention)
                .Show(e => e.ExpirationDuration)
                .Show(e => e.RetentionDuration)                
                .EndGroup()
            .BeginGroup(UserScenarioResourceUI.Models)
                .Show(e => e.InitializationModels)
                .Show(e => e.ComputeModels)
            .EndGroup()
            .BeginGroup(UserScenarioResourceUI.EditingAndCopyingData)
                .Show(e => e.EditForms)
                .BeginGroup(UserScenarioResourceUI.TimeSeriesToCopy)
                    .Show(e => e.TimeSeries)
                    .Show(e => e.TimeSeriesGroup)
                .EndGroup()
            .EndGroup()
            .Show(e => e.ExtendDataWhenApplyingScenario)
            .Show(e => e.Reports)
            .Show(e => e.ScenariosToIgnoreForComparison)
            ;
    }
}
