// Stand-in for the host platform: client notifications and a manager that keeps what was notified.
using System.Runtime.Serialization;

namespace FendaVia.Influx.Execution
{
    /// <summary>Base of the notifications pushed to a client notification thread.</summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/execution/1.0.0")]
    public class Notification
    {
    }

    public interface INotificationManager
    {
        void Notify(string threadName, Notification notification);
    }

    /// <summary>One notification pushed to a thread.</summary>
    public sealed record NotificationRecord(DateTime Time, string ThreadName, Notification Notification);

    /// <summary>Keeps every notification, in order.</summary>
    public class NotificationManager : INotificationManager
    {
        private readonly List<NotificationRecord> notifications = new();

        /// <summary>What was notified so far (a copy).</summary>
        public IReadOnlyList<NotificationRecord> Notifications
        {
            get
            {
                lock (notifications)
                {
                    return notifications.ToList();
                }
            }
        }

        public void Notify(string threadName, Notification notification)
        {
            lock (notifications)
            {
                notifications.Add(new NotificationRecord(DateTime.UtcNow, threadName, notification));
            }
        }
    }
}
