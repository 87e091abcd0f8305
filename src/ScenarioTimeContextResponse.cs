namespace FendaVia.Influx.Scenario
{
    public record ScenarioTimeContextResponse
    {
        public TimeSpan HindcastHorizon { get; init; }
        /// <summary>
        /// Null when the scenario has no forecast horizon.
        /// </summary>
        public TimeSpan? ForecastHorizon { get; init; }
    }
}
