/*
 * Response shape of a scenario form: its id and name.
 */
namespace FendaVia.Influx.Scenario
{
    public record ScenarioFormResponse
    {
        public Guid Id { get; init; }
        public string Name { get; init; }
    }
}
