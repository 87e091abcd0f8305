// Stand-in for the host platform: the in-memory entity store (IEntityStore, IExecutionEntityStore, EntityStore) and the time-series dependency graph.
using System.Collections;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s
{
    /// <summary>The configuration entities of the running version.</summary>
    public interface IEntityStore : IEnumerable<EntityBase>
    {
        IEnumerable<T> GetEntities<T>();
    }

    /// <summary>The entity store seen by the execution side, with the host's services.</summary>
    public interface IExecutionEntityStore : IEntityStore
    {
        IEnumerable<EntityBase> Entities { get; }

        T GetEntity<T>(Guid id);

        T? TryGetEntity<T>(Guid id) where T : class;

        IEnumerable<T> GetChildren<T>(EntityBase parent);

        IEnumerable<T> FindDescendant<T>(EntityBase entity);

        object? TryGetService(Type serviceType);

        ITimeSeriesDependencyGraph TimeSeriesDependencyGraph { get; }
    }

    /// <summary>
    /// In-memory entity store. The host adds the configuration entities with <see cref="Add"/>; relations are the
    /// entities' <see cref="EntityBase.Parent"/> links. Services come from the running host's container.
    /// </summary>
    public class EntityStore : IExecutionEntityStore
    {
        private readonly List<EntityBase> entities = new();
        private readonly object sync = new();

        /// <summary>Adds entities to the store; an entity already present (same instance) is not added twice.</summary>
        public void Add(params EntityBase[] newEntities)
        {
            lock (sync)
            {
                foreach (EntityBase entity in newEntities)
                {
                    ArgumentNullException.ThrowIfNull(entity);
                    if (!entities.Contains(entity))
                    {
                        entities.Add(entity);
                    }
                }
            }
        }

        public IEnumerable<EntityBase> Entities
        {
            get
            {
                lock (sync)
                {
                    return entities.ToArray();
                }
            }
        }

        public TimeSeriesDependencyGraph TimeSeriesDependencyGraph { get; } = new();

        ITimeSeriesDependencyGraph IExecutionEntityStore.TimeSeriesDependencyGraph => TimeSeriesDependencyGraph;

        public IEnumerable<T> GetEntities<T>() => Entities.OfType<T>();

        public T GetEntity<T>(Guid id)
        {
            foreach (EntityBase entity in Entities)
            {
                if (entity.Id == id && entity is T typed)
                {
                    return typed;
                }
            }

            throw new KeyNotFoundException($"No entity of type {typeof(T).Name} with id {id} in the entity store.");
        }

        public T? TryGetEntity<T>(Guid id) where T : class =>
            Entities.FirstOrDefault(e => e.Id == id && e is T) as T;

        public IEnumerable<T> GetChildren<T>(EntityBase parent)
        {
            ArgumentNullException.ThrowIfNull(parent);
            return Entities.Where(e => e.Parent is not null && e.Parent.Id == parent.Id).OfType<T>().ToList();
        }

        public IEnumerable<T> FindDescendant<T>(EntityBase entity)
        {
            ArgumentNullException.ThrowIfNull(entity);
            return Entities.Where(e => IsDescendantOf(e, entity)).OfType<T>().ToList();
        }

        public object? TryGetService(Type serviceType) => HostServices.Services?.GetService(serviceType);

        public IEnumerator<EntityBase> GetEnumerator() => Entities.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private static bool IsDescendantOf(EntityBase candidate, EntityBase ancestor)
        {
            var seen = new HashSet<EntityBase>(ReferenceEqualityComparer.Instance);
            for (EntityBase? current = candidate.Parent; current is not null && seen.Add(current); current = current.Parent)
            {
                if (current.Id == ancestor.Id)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>Which series are computed from which: the host records source -> target links here.</summary>
    public class TimeSeriesDependencyGraph : ITimeSeriesDependencyGraph
    {
        private readonly Dictionary<Guid, List<ITimeSeriesBase>> targetsBySource = new();
        private readonly object sync = new();

        /// <summary>Records that <paramref name="target"/> is computed from <paramref name="source"/>.</summary>
        public void AddDependency(ITimeSeriesBase source, ITimeSeriesBase target)
        {
            ArgumentNullException.ThrowIfNull(source);
            ArgumentNullException.ThrowIfNull(target);
            lock (sync)
            {
                if (!targetsBySource.TryGetValue(source.Id, out List<ITimeSeriesBase>? targets))
                {
                    targets = new List<ITimeSeriesBase>();
                    targetsBySource[source.Id] = targets;
                }

                if (!targets.Any(t => t.Id == target.Id))
                {
                    targets.Add(target);
                }
            }
        }

        /// <summary>The direct targets of the series (empty when it has none).</summary>
        public IEnumerable<ITimeSeriesBase> GetTargets(TimeSeriesBase series)
        {
            ArgumentNullException.ThrowIfNull(series);
            lock (sync)
            {
                return targetsBySource.TryGetValue(series.Id, out List<ITimeSeriesBase>? targets)
                    ? targets.ToArray()
                    : Array.Empty<ITimeSeriesBase>();
            }
        }
    }
}

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>The dependency graph of the time series (read by the module to find computed series).</summary>
    public interface ITimeSeriesDependencyGraph
    {
        IEnumerable<ITimeSeriesBase> GetTargets(TimeSeriesBase series);
    }
}
