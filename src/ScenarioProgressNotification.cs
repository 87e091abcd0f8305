/*
 * A scenario notification carrying task infos. The constructor copies the sequence to an array, so
 * later changes to the source are not reflected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Scenario;

[DataContract(Namespace = "http://schemas.fendavia.com/influx/scenario/1.0.0")]
public class ScenarioProgressNotification : Notification
{
	public ScenarioProgressNotification(IEnumerable<ScenarioTaskInfo> tasks)
	{
		Tasks = tasks.ToArray();
	}

	[DataMember(Name = "tasks")]
	public ScenarioTaskInfo[] Tasks { get; set; }
}
