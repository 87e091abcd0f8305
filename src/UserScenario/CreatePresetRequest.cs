using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Scenario.UserScenario
{
    /// <summary>
    /// Asks to create a preset from the user scenario SimulationId.
    /// </summary>
    public record CreatePresetRequest
    {
        [Required, DataMember]
        public string Name { get; init; }

        [Required, DataMember]
        public int SimulationId { get; init; }
    }
}
