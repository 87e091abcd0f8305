/*
 * Identifier and display name of one report attached to a scenario template.
 */
using System;

namespace FendaVia.Influx.Scenario
{
    public sealed record UserScenarioReportResponse
    {
        public Guid Id { get; init; }
        public string Name { get; init; }
    }
}
