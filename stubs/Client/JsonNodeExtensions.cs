// Stand-in for the host platform: JsonNode conversion helpers.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Lordetro.Em2s.Application.BuildingBlocks.Json
{
    public static class JsonNodeExtensions
    {
        /// <summary>Deserializes the node into <typeparamref name="T"/>; throws when the node is JSON null.</summary>
        public static T ToObject<T>(this JsonNode node, JsonSerializerOptions? options = null)
        {
            return node.Deserialize<T>(options) ?? throw new JsonException($"The JSON node is null, not a {typeof(T).Name}.");
        }
    }
}
