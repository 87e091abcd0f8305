// Stand-in for the host platform: the progress of a running task, with weighted sub-tasks.
using System.Runtime.Serialization;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Progress of a task in percent. A sub-task report moves its parent to the weighted average of its sub-tasks;
    /// ProgressChanged is raised on the reporting progress and on each of its ancestors, on every report.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/execution/1.0.0")]
    public class TaskProgress
    {
        private TaskProgress? parent;

        public TaskProgress()
        {
        }

        private TaskProgress(TaskProgress parent, string name, int weight)
        {
            this.parent = parent;
            Name = name;
            Weight = weight;
        }

        public event EventHandler? ProgressChanged;

        [DataMember]
        public string? Name { get; private set; }

        [DataMember]
        public int Weight { get; private set; } = 1;

        [DataMember]
        public double Percent { get; private set; }

        [DataMember]
        public string? Message { get; private set; }

        [DataMember]
        public bool IsCompleted { get; private set; }

        [DataMember]
        public List<TaskProgress> SubTasks { get; private set; } = new();

        public TaskProgress CreateSubTask(string name, int weight)
        {
            var child = new TaskProgress(this, name, weight);
            lock (SubTasks)
            {
                SubTasks.Add(child);
            }

            return child;
        }

        public void ReportProgress(double percent, string? message = null)
        {
            Percent = percent;
            if (message is not null)
            {
                Message = message;
            }

            Changed();
        }

        public void ReportEnd()
        {
            Percent = 100;
            IsCompleted = true;
            Changed();
        }

        private void Changed()
        {
            ProgressChanged?.Invoke(this, EventArgs.Empty);
            parent?.SubTaskChanged();
        }

        private void SubTaskChanged()
        {
            lock (SubTasks)
            {
                var totalWeight = SubTasks.Sum(s => Math.Max(s.Weight, 0));
                if (totalWeight > 0)
                {
                    Percent = SubTasks.Sum(s => s.Percent * Math.Max(s.Weight, 0)) / totalWeight;
                }
            }

            Changed();
        }
    }
}
