// Stand-in for the host platform: model executions and an in-memory repository of them.
using FendaVia.Em2s;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Execution
{
    /// <summary>One execution of a model, created by IModelExecutionRepository.</summary>
    public abstract class ModelExecution
    {
        public int Id { get; internal set; }

        /// <summary>The executed model.</summary>
        public Model ExecutedModel { get; internal set; } = null!;

        /// <summary>The name given at creation (the run configuration's name).</summary>
        public string Name { get; internal set; } = string.Empty;

        public DateTime ForecastTime { get; set; }
        public TimeSpan Hindcast { get; set; }
        public TimeSpan Forecast { get; set; }
        public string? Errors { get; set; }

        /// <summary>Null while running; set by ExecutionEnd.</summary>
        public bool? Succeeded { get; private set; }

        public DateTime? EndTime { get; private set; }

        public virtual bool UseFileStorage => false;

        public virtual string RunDirectory => Path.Combine(InfluxEnvironment.DataDirectory, "Executions", $"{Id:00000000}");

        public void ExecutionEnd(bool success)
        {
            Succeeded = success;
            EndTime = DateTime.UtcNow;
        }
    }

    public abstract class ModelExecution<TModel> : ModelExecution where TModel : FendaVia.Influx.Entities.Model
    {
        public TModel Model => (TModel)ExecutedModel;
    }

    /// <summary>Executions of a model whose forecast time lies in [Start, End]; only successful ones if asked.</summary>
    public class ModelExecutionCriteria
    {
        public ModelExecutionCriteria(Model model, DateTime start, DateTime end, bool onlySuccessful)
        {
            Model = model;
            Start = start;
            End = end;
            OnlySuccessful = onlySuccessful;
        }

        public Model Model { get; }
        public DateTime Start { get; }
        public DateTime End { get; }
        public bool OnlySuccessful { get; }
    }

    public interface IModelExecutionRepository
    {
        TExecution CreateNewModelExecution<TExecution>(Model model, string name, DateTime forecastTime) where TExecution : ModelExecution, new();
        IEnumerable<TExecution> GetModelExecution<TExecution>(ModelExecutionCriteria criteria) where TExecution : ModelExecution;
        void Save(ModelExecution execution);
        void DeleteHistory<TExecution>(DateTime before, EntityBase owner) where TExecution : ModelExecution;
    }

    /// <summary>Keeps model executions in memory, with sequential ids from 1.</summary>
    public class ModelExecutionRepository : IModelExecutionRepository
    {
        private readonly List<ModelExecution> executions = new();
        private int lastId;

        /// <summary>Every execution kept (a copy).</summary>
        public IReadOnlyList<ModelExecution> Executions
        {
            get
            {
                lock (executions)
                {
                    return executions.ToList();
                }
            }
        }

        public TExecution CreateNewModelExecution<TExecution>(Model model, string name, DateTime forecastTime) where TExecution : ModelExecution, new()
        {
            var execution = new TExecution { ExecutedModel = model, Name = name, ForecastTime = forecastTime };
            lock (executions)
            {
                execution.Id = ++lastId;
                executions.Add(execution);
            }

            if (execution.UseFileStorage)
            {
                Directory.CreateDirectory(execution.RunDirectory);
            }

            return execution;
        }

        public IEnumerable<TExecution> GetModelExecution<TExecution>(ModelExecutionCriteria criteria) where TExecution : ModelExecution
        {
            lock (executions)
            {
                return executions.OfType<TExecution>()
                    .Where(e => e.ExecutedModel.Id == criteria.Model.Id
                                && e.ForecastTime >= criteria.Start && e.ForecastTime <= criteria.End
                                && (!criteria.OnlySuccessful || e.Succeeded == true))
                    .ToList();
            }
        }

        /// <summary>Stores the execution (again) under its id.</summary>
        public void Save(ModelExecution execution)
        {
            lock (executions)
            {
                if (!executions.Contains(execution))
                {
                    executions.Add(execution);
                }
            }
        }

        /// <summary>
        /// Deletes the executions with a forecast time before the given time, owned by the owner: the executed model
        /// itself, or a run configuration of that model (same name as the execution).
        /// </summary>
        public void DeleteHistory<TExecution>(DateTime before, EntityBase owner) where TExecution : ModelExecution
        {
            lock (executions)
            {
                executions.RemoveAll(e => e is TExecution && e.ForecastTime < before
                    && (e.ExecutedModel.Id == owner.Id || (owner.Parent?.Id == e.ExecutedModel.Id && e.Name == owner.Name)));
            }
        }
    }
}
