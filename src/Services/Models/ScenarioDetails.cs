/*
 * Extends ScenarioBase with display settings, column definitions, a time context and forms.
 */
using System.Collections.Generic;

namespace FendaVia.Influx.Scenario.Services.Models;

public sealed record ScenarioDetails : ScenarioBase
{
    public ScenarioDisplaySettings DisplaySettings { get; init; }

    /// <summary>
    /// Empty by default; record equality compares this list by reference, not by its contents.
    /// </summary>
    public IReadOnlyList<ScenarioColumnDefinition> ColumnsDefinition { get; init; } = [];

    public ScenarioTimeContext TimeContext { get; init; }

    public IReadOnlyList<ScenarioForm> Forms { get; init; } = [];
}
