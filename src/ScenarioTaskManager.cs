/*
 * Runs scenario tasks one at a time on a background worker, and on a second background loop it
 * periodically purges expired user simulations. AddTask enqueues a task. The worker polls every
 * LoopDelay milliseconds, moves the head of the queue into runningTasks, runs it synchronously and
 * then clears runningTasks. The queue and runningTasks are shared between callers and both loops,
 * and every access to them is made under the sync lock. Stop waits on the tasks that Start
 * creates, so Start must run first. One cancellation token source ends both loops and makes
 * AddTask ignore new tasks.
 */
namespace FendaVia.Influx.Scenario
{
    using Microsoft.EntityFrameworkCore;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Execution;
    using FendaVia.Influx.Execution;
    using FendaVia.Influx.SpecializedRepositories;
    using FendaVia.Influx.Scenario.UserScenario;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    internal sealed class ScenarioTaskManager : IScenarioTaskManager, IService, FendaVia.Em2s.Runtime.IRuntimeDisposable
    {
        public const string PredefinedScenarioTaskNotificationName = "PredefinedScenarioTaskInfo";
        public const string UserScenarioTaskNotificationName = "UserScenarioTaskInfo";
        public const string PresetTaskNotificationName = "PresetTaskInfo";
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();
        private readonly IInfluxSimulationManager influxSimulationManager;
        private readonly IPurgeTimeSeriesRepository purgeTimeSeriesRepository;
        private readonly INotificationManager notificationManager;
        private readonly IExecutionEntityStore entityStore;
        private readonly ISimulationManager simulationManager;
        private readonly ISpecializedRepositoriesFactory specializedRepositoriesFactory;
        private readonly FendaVia.Influx.EquipmentConstraint.IEquipmentConstraintManager equipmentConstraintManager;
        /// <summary>
        /// Pending tasks in FIFO order; the worker always takes index 0.
        /// </summary>
        private readonly List<IScenarioTask> queue = new List<IScenarioTask>();
        /// <summary>
        /// Holds at most one entry, because only the worker adds to it and the worker clears it
        /// after each task ends.
        /// </summary>
        private readonly List<TaskInstance> runningTasks = new List<TaskInstance>();
        private readonly object sync = new object();
        /// <summary>
        /// Shared stop signal: cancelling it wakes both loops out of their waits, makes AddTask
        /// drop tasks and interrupts a purge in progress.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        private Task workerTask;
        private Task deleteTask;
        /// <summary>
        /// The purge loop waits LoopDelay times this value; with the defaults that is 500 ms × 200
        /// = 100 000 ms, or 100 seconds between purge passes.
        /// </summary>
        internal int DeletionLoopDelayMultiplier { get; set; } = 200;
        /// <summary>
        /// Poll interval of the worker in milliseconds, so a newly queued task can wait up to this
        /// long before it starts.
        /// </summary>
        internal int LoopDelay { get; set; } = 500;
        public ScenarioTaskManager(
            IInfluxSimulationManager influxSimulationManager,
            IPurgeTimeSeriesRepository purgeTimeSeriesRepository,
            INotificationManager notificationManager,
            IExecutionEntityStore entityStore,
            ISimulationManager simulationManager,
            ISpecializedRepositoriesFactory specializedRepositoriesFactory,
            FendaVia.Influx.EquipmentConstraint.IEquipmentConstraintManager equipmentConstraintManager)
        {
            this.influxSimulationManager = influxSimulationManager;
            this.purgeTimeSeriesRepository = purgeTimeSeriesRepository;
            this.notificationManager = notificationManager;
            this.entityStore = entityStore;
            this.simulationManager = simulationManager;
            this.specializedRepositoriesFactory = specializedRepositoriesFactory;
            this.equipmentConstraintManager = equipmentConstraintManager;
        }
        public void Start()
        {
            this.workerTask = Task.Factory.StartNew(() => this.WorkerBackgroundTask());
            this.deleteTask = Task.Factory.StartNew(() => this.DeleteBackgroundTask());
        }
        public void Stop()
        {
            // Cancelling first means both loops stop at their next wait and AddTask refuses new
            // tasks before the queue is emptied.
            this.cancellationTokenSource.Cancel();
            lock (this.sync)
            {
                this.queue.Clear();
                // This only signals the running task's token, and the worker still finishes its
                // bookkeeping for that task before its loop sees the stop signal.
                this.runningTasks.ForEach(t => t.Cancel());
            }
            // Blocks until both loops exit, so a purge pass that is already running has to finish
            // or be cancelled first.
            this.workerTask.Wait();
            this.deleteTask.Wait();
        }
        public void AddTask(IScenarioTask task)
        {
            // Once Stop has been called, new tasks are dropped without any error.
            if (!this.cancellationTokenSource.IsCancellationRequested)
            {
                lock (this.sync)
                {
                    this.queue.Add(task);
                }
                // Unlike PushTaskProgressNotifications, this passes no task snapshots with the
                // notification.
                this.PushNotifications();
            }
        }
        public void CancelSimulationTasks(int simulationId)
        {
            lock (this.sync)
            {
                // Queued tasks for the simulation are removed outright, while a running one only
                // has its token cancelled and stays in runningTasks until the worker finishes it.
                this.queue.RemoveItems(this.queue.Where(t => t.SimulationId == simulationId));
                foreach (TaskInstance task in this.runningTasks.Where(t => t.Task.SimulationId == simulationId))
                {
                    task.Cancel();
                }
            }
            this.PushNotifications();
        }
        public ScenarioTaskInfo[] GetTasks()
        {
            lock (this.sync)
            {
                List<ScenarioTaskInfo> result = new List<ScenarioTaskInfo>();
                // Running tasks come first, followed by queued tasks in the order the worker will
                // take them; building both under the lock gives one consistent snapshot.
                result.AddRange(this.runningTasks.Select(t => ScenarioTaskInfoFactory.Create(t.Task, t.TaskProgress)));
                result.AddRange(this.queue.Select(t => ScenarioTaskInfoFactory.Create(t)));
                return result.ToArray();
            }
        }
        public bool SimulationHasPendingOperations(int simulationId)
        {
            lock (this.sync)
            {
                // A task counts as pending from the moment it is queued until the worker clears
                // runningTasks, including while a cancelled task is still winding down.
                if (this.runningTasks.Any(t => t.Task.SimulationId == simulationId))
                {
                    return true;
                }
                if (this.queue.Any(t => t.SimulationId == simulationId))
                {
                    return true;
                }
                return false;
            }
        }
        public void Dispose()
        {
            // Disposes only the shared token source; both loops wait on its token's wait handle,
            // so Stop must have ended them before this runs.
            this.cancellationTokenSource.Dispose();
        }
        private void WorkerBackgroundTask()
        {
            // WaitOne returns false on timeout and true once cancellation is signalled, so each
            // iteration starts after LoopDelay ms and the loop exits on Stop.
            while (!this.cancellationTokenSource.Token.WaitHandle.WaitOne(this.LoopDelay))
            {
                TaskInstance task = null;
                lock (this.sync)
                {
                    // Dequeuing and registering as running happen in one locked step, so GetTasks
                    // and SimulationHasPendingOperations never see a task missing from both lists.
                    if (this.queue.Count > 0)
                    {
                        task = new TaskInstance(this, this.queue[0]);
                        this.queue.RemoveAt(0);
                        this.runningTasks.Add(task);
                    }
                }
                if (task != null)
                {
                    // Publishes a snapshot that now shows the task as running, together with its
                    // new progress object.
                    this.PushTaskProgressNotifications();
                    try
                    {
                        TraceSource.TraceInformation(UserScenarioResource.StartSimulationTask.FormatCurrentCulture(task.Task.TaskName));
                        // Runs to completion on this thread, so tasks never overlap and the next
                        // queued task waits until this one ends.
                        task.Execute();
                        if (task.Task is UserScenarioTask userScenarioTask)
                        {
                            // Only user scenario tasks update the simulation status; after a
                            // successful run they apply the flag that the task carries.
                            this.influxSimulationManager.SetSimulationStatus(task.Task.SimulationId, userScenarioTask.StatusFlagToApplyOnSuccess);
                        }
                        TraceSource.TraceInformation(UserScenarioResource.EndSimulationTask.FormatCurrentCulture(task.Task.TaskName));
                    }
                    catch (Exception e)
                    {
                        TraceSource.TraceError(UserScenarioResource.SimulationTaskException.FormatCurrentCulture(task.Task.TaskName, e.Message));
                        //Modify status set by the exception that occured
                        if (task.Task is UserScenarioTask userScenarioTask)
                        {
                            this.influxSimulationManager.SetSimulationStatus(task.Task.SimulationId, userScenarioTask.StatusFlagToApplyOnError);
                            // When a user scenario task fails, its error status is applied and
                            // every queued task for the same simulation is dropped; for other task
                            // types the failure is only logged.
                            this.CancelSimulationTasks(task.Task.SimulationId);
                        }
                        TraceSource.TraceError(e.ToString());
                    }
                    // The task is marked complete whether it succeeded or failed, so the next
                    // snapshot shows it as both running and completed.
                    task.Task.IsCompleted = true;
                   
                    this.PushTaskProgressNotifications();
                    lock (this.sync)
                    {
                        // Disposal happens under the lock, so Stop and CancelSimulationTasks
                        // cannot reach a disposed token source; the list holds only this task.
                        this.runningTasks.ForEach(t => t.Dispose());
                        this.runningTasks.Clear();
                    }

                    this.PushNotifications();
                }
            }
        }
        private void PushNotifications()
        {
            this.notificationManager.Notify(ScenarioNotification.NotificationThreadName, new ScenarioNotification());
        }
        private void PushTaskProgressNotifications()
        {
            // The progress notification carries a full snapshot taken through GetTasks, which
            // acquires the sync lock.
            ScenarioTaskInfo[] infos = this.GetTasks();
            this.notificationManager.Notify(ScenarioNotification.NotificationThreadName, new ScenarioProgressNotification(infos));
        }
        private void DeleteBackgroundTask()
        {
            // Passes are spaced LoopDelay × DeletionLoopDelayMultiplier ms apart (100 s with the
            // defaults), so the first purge only comes after one full wait.
            while (!this.cancellationTokenSource.Token.WaitHandle.WaitOne(this.LoopDelay * this.DeletionLoopDelayMultiplier))
            {
                try
                {
                    using (var context = this.specializedRepositoriesFactory.CreateDataContext())
                    {
                        // Read-only simulations are never expired or purged; Simulation is
                        // included for the name used in the log messages.
                        var simulations = context.InfluxUserSimulation.Include(e => e.Simulation).Where(e => !e.ReadOnly).ToList();
                        bool saveChanges = false;
                        foreach (InfluxUserSimulationDatabase simulation in simulations)
                        {
                            var template = this.entityStore.GetEntity<UserScenarioTemplate>(simulation.TemplateId);
                            // A simulation expires when its stored time, read as UTC, plus its
                            // template's retention lies in the past; for example, time 08:00 with
                            // a 24-hour retention expires after 08:00 the next day.
                            if (DateTime.SpecifyKind(simulation.Time, DateTimeKind.Utc) + template.RetentionDuration < DateTime.UtcNow)
                            {
                                saveChanges = true;
                                simulation.Deleted = true;
                                TraceSource.TraceInformation(UserScenarioResource.SimulationIsMarkedForDelete.FormatCurrentCulture(simulation.Simulation.Name, simulation.SimulationId));
                            }
                        }
                        if (saveChanges)
                        {
                            // Deletion flags are saved and announced before any purge starts, so
                            // they persist even if a later purge step throws.
                            context.SaveChanges();
                            this.PushNotifications();
                        }
                        // This also includes rows that an earlier pass already flagged, because
                        // the query filters only on ReadOnly.
                        foreach (InfluxUserSimulationDatabase simulation in simulations.Where(s => s.Deleted).ToList())
                        {
                            TraceSource.TraceInformation(UserScenarioResource.StartOfSimulationPurge.FormatCurrentCulture(simulation.Simulation.Name, DateTime.SpecifyKind(simulation.Time, DateTimeKind.Utc) + this.entityStore.GetEntity<UserScenarioTemplate>(simulation.TemplateId).RetentionDuration, DateTime.UtcNow));
                            // Single throws unless exactly one simulation matches; an exception
                            // here or in the steps below ends the whole pass, and any remaining
                            // flagged simulations are left for a later pass.
                            FendaVia.Em2s.Execution.Simulation em2sSimulation = this.simulationManager.Get(new FendaVia.Em2s.Execution.SimulationCriteria() { SimulationId = simulation.Simulation.Id }).Single();
                            var scenario = this.influxSimulationManager.GetInfluxSimulationUserScenario(em2sSimulation.Id);
                            // The stored data is purged first, and then the simulation and its
                            // related records are removed; the shared token lets Stop interrupt a
                            // long purge.
                            this.purgeTimeSeriesRepository.PurgeDataContainer(scenario.ScenarioContainer, this.cancellationTokenSource.Token);
                            this.simulationManager.Delete(em2sSimulation);
                            this.influxSimulationManager.RemoveSimulation(em2sSimulation.Id);
                            this.equipmentConstraintManager.DeleteWorksiteDataContainer(em2sSimulation.Id);
                            TraceSource.TraceInformation(UserScenarioResource.EndOfSimulationPurge.FormatCurrentCulture(simulation.Simulation.Name));
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors are logged and not rethrown, so one failed pass does not end the
                    // loop.
                    TraceSource.TraceError(UserScenarioResource.ErrorOccuredDuringSimulationPurgeTasks.FormatCurrentCulture(e.Message));
                    TraceSource.TraceException(e);
                }
            }
        }
        /// <summary>
        /// Wraps one running task with its own cancellation source and progress object, and turns
        /// each progress change into a manager-wide snapshot notification.
        /// </summary>
        private sealed class TaskInstance : IDisposable
        {
            private readonly ScenarioTaskManager taskManager;
            private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            public TaskInstance(ScenarioTaskManager taskManager, IScenarioTask task)
            {
                this.taskManager = taskManager;
                this.Task = task;
                this.TaskProgress = new TaskProgress();
            }
            public IScenarioTask Task { get; private set; }
            public TaskProgress TaskProgress { get; private set; }
            public void Execute()
            {
                // The handler is attached only while Execute runs and is removed in finally, so
                // later progress changes raise no notifications.
                this.TaskProgress.ProgressChanged += Progress_ProgressChanged;
                using (InfluxAsyncQueryOptions.Capture())
                {
                    // The simulation id is set inside the Capture scope, which is disposed when
                    // Execute returns.
                    InfluxAsyncQueryOptions.SetSimulation(this.Task.SimulationId);
                    try
                    {
                        // The context gets this instance's token, which Cancel signals, and the
                        // task's own forecast time.
                        TaskExecutionContext context = new TaskExecutionContext(this.taskManager.entityStore, this.cancellationTokenSource.Token, null, false, this.TaskProgress, this.Task.ForecastTime, new List<ITaskTrigger>());
                        // Blocks the worker thread until the async task ends, and GetResult
                        // rethrows any failure into the worker's catch.
                        this.Task.ExecuteAsync(context).GetAwaiter().GetResult();
                    }
                    finally
                    {
                        this.TaskProgress.ProgressChanged -= Progress_ProgressChanged;
                    }
                }
            }
            public void Cancel()
            {
                this.cancellationTokenSource.Cancel();
            }
            public void Dispose()
            {
                this.cancellationTokenSource.Dispose();
            }
            private void Progress_ProgressChanged(object sender, EventArgs e)
            {
                // Each progress change publishes a snapshot of all running and queued tasks.
                this.taskManager.PushTaskProgressNotifications();
            }
        }
    }
}
