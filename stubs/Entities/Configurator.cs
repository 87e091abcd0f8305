// Stand-in for the host platform: the configurator (form metadata, configuration tree, builder registration) recording what module builders declare.
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using FendaVia.Em2s;
using FendaVia.Em2s.Runtime;
using Lordetro.Em2s.Configuration.Services;
using Lordetro.Em2s.Configuration.Services.ConfigurationTree;
using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Configuration.Services
{
    /// <summary>How the fields a form builder does not name are treated.</summary>
    public enum AllFieldsBehavior
    {
        /// <summary>Only the fields named by Show/ShowRequired appear.</summary>
        AllowListMode,
    }

    public interface IFormMetadataBuilder
    {
        void Configure(IFormMetadataService metadataService);
    }

    public interface IFormMetadataService
    {
        IFormMetadataTypeBuilder<T> ForType<T>();

        IFormMetadataTypeBuilder<T> ForType<T>(AllFieldsBehavior behavior);
    }

    /// <summary>Fluent declaration of a type's form; groups nest between BeginGroup and EndGroup.</summary>
    public interface IFormMetadataTypeBuilder<T>
    {
        IFormMetadataTypeBuilder<T> Show<TProperty>(Expression<Func<T, TProperty>> property);

        IFormMetadataTypeBuilder<T> ShowRequired<TProperty>(Expression<Func<T, TProperty>> property);

        IFormMetadataTypeBuilder<T> Hide<TProperty>(Expression<Func<T, TProperty>> property);

        IFormMetadataTypeBuilder<T> BeginGroup(string name);

        IFormMetadataTypeBuilder<T> EndGroup();
    }

    public interface IConfigurationTreeServiceBuilder
    {
        void Configure(IConfigurationTreeService treeService);
    }

    public interface IConfigurationTreeService
    {
        IHierarchyBuilder<T> HierarchyForType<T>();

        void AddNode(EntityContainerNode node, string parentId);
    }

    /// <summary>Fluent declaration of the children shown under an entity type in the tree.</summary>
    public interface IHierarchyBuilder<T>
    {
        IHierarchyBuilder<T> AddChildInHierarchyAsFolder<TChild>(LocalizableString displayName);
    }

    /// <summary>A group of a form; <see cref="ParentGroup"/> is null for a top-level group.</summary>
    public sealed class FormGroupMetadata
    {
        public FormGroupMetadata(string name, string? parentGroup)
        {
            Name = name;
            ParentGroup = parentGroup;
        }

        public string Name { get; }

        public string? ParentGroup { get; }

        /// <summary>The properties declared directly in this group, in order.</summary>
        public List<string> Properties { get; } = new();
    }

    /// <summary>What the builders declared for one entity type's form.</summary>
    public sealed class FormTypeMetadata
    {
        public FormTypeMetadata(Type entityType)
        {
            EntityType = entityType;
        }

        public Type EntityType { get; }

        /// <summary>The behaviour given to ForType, null when none was given.</summary>
        public AllFieldsBehavior? FieldsBehavior { get; internal set; }

        /// <summary>Shown properties in declaration order (required ones included).</summary>
        public List<string> ShownProperties { get; } = new();

        public List<string> RequiredProperties { get; } = new();

        public List<string> HiddenProperties { get; } = new();

        public List<FormGroupMetadata> Groups { get; } = new();
    }

    /// <summary>Records the forms the builders declare, per entity type.</summary>
    public class FormMetadataService : IFormMetadataService
    {
        private readonly Dictionary<Type, FormTypeMetadata> types = new();

        /// <summary>The form declared for the type, or null.</summary>
        public FormTypeMetadata? Get(Type entityType)
        {
            lock (types)
            {
                return types.GetValueOrDefault(entityType);
            }
        }

        public IFormMetadataTypeBuilder<T> ForType<T>() => new TypeBuilder<T>(GetOrAdd(typeof(T)));

        public IFormMetadataTypeBuilder<T> ForType<T>(AllFieldsBehavior behavior)
        {
            FormTypeMetadata metadata = GetOrAdd(typeof(T));
            metadata.FieldsBehavior = behavior;
            return new TypeBuilder<T>(metadata);
        }

        private FormTypeMetadata GetOrAdd(Type type)
        {
            lock (types)
            {
                if (!types.TryGetValue(type, out FormTypeMetadata? metadata))
                {
                    metadata = new FormTypeMetadata(type);
                    types.Add(type, metadata);
                }

                return metadata;
            }
        }

        private sealed class TypeBuilder<T> : IFormMetadataTypeBuilder<T>
        {
            private readonly FormTypeMetadata metadata;
            private readonly Stack<FormGroupMetadata> openGroups = new();

            public TypeBuilder(FormTypeMetadata metadata)
            {
                this.metadata = metadata;
            }

            public IFormMetadataTypeBuilder<T> Show<TProperty>(Expression<Func<T, TProperty>> property)
            {
                AddShown(PropertyName(property));
                return this;
            }

            public IFormMetadataTypeBuilder<T> ShowRequired<TProperty>(Expression<Func<T, TProperty>> property)
            {
                string name = PropertyName(property);
                AddShown(name);
                metadata.RequiredProperties.Add(name);
                return this;
            }

            public IFormMetadataTypeBuilder<T> Hide<TProperty>(Expression<Func<T, TProperty>> property)
            {
                metadata.HiddenProperties.Add(PropertyName(property));
                return this;
            }

            public IFormMetadataTypeBuilder<T> BeginGroup(string name)
            {
                var group = new FormGroupMetadata(name, openGroups.Count > 0 ? openGroups.Peek().Name : null);
                metadata.Groups.Add(group);
                openGroups.Push(group);
                return this;
            }

            public IFormMetadataTypeBuilder<T> EndGroup()
            {
                if (openGroups.Count == 0)
                {
                    throw new InvalidOperationException($"EndGroup without BeginGroup in the form of {typeof(T).Name}.");
                }

                openGroups.Pop();
                return this;
            }

            private void AddShown(string name)
            {
                metadata.ShownProperties.Add(name);
                if (openGroups.Count > 0)
                {
                    openGroups.Peek().Properties.Add(name);
                }
            }

            private static string PropertyName(LambdaExpression expression)
            {
                Expression body = expression.Body is UnaryExpression { NodeType: ExpressionType.Convert or ExpressionType.ConvertChecked } convert
                    ? convert.Operand
                    : expression.Body;
                return body is MemberExpression member
                    ? member.Member.Name
                    : throw new ArgumentException($"The expression {expression} does not select a property.", nameof(expression));
            }
        }
    }

    /// <summary>A node added under a container node of the tree.</summary>
    public sealed record ConfigurationTreeNodeRegistration(EntityContainerNode Node, string ParentId);

    /// <summary>A folder of <see cref="ChildType"/> entities shown under each <see cref="ParentType"/> entity.</summary>
    public sealed record ConfigurationTreeFolder(Type ParentType, Type ChildType, LocalizableString DisplayName);

    /// <summary>Records the tree the builders declare: nodes under the host's containers, and folders.</summary>
    public class ConfigurationTreeService : IConfigurationTreeService
    {
        private readonly List<ConfigurationTreeNodeRegistration> nodes = new();
        private readonly List<ConfigurationTreeFolder> folders = new();

        /// <summary>The host's "Models" container node (id "Models").</summary>
        public NodeContainerNode ModelsNode { get; } = new NodeContainerNode("Models");

        public IReadOnlyList<ConfigurationTreeNodeRegistration> Nodes
        {
            get
            {
                lock (nodes)
                {
                    return nodes.ToList();
                }
            }
        }

        public IReadOnlyList<ConfigurationTreeFolder> Folders
        {
            get
            {
                lock (folders)
                {
                    return folders.ToList();
                }
            }
        }

        public IHierarchyBuilder<T> HierarchyForType<T>() => new HierarchyBuilder<T>(this);

        public void AddNode(EntityContainerNode node, string parentId)
        {
            ArgumentNullException.ThrowIfNull(node);
            ArgumentNullException.ThrowIfNull(parentId);
            lock (nodes)
            {
                nodes.Add(new ConfigurationTreeNodeRegistration(node, parentId));
            }
        }

        private sealed class HierarchyBuilder<T> : IHierarchyBuilder<T>
        {
            private readonly ConfigurationTreeService service;

            public HierarchyBuilder(ConfigurationTreeService service)
            {
                this.service = service;
            }

            public IHierarchyBuilder<T> AddChildInHierarchyAsFolder<TChild>(LocalizableString displayName)
            {
                ArgumentNullException.ThrowIfNull(displayName);
                lock (service.folders)
                {
                    service.folders.Add(new ConfigurationTreeFolder(typeof(T), typeof(TChild), displayName));
                }

                return this;
            }
        }
    }
}

namespace Lordetro.Em2s.Configuration.Services.ConfigurationTree
{
    /// <summary>A tree node listing the entities of one type.</summary>
    public class EntityContainerNode
    {
        internal EntityContainerNode(Type entityType, string? name, LocalizableString? displayName, bool hierarchicalMode)
        {
            EntityType = entityType;
            Name = name;
            DisplayName = displayName;
            HierarchicalMode = hierarchicalMode;
        }

        public Type EntityType { get; }

        public string? Name { get; }

        public LocalizableString? DisplayName { get; }

        public bool HierarchicalMode { get; }

        public static EntityContainerNodeBuilder<T> Create<T>() => new EntityContainerNodeBuilder<T>();
    }

    public class EntityContainerNodeBuilder<T>
    {
        private string? name;
        private LocalizableString? displayName;
        private bool hierarchicalMode;

        public EntityContainerNodeBuilder<T> WithHierarchicalMode(bool value)
        {
            hierarchicalMode = value;
            return this;
        }

        public EntityContainerNodeBuilder<T> WithDisplayName(LocalizableString value)
        {
            displayName = value;
            return this;
        }

        public EntityContainerNodeBuilder<T> WithName(string value)
        {
            name = value;
            return this;
        }

        public EntityContainerNode Build() => new EntityContainerNode(typeof(T), name, displayName, hierarchicalMode);
    }

    /// <summary>A host container node of the tree (e.g. the models node).</summary>
    public class NodeContainerNode
    {
        public NodeContainerNode(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }
}

namespace FendaVia.Influx.Configuration
{
    public static class ConfigurationTreeServiceExtensions
    {
        /// <summary>The host's models container node.</summary>
        public static NodeContainerNode GetModelsNode(this IConfigurationTreeService treeService)
        {
            ArgumentNullException.ThrowIfNull(treeService);
            return treeService is ConfigurationTreeService service
                ? service.ModelsNode
                : throw new NotSupportedException($"{treeService.GetType().Name} has no models node; use the host's ConfigurationTreeService.");
        }
    }
}

namespace Lordetro.Em2s.Application.Configurator
{
    /// <summary>What a module registers with the configurator.</summary>
    public class ConfiguratorOptions
    {
        /// <summary>Non-abstract classes deriving from EntityBase found in the registered assemblies.</summary>
        public List<Type> EntityTypes { get; } = new();

        public List<Type> FormMetadataBuilderTypes { get; } = new();

        public List<Type> TreeBuilderTypes { get; } = new();

        public void RegisterObjectEntitiesFromAssembly(Assembly assembly)
        {
            ArgumentNullException.ThrowIfNull(assembly);
            foreach (Type type in assembly.GetTypes())
            {
                if (type.IsClass && !type.IsAbstract && typeof(EntityBase).IsAssignableFrom(type) && !EntityTypes.Contains(type))
                {
                    EntityTypes.Add(type);
                }
            }
        }

        public void RegisterConfiguratorFormMetadataBuilder<TBuilder>() where TBuilder : IFormMetadataBuilder =>
            FormMetadataBuilderTypes.Add(typeof(TBuilder));

        public void RegisterConfiguratorTreeBuilder<TBuilder>() where TBuilder : IConfigurationTreeServiceBuilder =>
            TreeBuilderTypes.Add(typeof(TBuilder));
    }

    public static class ConfiguratorFeatureExtensions
    {
        /// <summary>Registers what the module declares for the configurator; kept in <see cref="ConfiguratorRegistry"/>.</summary>
        public static RuntimeFeatures Configurator(this RuntimeFeatures features, Action<ConfiguratorOptions> configure)
        {
            ArgumentNullException.ThrowIfNull(features);
            ArgumentNullException.ThrowIfNull(configure);
            var options = new ConfiguratorOptions();
            configure(options);
            ConfiguratorRegistry.Add(features, options);
            return features;
        }
    }

    /// <summary>The configurator registrations, per runtime (its RuntimeFeatures), for the host to list and apply.</summary>
    public static class ConfiguratorRegistry
    {
        private static readonly ConditionalWeakTable<RuntimeFeatures, List<ConfiguratorOptions>> Registrations = new();

        /// <summary>The options registered on that runtime, in registration order.</summary>
        public static IReadOnlyList<ConfiguratorOptions> GetRegistrations(RuntimeFeatures features)
        {
            List<ConfiguratorOptions> list = Registrations.GetOrCreateValue(features);
            lock (list)
            {
                return list.ToList();
            }
        }

        /// <summary>
        /// Runs every registered form and tree builder once against the host's IFormMetadataService and
        /// IConfigurationTreeService (resolved from <paramref name="services"/>), which record what they declare.
        /// </summary>
        public static void ApplyBuilders(RuntimeFeatures features, System.IServiceProvider services)
        {
            ArgumentNullException.ThrowIfNull(services);
            var formService = services.GetRequiredService<IFormMetadataService>();
            var treeService = services.GetRequiredService<IConfigurationTreeService>();
            foreach (ConfiguratorOptions options in GetRegistrations(features))
            {
                foreach (Type type in options.FormMetadataBuilderTypes)
                {
                    ((IFormMetadataBuilder)ActivatorUtilities.CreateInstance(services, type)).Configure(formService);
                }

                foreach (Type type in options.TreeBuilderTypes)
                {
                    ((IConfigurationTreeServiceBuilder)ActivatorUtilities.CreateInstance(services, type)).Configure(treeService);
                }
            }
        }

        internal static void Add(RuntimeFeatures features, ConfiguratorOptions options)
        {
            List<ConfiguratorOptions> list = Registrations.GetOrCreateValue(features);
            lock (list)
            {
                list.Add(options);
            }
        }
    }
}
