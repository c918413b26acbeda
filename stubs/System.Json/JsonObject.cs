// Stand-in for System.Json.JsonObject of the System.Json library (not served): named values in the
// order they were added, written as a JSON object.
using System.Collections.Generic;
using System.Text.Json;

namespace System.Json
{
    public class JsonObject : JsonValue
    {
        private readonly List<KeyValuePair<string, JsonValue>> _members = new List<KeyValuePair<string, JsonValue>>();

        public void Add(string key, JsonValue value) => _members.Add(new KeyValuePair<string, JsonValue>(key, value));

        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteStartObject();
            foreach (var member in _members)
            {
                writer.WritePropertyName(member.Key);
                JsonArray.WriteItem(writer, member.Value);
            }
            writer.WriteEndObject();
        }
    }
}
