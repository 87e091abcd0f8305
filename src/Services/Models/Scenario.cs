/*
 * Adds a simulation id and permission flags to the shared scenario fields.
 */
namespace FendaVia.Influx.Scenario.Services.Models
{
    public sealed record Scenario : ScenarioBase
    {
        public int SimulationId { get; set; }

        public bool CanManage { get; set; }

        public bool CanApply { get; init; }
    }
}
