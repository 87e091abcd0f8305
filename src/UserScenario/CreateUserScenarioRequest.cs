using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Scenario.UserScenario
{
    /// <summary>
    /// Asks to create a user scenario from a template, optionally copying another scenario's data.
    /// </summary>
    public record CreateUserScenarioRequest
    {
        [Required, DataMember]
        public string Name { get; init; }

        [DataMember]
        public string? Description { get; init; }

        [Required, DataMember]
        public Guid TemplateId { get; init; }

        [DataMember]
        public int? SimulationIdToCopy { get; init; }
    }
}
