// Stand-in for the host platform: tasks, services and the task execution context.
using FendaVia.Em2s;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Execution.TasksManagement;
using FendaVia.Influx.OfflineSimulation;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.Execution
{
    /// <summary>A host service started and stopped by the runtime.</summary>
    public interface IService
    {
        void Start();
        void Stop();
    }

    public interface ITask
    {
        void Execute(IInfluxTaskExecutionContext context);
    }

    /// <summary>What made a task run.</summary>
    public interface ITaskTrigger
    {
    }

    public interface IInfluxTaskExecutionContext
    {
        IExecutionEntityStore EntityStore { get; }
        FendaVia.Em2s.IServiceProvider ServiceProvider { get; }
        CancellationToken CancellationToken { get; }
        TaskProgress Progress { get; }
        TaskUserParameters? Parameters { get; }
        DateTime CurrentTime { get; }
        IComputeDispatcherFactory ComputeDispatcherFactory { get; }
        IModelExecutionRepository ModelExecutionRepository { get; }
    }

    public interface ITaskRunnerLauncher
    {
        Task RunTaskAsync(ITask taskToExecute, IInfluxTaskExecutionContext executionContext, CancellationToken cancellationToken = default);
    }

    /// <summary>The context a task runs with; the host's services come from the running host (HostServices).</summary>
    public class TaskExecutionContext : IOfflineSimulationExecutionContext
    {
        public TaskExecutionContext(IExecutionEntityStore entityStore, CancellationToken cancellationToken, TaskUserParameters? parameters,
            bool isStartupTask, TaskProgress progress, DateTime currentTime, IEnumerable<ITaskTrigger> triggers)
        {
            EntityStore = entityStore;
            CancellationToken = cancellationToken;
            Parameters = parameters;
            IsStartupTask = isStartupTask;
            Progress = progress;
            CurrentTime = currentTime;
            ServiceProvider = new ServiceProviderAdapter(HostServices.Services);
            ComputeDispatcherFactory = HostServices.Get<IComputeDispatcherFactory>();
            ModelExecutionRepository = HostServices.Get<IModelExecutionRepository>();
        }

        /// <summary>A child context: the parent's store, token, time, services, dispatcher factory and model executions.</summary>
        public TaskExecutionContext(IInfluxTaskExecutionContext parent, TaskUserParameters? parameters, TaskProgress progress)
        {
            EntityStore = parent.EntityStore;
            CancellationToken = parent.CancellationToken;
            Parameters = parameters;
            IsStartupTask = parent is IOfflineSimulationExecutionContext offline && offline.IsStartupTask;
            Progress = progress;
            CurrentTime = parent.CurrentTime;
            ServiceProvider = parent.ServiceProvider;
            ComputeDispatcherFactory = parent.ComputeDispatcherFactory;
            ModelExecutionRepository = parent.ModelExecutionRepository;
        }

        public IExecutionEntityStore EntityStore { get; }
        public FendaVia.Em2s.IServiceProvider ServiceProvider { get; }
        public CancellationToken CancellationToken { get; }
        public TaskProgress Progress { get; }
        public TaskUserParameters? Parameters { get; }
        public DateTime CurrentTime { get; }
        public IComputeDispatcherFactory ComputeDispatcherFactory { get; }
        public IModelExecutionRepository ModelExecutionRepository { get; }
        public bool IsStartupTask { get; }
    }

    public static class TaskExecutionHelper
    {
        /// <summary>Runs the model's action in the context; a failure is traced for the model and rethrown.</summary>
        public static void ExecuteModelAndSaveExecutionAndFaultTimeSeries(FendaVia.Influx.Entities.Model model, IInfluxTaskExecutionContext context,
            Action<IInfluxTaskExecutionContext> action)
        {
            try
            {
                action(context);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceError($"Model '{model.Name}' failed: {e.Message}");
                throw;
            }
        }
    }
}

namespace FendaVia.Influx.Execution.TasksManagement
{
    using System.Runtime.Serialization;

    /// <summary>Parameters of a user-requested run; null parameters mean a scheduled run.</summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/execution/1.0.0")]
    public class TaskUserParameters
    {
    }

    public interface ITaskWithUserOptions : ITask
    {
        TaskUserParameters GetUserRunDefaultOptions();
    }
}

namespace FendaVia.Influx.OfflineSimulation
{
    public interface IOfflineSimulationExecutionContext : IInfluxTaskExecutionContext
    {
        bool IsStartupTask { get; }
    }

    public interface IOfflineSimulationTask : ITask
    {
        void ExecuteOffline(IOfflineSimulationExecutionContext context);
    }
}
