/*
 * Identifies a scenario form by its Guid Id, together with a Name.
 */
using System;

namespace FendaVia.Influx.Scenario.Services.Models;

public sealed record ScenarioForm
{
    public Guid Id { get; init; }
    public string Name { get; init; }
}
