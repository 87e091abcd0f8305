using System;
using System.Collections.Generic;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Scenario.UserScenario;

/// <summary>
/// A read-only context object that holds all context information for applying a preset to user scenario run output.
///
/// See <see cref="ApplyPresetRunOutputOperations.DetermineApplyPresetContext(FendaVia.Em2s.Core.Context.AppContext,System.DateTime,System.Collections.Generic.List{FendaVia.Em2s.TimeSeries.TimeSeriesT{System.DateTime,System.Nullable{System.Double}}}?,System.Collections.Generic.List{System.Int32}?)"/> for how these values are determined.
///
/// See <see cref="ApplyPresetRunOutputOperations.ApplyPresetRunOutput(FendaVia.Em2s.Core.Context.AppContext,FendaVia.Influx.Scenario.UserScenario.ApplyPresetContext,FendaVia.Influx.Scenario.UserScenario.ApplyPresetDirection)"/> for how they are applied.
/// </summary>
public record ApplyPresetContext
{
    /// <summary>
    /// The Id of the preset to apply
    /// </summary>
    internal int PresetId { get; init; }

    /// <summary>
    /// The Id of the user simulation where the preset is to be applied
    /// </summary>
    internal int UserSimulationId { get; init; }

    /// <summary>
    /// The simulation time of the current preset
    /// </summary>
    internal DateTime PresetSimulationTime { get; init; }

    /// <summary>
    /// A list of timeseries that need to be cleaned before we can apply the preset.
    /// </summary>
    internal IReadOnlyList<TimeSeriesBase> SeriesToClean { get; init; }

    /// <summary>
    /// A list of timeseries that we need to apply the preset on.
    /// </summary>
    internal IReadOnlyList<TimeSeriesBase> SeriesToApplyOn { get; init; }

    /// <summary>
    /// The preset template's hindcast horizon
    /// </summary>
    internal TimeSpan PresetTemplateHindcastHorizon { get; init; }

    /// <summary>
    /// The preset template's forecast horizon
    /// </summary>
    internal TimeSpan PresetTemplateForecastHorizon { get; init; }

    /// <summary>
    /// The user template's hindcast horizon
    /// </summary>
    internal TimeSpan UserScenarioTemplateHindcastHorizon { get; init; }

    /// <summary>
    /// The user template's forecast horizon
    /// </summary>
    internal TimeSpan UserScenarioTemplateForecastHorizon { get; init; }

    /// <summary>
    /// The start time of a user scenario simulation within which we can apply the copy from preset operation.
    /// </summary>
    internal DateTime UserScenarioSimulationTime { get; init; }

    /// <summary>
    /// The start time to copy from in the preset run output simulation
    /// </summary>
    internal DateTime PresetCopyStartTime { get; init; }
}
