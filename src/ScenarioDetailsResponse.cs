namespace FendaVia.Influx.Scenario
{
    /// <summary>
    /// A scenario's forms, display settings, columns and time context.
    /// </summary>
    public record ScenarioDetailsResponse : ScenarioResponseBase
    {
        public IReadOnlyList<ScenarioFormResponse> Forms { get; init; }
        public ScenarioDisplaySettingsResponse DisplaySettings { get; init; }
        public IReadOnlyList<ScenarioColumnDefinitionResponse> ColumnsDefinition { get; init; }
        public ScenarioTimeContextResponse TimeContext { get; init; }
    }
}
