// Stand-in for System.Json.JsonValue of the System.Json library (not served): the base of JsonObject,
// JsonArray and JsonPrimitive, with the conversions from the primitive values that callers add and
// ToString() giving the compact JSON text (written by System.Text.Json).
using System.IO;
using System.Text;
using System.Text.Json;

namespace System.Json
{
    public abstract class JsonValue
    {
        internal abstract void Write(Utf8JsonWriter writer);

        public override string ToString()
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream))
                {
                    Write(writer);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static implicit operator JsonValue(string value) => new JsonPrimitive(value);
        public static implicit operator JsonValue(int value) => new JsonPrimitive(value);
        public static implicit operator JsonValue(ushort value) => new JsonPrimitive(value);
        public static implicit operator JsonValue(float value) => new JsonPrimitive(value);
    }
}
