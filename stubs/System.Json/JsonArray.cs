// Stand-in for System.Json.JsonArray of the System.Json library (not served): an ordered list of
// values, written as a JSON array.
using System.Collections.Generic;
using System.Text.Json;

namespace System.Json
{
    public class JsonArray : JsonValue
    {
        private readonly List<JsonValue> _items = new List<JsonValue>();

        public int Count => _items.Count;

        public void Add(JsonValue item) => _items.Add(item);

        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteStartArray();
            foreach (var item in _items)
            {
                WriteItem(writer, item);
            }
            writer.WriteEndArray();
        }

        internal static void WriteItem(Utf8JsonWriter writer, JsonValue item)
        {
            if (item == null)
            {
                writer.WriteNullValue();
            }
            else
            {
                item.Write(writer);
            }
        }
    }
}
