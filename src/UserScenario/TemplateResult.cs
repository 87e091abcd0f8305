/*
 * Holds a template's Id, Name and Description, copied from an IEntityBase when constructed and
 * read-only afterwards.
 */
using FendaVia.Em2s;

namespace FendaVia.Influx.Scenario.UserScenario

{
    public class TemplateResult
    {
        public TemplateResult(IEntityBase entity)
        {
            Id = entity.Id;
            Name = entity.Name;
            Description = entity.Description;
        }

        public Guid Id { get; }
        public string Name { get; }
        public string Description { get; }
    }
}
