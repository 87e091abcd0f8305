/*
 * Response flags telling a client which scenario controls to show: filters, presets, simulate and
 * save.
 */
namespace FendaVia.Influx.Scenario
{
    public record ScenarioDisplaySettingsResponse
    {
        public bool ShowFilters { get; init; }
        public bool ShowCreatePresets { get; init; }
        public bool ShowApplyPresets { get; init; }
        public bool ShowSimulate { get; init; }
        public bool ShowSave { get; init; }
    }
}
