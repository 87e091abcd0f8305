/*
 * Request body for applying a preset: the source simulation id, the forms to apply, and the time
 * from which copying starts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Scenario.UserScenario
{
    public record ApplyPresetRequest
    {
        [Required, DataMember]
        public int PresetSimulationId { get; init; }

        [Required, DataMember]
        public IReadOnlyList<Guid> FormsToApply { get; init; }

        [Required, DataMember]
        public DateTime StartCopyTime { get; init; }
    }
}
