/*
 * Pairs one rainfall input, marked required, with an optional rainfall condition. Both are
 * serialized and persisted with the configuration. RainfallExecutionConfiguration keeps a list of
 * these and flags any two whose RainfallInput shares a name.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Scenario.MultiScenario.Rainfall.Entities;

/// <summary>
/// Serialized in the same contract namespace as the rainfall execution configuration that contains
/// it.
/// </summary>
[DataContract(Namespace = "http://schemas.fendavia.com/influx/scenario/1.0.0")]
[LocalizableDisplayName(typeof(RainfallResources), nameof(RainfallResources.RainfallSourceInput))]
public class RainfallSourceInput : InfluxEntity
{
    /// <summary>
    /// The rainfall input associated to this source input
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(RainfallResources), nameof(RainfallResources.RainfallInput))]
    [Required]
    public RainfallInput RainfallInput { get; set; }

    /// <summary>
    /// The rainfall condition associated to this input
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(RainfallResources), nameof(RainfallResources.Condition))]
    public RainfallCondition Condition { get; set; }
}
