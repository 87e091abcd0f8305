/*
 * Describes one scenario column; as a record it compares by value, so columns with equal fields
 * are equal.
 */
namespace FendaVia.Influx.Scenario.Services.Models;

public sealed record ScenarioColumnDefinition
{
    public int Id { get; init; }

    public string Name { get; init; }

    /// <summary>
    /// Only property still settable after construction.
    /// </summary>
    public bool IsReadOnly { get; set; }

    public int? SimulationId { get; init; }

    public ScenarioColumnType ScenarioColumnType { get; init; }
}
