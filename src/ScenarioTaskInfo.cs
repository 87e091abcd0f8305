/*
 * Data-contract record describing one scenario task for serialization: simulation ID, description,
 * forecast time, type, running and completed flags, plus optional progress.
 */
using System.Runtime.Serialization;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Scenario;

[DataContract(Namespace = "http://schemas.fendavia.com/influx/scenario/1.0.0")]
public record ScenarioTaskInfo
{
    /// <summary>
    /// ID of the simulation entity.
    /// </summary>
    [DataMember]
    public required int SimulationId { get; init; }

    /// <summary>
    /// The description of the task.
    /// </summary>
    [DataMember]
    public required string TaskDescription { get; init; }

    [DataMember]
    public required DateTime ForecastTime { get; init; }

    [DataMember]
    public required bool IsRunning { get; init; }

    /// <summary>
    /// The only optional member and the only one settable after construction, so progress can be
    /// null or updated later.
    /// </summary>
    [DataMember]
    public TaskProgress? Progress { get; set; }

    [DataMember]
    public required string Type { get; init; }

    [DataMember]
    public required bool IsCompleted { get; init; }
}
