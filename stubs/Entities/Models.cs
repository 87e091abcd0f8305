// Stand-in for the host platform: models, run configurations, reports and periods (FendaVia.Influx.Entities, FendaVia.Influx.Entities.Models, FendaVia.Em2s.PeriodSpan, FendaVia.Influx.TimeSeries.IModelWithOutputSeries).
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities.Models;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Em2s
{
    public enum PeriodSpanUnit
    {
        Minutes,
    }

    /// <summary>A period given as a count of units.</summary>
    public class PeriodSpan
    {
        public PeriodSpan(int value, PeriodSpanUnit unit)
        {
            Value = value;
            Unit = unit;
        }

        public int Value { get; }

        public PeriodSpanUnit Unit { get; }

        public TimeSpan TimeSpan => Unit switch
        {
            PeriodSpanUnit.Minutes => TimeSpan.FromMinutes(Value),
            _ => throw new NotSupportedException($"Unknown period unit {Unit}."),
        };
    }
}

namespace FendaVia.Influx.TimeSeries
{
    /// <summary>A model that declares the series it writes.</summary>
    public interface IModelWithOutputSeries
    {
        IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(IExecutionEntityStore entityStore);
    }
}

namespace FendaVia.Influx.Entities
{
    /// <summary>How a scenario looks at time.</summary>
    public enum TimeMode
    {
        Observation,
        Future,
        ForecastObservation,
        ObservationAndForecast,
    }

    /// <summary>A computation model; the host fills <see cref="OutputTimeSeries"/> with the series it writes.</summary>
    public class Model : InfluxEntity, IModelWithOutputSeries
    {
        public List<ITimeSeriesBase> OutputTimeSeries { get; } = new();

        public virtual IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(IExecutionEntityStore entityStore) => OutputTimeSeries.ToList();
    }

    /// <summary>A report configured for users.</summary>
    public class ReportBase : InfluxEntity
    {
    }
}

namespace FendaVia.Influx.Entities.Models
{
    /// <summary>A task built from a run configuration.</summary>
    public interface ITaskWithRunConfiguration : ITask
    {
        RunConfigurationBase RunConfiguration { get; }
    }

    /// <summary>When a model runs on its own.</summary>
    public class InfluxSchedulerConfiguration
    {
        public PeriodSpan Period { get; set; }

        public bool Enable { get; set; }
    }

    /// <summary>The forecast horizon of a model run.</summary>
    public abstract class ModelForecastHorizon
    {
    }

    /// <summary>A forecast horizon fixed by the model.</summary>
    public class ModelStaticForecastHorizon : ModelForecastHorizon
    {
    }

    /// <summary>How and when a model runs; derived classes build the task that runs it.</summary>
    public abstract class RunConfigurationBase : InfluxEntity
    {
        public InfluxSchedulerConfiguration InfluxScheduler { get; set; } = new();

        public ModelForecastHorizon Forecast { get; set; }

        public TimeSpan Hindcast { get; set; }

        public TimeSpan Timeout { get; set; }

        public TimeSpan RunHistoryToKeep { get; set; }

        public abstract ITaskWithRunConfiguration CreateAssociatedTask();

        public abstract IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(IExecutionEntityStore entityStore);
    }
}
