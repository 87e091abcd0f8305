// Stand-in for the host platform: the configuration entity base (EntityBase, IEntityBase, EntityCollection<T>) and its full name.
namespace FendaVia.Em2s
{
    /// <summary>Read-only view of a configuration entity.</summary>
    public interface IEntityBase
    {
        Guid Id { get; }

        string Name { get; }

        string Description { get; }
    }

    /// <summary>Root of every configuration entity: identity, parent link and validation hooks.</summary>
    public abstract class EntityBase : IEntityBase
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        /// <summary>The owning entity; null at the root.</summary>
        public EntityBase? Parent { get; set; }

        /// <summary>Entity-level checks; the host calls it during configuration validation.</summary>
        protected virtual void OnValidate(IObjectValidationContext context)
        {
        }

        /// <summary>Checks that need the whole configuration version (the entity store).</summary>
        protected virtual void OnValidate(IConfigurationVersionObjectValidationContext context)
        {
        }

        // Bridges used by FendaVia.Em2s.Configuration.ConfigurationVersionValidation to reach the protected hooks.
        internal void RunObjectValidation(IObjectValidationContext context) => OnValidate(context);

        internal void RunConfigurationVersionValidation(IConfigurationVersionObjectValidationContext context) => OnValidate(context);

        public override string ToString() => $"{GetType().Name} '{Name}' ({Id})";
    }

    /// <summary>A persisted list of entities owned by an entity.</summary>
    public class EntityCollection<T>
    {
        public IList<T> Collection { get; } = new List<T>();
    }

    public static class EntityBaseExtensions
    {
        /// <summary>Separator between the names of the parent chain in a full name.</summary>
        public const string FullNameSeparator = "/";

        /// <summary>
        /// The names of the entity's parent chain, from the root down to the entity, joined with "/"
        /// (e.g. "Rain model/Rain run"). Null for a null entity.
        /// </summary>
        public static string? GetFullName(this EntityBase entity)
        {
            if (entity is null)
            {
                return null;
            }

            var names = new List<string>();
            var seen = new HashSet<EntityBase>(ReferenceEqualityComparer.Instance);
            for (EntityBase? current = entity; current is not null && seen.Add(current); current = current.Parent)
            {
                names.Add(current.Name ?? string.Empty);
            }

            names.Reverse();
            return string.Join(FullNameSeparator, names);
        }
    }
}
