// Stand-in for the host platform: configuration-version validation (FendaVia.Em2s.Configuration): attributes, validators and the entry point that validates a store.
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.Configuration
{
    /// <summary>Marks a property saved with the configuration.</summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class ConfigurationPersistableAttribute : Attribute
    {
    }

    /// <summary>The (numeric or TimeSpan) property must be positive; zero is accepted only when <c>allowZero</c>.</summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class PositiveValueAttribute : Attribute
    {
        public PositiveValueAttribute(bool allowZero)
        {
            AllowZero = allowZero;
        }

        public bool AllowZero { get; }
    }

    /// <summary>Context of a whole-configuration validator.</summary>
    public interface IConfigurationVersionValidationContext
    {
        IEntityStore EntityStore { get; }

        void AddError(string message);
    }

    /// <summary>A check over the whole configuration version, registered by a module.</summary>
    public interface IConfigurationVersionValidator
    {
        void Validate(IConfigurationVersionValidationContext context);
    }

    /// <summary>What modules register for configuration validation (passed to their Setup hook).</summary>
    public class ConfigurationApplicationModuleSetup
    {
        /// <summary>The registered validator types, in registration order (each type once).</summary>
        public List<Type> ValidatorTypes { get; } = new();

        public void RegisterConfigurationVersionValidator<TValidator>() where TValidator : IConfigurationVersionValidator
        {
            lock (ValidatorTypes)
            {
                if (!ValidatorTypes.Contains(typeof(TValidator)))
                {
                    ValidatorTypes.Add(typeof(TValidator));
                }
            }
        }
    }

    /// <summary>One validation message; <see cref="Entity"/> is null for messages of a whole-configuration validator.</summary>
    public sealed record ConfigurationValidationMessage(EntityBase? Entity, ObjectValidationErrorType? Type, string Message)
    {
        public override string ToString() =>
            (Type is null ? "Warning" : Type.ToString()) + ": " + Message
            + (Entity is null ? string.Empty : $" [{Entity.GetType().Name} '{Entity.Name}']");
    }

    /// <summary>The errors and warnings of a validation run.</summary>
    public sealed class ConfigurationValidationResult
    {
        public List<ConfigurationValidationMessage> Errors { get; } = new();

        /// <summary>Warnings carry no type (Type is null).</summary>
        public List<ConfigurationValidationMessage> Warnings { get; } = new();
    }

    /// <summary>
    /// Validates every entity of a store the way the host does when a configuration version is saved:
    /// 1. attribute rules: [Required] and [PositiveValue] on public and private properties;
    /// 2. each entity's OnValidate(IObjectValidationContext), then OnValidate(IConfigurationVersionObjectValidationContext);
    /// 3. the validators registered in <see cref="ConfigurationApplicationModuleSetup"/>.
    /// </summary>
    public static class ConfigurationVersionValidation
    {
        /// <summary>
        /// Validates the store. Without <paramref name="setup"/>, the <see cref="ConfigurationApplicationModuleSetup"/>
        /// registered in the running host (<see cref="HostServices"/>) gives the validators, if any.
        /// </summary>
        public static ConfigurationValidationResult Validate(IEntityStore store, ConfigurationApplicationModuleSetup? setup = null)
        {
            ArgumentNullException.ThrowIfNull(store);
            setup ??= HostServices.Services?.GetService<ConfigurationApplicationModuleSetup>();
            var result = new ConfigurationValidationResult();
            List<EntityBase> entities = store.ToList();

            foreach (EntityBase entity in entities)
            {
                var context = new EntityContext(entity, store, result);
                ValidateAttributes(entity, context);
                entity.RunObjectValidation(context);
                entity.RunConfigurationVersionValidation(context);
            }

            Type[] validatorTypes;
            if (setup is null)
            {
                validatorTypes = Array.Empty<Type>();
            }
            else
            {
                lock (setup.ValidatorTypes)
                {
                    validatorTypes = setup.ValidatorTypes.ToArray();
                }
            }

            var versionContext = new VersionContext(store, result);
            foreach (Type validatorType in validatorTypes)
            {
                var validator = (IConfigurationVersionValidator)(HostServices.Services is { } services
                    ? ActivatorUtilities.CreateInstance(services, validatorType)
                    : Activator.CreateInstance(validatorType)!);
                validator.Validate(versionContext);
            }

            return result;
        }

        private static void ValidateAttributes(EntityBase entity, EntityContext context)
        {
            foreach (PropertyInfo property in GetAllProperties(entity.GetType()))
            {
                var required = property.GetCustomAttribute<RequiredAttribute>(inherit: true);
                var positive = property.GetCustomAttribute<PositiveValueAttribute>(inherit: true);
                if (required is null && positive is null)
                {
                    continue;
                }

                object? value = property.GetValue(entity);
                string owner = $"{entity.GetType().Name} '{entity.Name}'";
                if (required is not null && !required.IsValid(value))
                {
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error,
                        $"{owner}: the property {property.Name} is required."));
                }

                if (positive is not null && ToNumber(value) is double number
                    && (number < 0 || (number == 0 && !positive.AllowZero)))
                {
                    string rule = positive.AllowZero ? "positive or zero" : "strictly positive";
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error,
                        $"{owner}: the property {property.Name} must be {rule} (value: {value})."));
                }
            }
        }

        // Public and private instance properties, including the private ones declared on base classes.
        private static IEnumerable<PropertyInfo> GetAllProperties(Type type)
        {
            var seen = new HashSet<string>();
            for (Type? current = type; current is not null && current != typeof(object); current = current.BaseType)
            {
                foreach (PropertyInfo property in current.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (property.GetIndexParameters().Length == 0 && property.GetMethod is not null && seen.Add(property.Name))
                    {
                        yield return property;
                    }
                }
            }
        }

        // The value as a number for the positive rule; null for the types the rule does not apply to.
        private static double? ToNumber(object? value) => value switch
        {
            TimeSpan span => span.Ticks,
            byte or sbyte or short or ushort or int or uint or long or ulong or float or double or decimal => Convert.ToDouble(value),
            _ => null,
        };

        private sealed class EntityContext : IConfigurationVersionObjectValidationContext, IValidationWarningSink
        {
            private readonly EntityBase entity;
            private readonly ConfigurationValidationResult result;

            public EntityContext(EntityBase entity, IEntityStore store, ConfigurationValidationResult result)
            {
                this.entity = entity;
                EntityStore = store;
                this.result = result;
            }

            public IEntityStore EntityStore { get; }

            public void AddError(ObjectValidationError error)
            {
                ArgumentNullException.ThrowIfNull(error);
                result.Errors.Add(new ConfigurationValidationMessage(entity, error.Type, error.Message));
            }

            public void AddWarning(string message) => result.Warnings.Add(new ConfigurationValidationMessage(entity, null, message));
        }

        private sealed class VersionContext : IConfigurationVersionValidationContext
        {
            private readonly ConfigurationValidationResult result;

            public VersionContext(IEntityStore store, ConfigurationValidationResult result)
            {
                EntityStore = store;
                this.result = result;
            }

            public IEntityStore EntityStore { get; }

            public void AddError(string message) =>
                result.Errors.Add(new ConfigurationValidationMessage(null, ObjectValidationErrorType.Error, message));
        }
    }
}
