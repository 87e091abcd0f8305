/*
 * Five init-only flags that stay false unless set, one for each scenario action: simulate, create
 * presets, apply presets, filters, save.
 */
namespace FendaVia.Influx.Scenario.Services.Models;

public sealed record ScenarioDisplaySettings
{
    public bool ShowSimulate { get; init; }

    public bool ShowCreatePresets { get; init; }

    public bool ShowApplyPresets { get; init; }

    public bool ShowFilters { get; init; }

    public bool ShowSave { get; init; }
}
