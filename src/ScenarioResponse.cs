namespace FendaVia.Influx.Scenario
{
    /// <summary>
    /// A multi-scenario with the simulation that runs it and what the current user may do with it.
    /// </summary>
    public record ScenarioResponse : ScenarioResponseBase
    {
        public int SimulationId { get; init; }
        public bool CanManage { get; init; }
        public bool CanApply { get; init; }
    }
}
