/*
 * Extension helpers over System.Text.Json nodes: CopyNode returns a new, parentless node tree
 * built by serializing the source node and deserializing it again, and CreateJsonNodeIfNotExist
 * returns the child object under a name, first storing an empty JsonObject when that property is
 * missing or null.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace FendaVia.Influx.Scenario.Services
{
    /// <summary>
    /// https://learn.microsoft.com/en-us/dotnet/standard/serialization/system-text-json/deserialization#deserialize-as-an-instance-of-jsonnode
    /// </summary>
    public static class JsonNodeDuplicator
    {
        public static TNode CopyNode<TNode>(this TNode node) where TNode : JsonNode
        {
            return JsonSerializer.Deserialize<TNode>(node);
        }

        public static JsonObject CreateJsonNodeIfNotExist(this JsonObject jObject, string nodeName)
        {
            if (jObject[nodeName] is null)
            {
                jObject[nodeName] = new JsonObject();
            }
            // An existing child that is an array or a value is kept as it is, and the as-cast then
            // returns null rather than throwing.
            return jObject[nodeName] as JsonObject;
        }
    }
}
