using System.Runtime.Serialization;

using FendaVia.Influx.Execution.TasksManagement;

namespace FendaVia.Influx.Scenario.MultiScenario.Rainfall.Execution;

/// <summary>
/// Represents the user parameters for a user-defined rainfall run.
/// </summary>
[DataContract(Namespace = "http://schemas.fendavia.com/influx/scenario/1.0.0")]
public class RainfallUserRunUserParameters : TaskUserParameters
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RainfallUserRunUserParameters"/> class.
    /// </summary>
    public RainfallUserRunUserParameters()
    {
    }

    /// <summary>
    /// The start time of the user defined rainfall scenario
    /// </summary>
    [DataMember]
    public DateTime StartTime { get; set; }

    /// <summary>
    /// The end time of the user defined rainfall scenario
    /// </summary>
    [DataMember]
    public DateTime EndTime { get; set; }
}
