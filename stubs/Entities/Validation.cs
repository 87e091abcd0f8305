// Stand-in for the host platform: entity validation contexts, errors and helpers (FendaVia.Em2s).
namespace FendaVia.Em2s
{
    /// <summary>Collects the validation messages of one entity.</summary>
    public interface IObjectValidationContext
    {
        void AddError(ObjectValidationError error);
    }

    /// <summary>Validation context of an entity within a whole configuration version.</summary>
    public interface IConfigurationVersionObjectValidationContext : IObjectValidationContext
    {
        IEntityStore EntityStore { get; }
    }

    /// <summary>Implemented by the host's contexts that can also keep warnings (see <see cref="ValidationContextExtensions.AddWarning"/>).</summary>
    internal interface IValidationWarningSink
    {
        void AddWarning(string message);
    }

    public enum ObjectValidationErrorType
    {
        Error,
        Blocking,
        ConflictWith,
        NotRunnable,
    }

    public class ObjectValidationError
    {
        public ObjectValidationError(ObjectValidationErrorType type, string message)
        {
            Type = type;
            Message = message;
        }

        public ObjectValidationErrorType Type { get; }

        public string Message { get; }

        public override string ToString() => $"{Type}: {Message}";
    }

    public static class ValidationContextExtensions
    {
        /// <summary>Adds an error of type <see cref="ObjectValidationErrorType.Error"/>.</summary>
        public static void AddError(this IObjectValidationContext context, string message)
        {
            ArgumentNullException.ThrowIfNull(context);
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, message));
        }

        /// <summary>Adds a warning; only the host's own validation contexts keep warnings.</summary>
        public static void AddWarning(this IObjectValidationContext context, string message)
        {
            ArgumentNullException.ThrowIfNull(context);
            if (context is not IValidationWarningSink sink)
            {
                throw new NotSupportedException($"{context.GetType().Name} cannot keep warnings; use the host's validation context.");
            }

            sink.AddWarning(message);
        }
    }

    public static class ValidationHelper
    {
        /// <summary>Throws <see cref="ArgumentNullException"/> when the value is null.</summary>
        public static void IsNotNull<T>(this T value, string? name = null)
        {
            if (value is null)
            {
                throw new ArgumentNullException(name ?? "value");
            }
        }

        /// <summary>Throws <see cref="ArgumentOutOfRangeException"/> when the value is below the minimum.</summary>
        public static void IsGreaterOrEqualThan<T>(this T value, T minimum, string? name = null) where T : IComparable<T>
        {
            if (value is null || value.CompareTo(minimum) < 0)
            {
                throw new ArgumentOutOfRangeException(name ?? "value", value, $"The value must be greater than or equal to {minimum}.");
            }
        }
    }

    /// <summary>Display name of an entity class or property, named by a resource class and key (nothing here reads it).</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class LocalizableDisplayNameAttribute : Attribute
    {
        public LocalizableDisplayNameAttribute(Type resourceType, string resourceName)
        {
        }
    }
}
