// Stand-in for the host platform: the polymorphic client data sources (with their JSON type discriminator) and the sources-table columns.
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using FendaVia.Influx.Client.DataSources;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Client
{
    /// <summary>
    /// Base of the data sources of chart series and table widgets. In JSON each one carries its kind in the
    /// "type" property (any position in the object): "scalarTimeSeries", "udScalarTimeSeries", "attachedTimeSeries" or
    /// "sourcesTable". The host reads and writes them with <see cref="DataSourceJsonConverter"/>, one of the MVC JSON
    /// options' converters.
    /// </summary>
    public abstract class DataSourceBase
    {
        [JsonPropertyName("type")]
        public string Type => DataSourceJsonConverter.TypeNameOf(GetType());

        /// <summary>The simulation a duplicated serie shows (written by the module as "__simulationID").</summary>
        [JsonPropertyName("__simulationID")]
        public int? SimulationId { get; set; }
    }

    /// <summary>Reads a data source by its "type" discriminator and writes it with its runtime type.</summary>
    public sealed class DataSourceJsonConverter : JsonConverter<DataSourceBase>
    {
        private static readonly Dictionary<string, Type> Types = new()
        {
            ["scalarTimeSeries"] = typeof(ScalarTimeSeriesDataSource),
            ["udScalarTimeSeries"] = typeof(UDScalarTimeSeriesDataSource),
            ["attachedTimeSeries"] = typeof(AttachedTimeSeriesDataSource),
            ["sourcesTable"] = typeof(SourcesTableDataSource),
        };

        internal static string TypeNameOf(Type type) => Types.First(pair => pair.Value == type).Key;

        public override DataSourceBase? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            JsonObject json = JsonNode.Parse(ref reader)?.AsObject() ?? throw new JsonException("A data source must be a JSON object.");
            string? typeName = json["type"]?.GetValue<string>();
            if (typeName is null || !Types.TryGetValue(typeName, out Type? type))
                throw new JsonException($"Unknown data source type '{typeName}'.");
            return (DataSourceBase?)json.Deserialize(type, options);
        }

        public override void Write(Utf8JsonWriter writer, DataSourceBase value, JsonSerializerOptions options)
        {
            JsonSerializer.Serialize(writer, value, value.GetType(), options);
        }
    }

    /// <summary>Data source of a sources table: its columns.</summary>
    public class SourcesTableDataSource : DataSourceBase
    {
        public IList<EntitiesSourcesTableColumn> Columns { get; set; } = new List<EntitiesSourcesTableColumn>();
    }
}

namespace FendaVia.Influx.Client.DataSources
{
    public class EntitiesSourcesTableColumn
    {
        public string Name { get; set; } = "";

        public EntitiesSourcesTableColumnType Type { get; set; }

        public bool MultiScenarioDisplay { get; set; }

        /// <summary>Group of a column repeated per simulation (written by the module).</summary>
        public string? GroupName { get; set; }

        /// <summary>Simulation shown by a repeated column (written by the module).</summary>
        public int? SimulationId { get; set; }

        /// <summary>Every other JSON property of the column, kept as read.</summary>
        [JsonExtensionData]
        public Dictionary<string, JsonElement>? ExtensionData { get; set; }
    }

    /// <summary>What a column shows. Written as a name, read from a name or a number.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter<EntitiesSourcesTableColumnType>))]
    public enum EntitiesSourcesTableColumnType
    {
        Name,
        DataType,
        Value,
        Quality,
    }
}
