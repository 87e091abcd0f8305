using System.Runtime.Serialization;

using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Scenario;

/// <summary>
/// Represents the type of preset task action to generate or apply
/// </summary>
[DataContract(Namespace = "http://schemas.fendavia.com/influx/scenario/1.0.0")]
public enum PresetTaskActionType
{
    /// <summary>
    /// Represents creating a task
    /// </summary>
    [EnumMember]
    Create,

    /// <summary>
    /// Represents applying a task
    /// </summary>
    [EnumMember]
    Apply
}
