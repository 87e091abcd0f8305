/*
 * Builds the default visibility flags for each kind of scenario screen. Each call returns a new
 * instance, so a caller can change its copy without affecting others, and filters are shown for
 * every kind.
 */
namespace FendaVia.Influx.Scenario.Services.Models;

internal static class ScenarioDisplaySettingsHelpers
{
    /// <summary>
    /// User scenarios are the only kind here with simulate and both preset actions enabled.
    /// </summary>
    internal static ScenarioDisplaySettings CreateDefaultDisplaySettingsForUserScenario()
    {
        return new ScenarioDisplaySettings()
        {
            ShowFilters = true,
            ShowCreatePresets = true,
            ShowApplyPresets = true,
            ShowSimulate = true,
            ShowSave = true
        };
    }

    /// <summary>
    /// Multi-scenarios get the same flags as operational scenarios: filters and save only.
    /// </summary>
    internal static ScenarioDisplaySettings CreateDefaultDisplaySettingsForMultiScenario()
    {
        return new ScenarioDisplaySettings()
        {
            ShowFilters = true,
            ShowCreatePresets = false,
            ShowApplyPresets = false,
            ShowSimulate = false,
            ShowSave = true
        };
    }

    internal static ScenarioDisplaySettings CreateDefaultDisplaySettingsForOperationalScenario()
    {
        return new ScenarioDisplaySettings()
        {
            ShowFilters = true,
            ShowCreatePresets = false,
            ShowApplyPresets = false,
            ShowSimulate = false,
            ShowSave = true
        };
    }

    /// <summary>
    /// Presets also hide save, which leaves filters as the only option shown.
    /// </summary>
    internal static ScenarioDisplaySettings CreateDefaultDisplaySettingsForPreset()
    {
        return new ScenarioDisplaySettings()
        {
            ShowFilters = true,
            ShowCreatePresets = false,
            ShowApplyPresets = false,
            ShowSimulate = false,
            ShowSave = false
        };
    }
}
