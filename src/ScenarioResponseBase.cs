namespace FendaVia.Influx.Scenario
{
    /// <summary>
    /// Identity of a scenario in API responses.
    /// </summary>
    public record ScenarioResponseBase
    {
        public Guid Id { get; init; }
        public string Name { get; init; }
        public string Description { get; init; }
    }
}
