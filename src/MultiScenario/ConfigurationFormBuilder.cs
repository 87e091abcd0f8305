/*
 * Registers form metadata for four configuration entity types with the metadata service, covering
 * which properties each form shows, which it marks required, and which it hides. Each ForType call
 * opens its own fluent chain, and the properties shown between a BeginGroup and its matching
 * EndGroup belong to that resource-labelled section.
 */
using FendaVia.Em2s;
using Lordetro.Em2s.Configuration.Services;
using FendaVia.Influx.Scenario.MultiScenario.Rainfall;
using FendaVia.Influx.Scenario.MultiScenario.Rainfall.Entities;
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Influx.Scenario.MultiScenario;

[ExcludeFromCodeCoverage]
public sealed class ConfigurationFormBuilder : IFormMetadataBuilder
{
    public void Configure(IFormMetadataService metadataService)
    {
        ValidationHelper.IsNotNull(metadataService);

        // Scenario flags and type come first as required, then time series and model settings in
        // two separate groups.
        metadataService.ForType<ScenarioEntity>()
           .ShowRequired(e => e.IsDefaultScenario)
           .ShowRequired(e => e.HideScenario)
           .ShowRequired(e => e.AlwaysDisplayed)
           .ShowRequired(e => e.ScenarioType)
           .BeginGroup(ScenarioResourceUI.TransferableConfiguration)
           .Show(e => e.TimeSeries)
           .Show(e => e.TimeSeriesGroup)
           .EndGroup()
           .BeginGroup(ScenarioResourceUI.ModelConfigurationGroup)
           .Show(e => e.ModelConfigurations)
           .Show(e => e.ComputeModels)
           .EndGroup()
           .Show(e => e.EditForms)
           .Show(e => e.ScenariosToIgnoreForComparison);

        metadataService.ForType<RainfallSourceInput>()
            .ShowRequired(e => e.RainfallInput)
            .Show(e => e.Condition);

        metadataService.ForType<RainfallExecutionConfiguration>()
            .ShowRequired(e => e.Inputs)
            .Show(e => e.RawRainForecast)
            .BeginGroup(RainfallResources.TimeSection)
            .Show(e => e.InfluxScheduler)
            .Show(e => e.Hindcast)
            .Show(e => e.Timeout)
            .Show(e => e.SpinupDuration)
            .Show(e => e.RunHistoryToKeep)
            .EndGroup()
            .Hide(e => e.Forecast);

        metadataService.ForType<SubScenario>()
            .Show(e => e.ModelsToExecute);
    }
}
