/*
 * Abstract record carrying the init-only name, description and Guid id that scenarios share.
 */
using System;

namespace FendaVia.Influx.Scenario.Services.Models
{
    public abstract record ScenarioBase
    {
        public string Name { get; init; }

        public string Description { get; init; }

        public Guid Id { get; init; }
    }
}
