/*
 * Status shown for a user scenario: display label, criticality text and the raw status flags.
 */
using FendaVia.Influx.Simulation;

namespace FendaVia.Influx.Scenario
{
    public sealed record UserScenarioStatusResponse
    {
        public string Label { get; init; }

        /// <summary>
        /// Warning/Error/Default
        /// </summary>
        public string Criticality { get; init; }

        public InfluxUserSimulationStatus Status { get; init; }
    }
}
