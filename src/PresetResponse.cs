/*
 * API response shape of a preset: id, optional name, user, template id and name, forecast time,
 * and a manage flag.
 */
namespace FendaVia.Influx.Scenario
{
    public record PresetResponse
    {
        public int Id { get; init; }
        public string? Name { get; init; }
        public string UserName { get; init; }
        public Guid TemplateId { get; init; }
        public string UserScenarioTemplateName { get; init; }
        public DateTime ForecastTime { get; init; }
        public bool CanManage { get; init; }
    }
}
