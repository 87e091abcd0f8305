/*
 * Immutable response record describing one scenario column: its id, name, read-only flag, column
 * type and an optional simulation id.
 */
using FendaVia.Influx.Scenario.Services.Models;
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Influx.Scenario
{
    [ExcludeFromCodeCoverage]
    public sealed record ScenarioColumnDefinitionResponse
    {
        public int Id { get; init; }
        public string Name { get; init; }
        public bool IsReadOnly { get; init; }
        /// <summary>
        /// Nullable, so callers must handle a definition that carries no simulation id.
        /// </summary>
        public int? SimulationId { get; init; }
        public ScenarioColumnType ScenarioColumnType { get; init; }
    }
}
