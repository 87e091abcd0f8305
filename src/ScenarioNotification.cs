/*
 * A notification type for scenarios, with a fixed thread-name constant.
 */
using System.Runtime.Serialization;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Scenario;

[DataContract(Namespace = "http://schemas.fendavia.com/influx/scenario/1.0.0")]
public class ScenarioNotification : Notification
{
	public const string NotificationThreadName = "Scenarios";
}
