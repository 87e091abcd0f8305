// Stand-in for the host platform: registered periodic tasks, run on their scheduler period and on demand.
using FendaVia.Em2s;
using FendaVia.Influx.Entities.Models;
using FendaVia.Influx.Execution.TasksManagement;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace FendaVia.Influx.Execution
{
    /// <summary>How a registered task is scheduled.</summary>
    public class TaskConfiguration
    {
        public TaskConfiguration(InfluxSchedulerConfiguration scheduler)
        {
            Scheduler = scheduler;
        }

        public InfluxSchedulerConfiguration Scheduler { get; }
        public bool RunImmediatelyAfterStartup { get; set; }
        public bool AllowConcurrentExecution { get; set; }
        public bool SkipNonExecutedPeriodicActions { get; set; }
    }

    public interface ITaskRegistrationService
    {
        void RegisterTask(string name, ITask task, TaskConfiguration configuration);
    }

    /// <summary>
    /// Keeps each task with its configuration and runs it every Scheduler.Period.TimeSpan on a background timer
    /// (first run after one period, or at once when RunImmediatelyAfterStartup), and on demand with RunNowAsync.
    /// A run goes through the registered ITaskRunnerLauncher when there is one, else calls Execute directly.
    /// Without AllowConcurrentExecution a tick that finds the task still running is skipped.
    /// </summary>
    public sealed class TaskRegistrationService : ITaskRegistrationService, IDisposable
    {
        private readonly System.IServiceProvider services;
        private readonly ILogger<TaskRegistrationService> logger;
        private readonly Dictionary<string, RegisteredTask> tasks = new();
        private readonly CancellationTokenSource stopping = new();

        public TaskRegistrationService(System.IServiceProvider services, ILogger<TaskRegistrationService> logger)
        {
            this.services = services;
            this.logger = logger;
        }

        /// <summary>The registered tasks by name.</summary>
        public IReadOnlyDictionary<string, RegisteredTask> Tasks
        {
            get
            {
                lock (tasks)
                {
                    return new Dictionary<string, RegisteredTask>(tasks);
                }
            }
        }

        public void RegisterTask(string name, ITask task, TaskConfiguration configuration)
        {
            var registered = new RegisteredTask(name, task, configuration);
            lock (tasks)
            {
                if (!tasks.TryAdd(name, registered))
                {
                    throw new InvalidOperationException($"A task named '{name}' is already registered.");
                }
            }

            var period = configuration.Scheduler.Period.TimeSpan;
            if (period > TimeSpan.Zero)
            {
                var dueTime = configuration.RunImmediatelyAfterStartup ? TimeSpan.Zero : period;
                registered.Timer = new Timer(state => _ = RunScheduledAsync(registered), null, dueTime, period);
            }

            logger.LogInformation("Task '{Name}' registered, period {Period}", name, period);
        }

        /// <summary>Runs the named task now and completes when it ends (parameters null = as a scheduled run).</summary>
        public Task RunNowAsync(string name, TaskUserParameters? parameters = null)
        {
            RegisteredTask registered;
            lock (tasks)
            {
                registered = tasks.TryGetValue(name, out var found) ? found : throw new KeyNotFoundException($"No task named '{name}'.");
            }

            return RunAsync(registered, parameters);
        }

        public void Dispose()
        {
            stopping.Cancel();
            lock (tasks)
            {
                foreach (var task in tasks.Values)
                {
                    task.Timer?.Dispose();
                }
            }
        }

        private async Task RunScheduledAsync(RegisteredTask registered)
        {
            if (!registered.Configuration.AllowConcurrentExecution && registered.Running > 0)
            {
                return;
            }

            try
            {
                await RunAsync(registered, null).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Scheduled run of task '{Name}' failed", registered.Name);
            }
        }

        private async Task RunAsync(RegisteredTask registered, TaskUserParameters? parameters)
        {
            Interlocked.Increment(ref registered.Running);
            try
            {
                var context = new TaskExecutionContext(services.GetRequiredService<IExecutionEntityStore>(), stopping.Token, parameters, false,
                    new TaskProgress(), DateTime.UtcNow, new List<ITaskTrigger>());
                var launcher = services.GetService<ITaskRunnerLauncher>();
                if (launcher is null)
                {
                    await Task.Run(() => registered.Task.Execute(context)).ConfigureAwait(false);
                }
                else
                {
                    await launcher.RunTaskAsync(registered.Task, context, stopping.Token).ConfigureAwait(false);
                }

                registered.RunCount++;
            }
            finally
            {
                Interlocked.Decrement(ref registered.Running);
            }
        }

        /// <summary>A registered task with its configuration and run history.</summary>
        public sealed class RegisteredTask
        {
            internal int Running;

            internal RegisteredTask(string name, ITask task, TaskConfiguration configuration)
            {
                Name = name;
                Task = task;
                Configuration = configuration;
            }

            public string Name { get; }
            public ITask Task { get; }
            public TaskConfiguration Configuration { get; }

            /// <summary>Runs that ended without an exception.</summary>
            public int RunCount { get; internal set; }

            internal Timer? Timer { get; set; }
        }
    }
}
