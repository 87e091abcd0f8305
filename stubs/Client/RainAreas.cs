// Stand-in for the host platform: rain areas (catchments, modelling catchment collections) with their attached settings, entities and series, and the rainfall model/input entities.
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx
{
    /// <summary>
    /// An area that receives rain. What other modules attach to it is kept in plain dictionaries the host fills:
    /// settings by type (<see cref="AttachedProperties"/>, e.g. a RainSetting), entities by tag
    /// (<see cref="AttachedEntities"/>) and scalar series by tag (<see cref="AttachedTimeSeries"/>, the raw rain
    /// under "Raw Rain", the net rain under "NetRain", one per rainfall input under the input's name).
    /// </summary>
    public class RainArea : InfluxEntity
    {
        public const string RawRainTag = "Raw Rain";

        public Dictionary<Type, object> AttachedProperties { get; } = new();

        public Dictionary<string, object> AttachedEntities { get; } = new();

        public Dictionary<string, ScalarTimeSeries> AttachedTimeSeries { get; } = new();

        /// <summary>The setting of type <typeparamref name="T"/>, or null when none is attached.</summary>
        public T GetAttachedProperty<T>() => AttachedProperties.TryGetValue(typeof(T), out object? value) ? (T)value : default!;

        /// <summary>The entity attached under <paramref name="tag"/>, or null when none is attached.</summary>
        public T GetAttachedEntity<T>(string tag) => AttachedEntities.TryGetValue(tag, out object? value) ? (T)value : default!;

        /// <summary>The series attached under <paramref name="tag"/>, or null when none is attached.</summary>
        public ScalarTimeSeries GetAttachedScalarTimeSeries(string tag) => AttachedTimeSeries.GetValueOrDefault(tag)!;

        public ScalarTimeSeries GetRawRainTimeSeries() => GetAttachedScalarTimeSeries(RawRainTag);

        /// <summary>True when the parent, looked up in the store, is a collection saved as a table series.</summary>
        public bool IsParentSavedAsTableTimeseries(IExecutionEntityStore entityStore)
        {
            return Parent is not null
                && entityStore.TryGetEntity<ModellingCatchmentCollection>(Parent.Id) is { } collection
                && collection.IsSavedAsTableTimeseries();
        }
    }
}

namespace FendaVia.Influx.Entities
{
    /// <summary>An attached entity reference.</summary>
    public class AttachedEntityMapping<TEntity>
    {
        public TEntity? Entity { get; set; }
    }

    public class Catchment : RainArea
    {
    }

    /// <summary>A group of catchments; when saved as table, its results are one table series for it and its descendants.</summary>
    public class ModellingCatchmentCollection : RainArea
    {
        public bool SaveAsTableTimeseries { get; set; }

        public bool IsSavedAsTableTimeseries() => SaveAsTableTimeseries;
    }

    /// <summary>A condition attached to a rainfall input of a run (not used by the stand-in computation).</summary>
    public class RainfallCondition : InfluxEntity
    {
    }

    /// <summary>A source of rain: its measured series.</summary>
    public class RainfallInput : InfluxEntity
    {
        public ScalarTimeSeries? TimeSeries { get; set; }
    }

    /// <summary>What a save-changes pass can look up.</summary>
    public interface IInfluxEntitySaveChangesContext
    {
        IEnumerable<T> GetChildren<T>(Guid parentId);
    }

    /// <summary>Base of rainfall models: the result and computation steps and the inputs the model reads.</summary>
    public abstract class InfluxRainfallModel : Model
    {
        public TimeSpan ResultStep { get; set; }

        public TimeSpan ComputeStep { get; set; }

        public virtual bool SupportOptimizedStorage => false;

        public abstract RainfallInput[] GetInputs(IInfluxEntitySaveChangesContext context);

        public abstract RainfallInput[] GetInputs(IExecutionEntityStore entityStore);
    }
}
