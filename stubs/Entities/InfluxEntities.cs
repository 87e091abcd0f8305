// Stand-in for the host platform: Influx entity bases and helpers of FendaVia.Influx (InfluxEntity, MultiScenarioEntity, ClientEntity, environment, user-scenario info contracts).
using FendaVia.Em2s;

namespace FendaVia.Influx
{
    /// <summary>Base of the Influx configuration entities.</summary>
    public abstract class InfluxEntity : EntityBase
    {
        protected InfluxEntity()
        {
        }
    }

    /// <summary>Base of the multi-scenario entities.</summary>
    public abstract class MultiScenarioEntity : InfluxEntity
    {
    }

    /// <summary>An entity as the client sees it (id and name).</summary>
    public class ClientEntity
    {
        public ClientEntity(EntityBase entity)
        {
            ArgumentNullException.ThrowIfNull(entity);
            Id = entity.Id;
            Name = entity.Name;
        }

        public Guid Id { get; set; }

        public string Name { get; set; }
    }

    /// <summary>Information about a user scenario, served to other host parts.</summary>
    public interface IUserScenarioInfo
    {
    }

    public interface IUserScenarioInfoService
    {
        Task<IUserScenarioInfo?> GetUserScenarioInfoAsync(int simulationId);
    }

    /// <summary>
    /// Serializes the results of the controller it marks with Newtonsoft.Json (camel case, the types' own Newtonsoft
    /// converters such as StringEnumConverter), while other controllers keep System.Text.Json.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class NewtonsoftJsonConventionAttribute : Attribute, Microsoft.AspNetCore.Mvc.Filters.IResultFilter
    {
        private static readonly Microsoft.AspNetCore.Mvc.Formatters.NewtonsoftJsonOutputFormatter Formatter = new(
            Microsoft.AspNetCore.Mvc.NewtonsoftJson.JsonSerializerSettingsProvider.CreateSerializerSettings(),
            System.Buffers.ArrayPool<char>.Shared,
            new Microsoft.AspNetCore.Mvc.MvcOptions(),
            new Microsoft.AspNetCore.Mvc.MvcNewtonsoftJsonOptions());

        public void OnResultExecuting(Microsoft.AspNetCore.Mvc.Filters.ResultExecutingContext context)
        {
            if (context.Result is Microsoft.AspNetCore.Mvc.ObjectResult result)
            {
                result.Formatters.Add(new Microsoft.AspNetCore.Mvc.Formatters.StringOutputFormatter());
                result.Formatters.Add(Formatter);
            }
        }

        public void OnResultExecuted(Microsoft.AspNetCore.Mvc.Filters.ResultExecutedContext context)
        {
        }
    }

    public static class InfluxEnvironment
    {
        /// <summary>Root folder for model run files; the host sets it (setting "Influx:DataDirectory"). Defaults to a folder in the temp directory.</summary>
        public static string DataDirectory { get; set; } = Path.Combine(Path.GetTempPath(), "InfluxData");
    }

    public static class InfluxEntityExtensions
    {
        /// <summary>The entity's full name: its parent chain's names joined with "/" (see <see cref="EntityBaseExtensions.GetFullName"/>).</summary>
        public static string GetInfluxFullName(this EntityBase entity) => entity.GetFullName() ?? string.Empty;
    }

    public static class StringExtensions
    {
        /// <summary>The text with every character not allowed in a file name replaced by '_'.</summary>
        public static string GetValidStringForFileName(this string value)
        {
            ArgumentNullException.ThrowIfNull(value);
            char[] invalid = Path.GetInvalidFileNameChars();
            return new string(value.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }
    }
}
