// Stand-in for System.Json.JsonPrimitive of the System.Json library (not served; internal here, as no
// caller names it): a string or number value. A float that is NaN or infinite is written as the bare
// NaN / Infinity / -Infinity, as the script the frozen-wave page reads (var waveObjects = [...]) takes them.
using System.Globalization;
using System.Text.Json;

namespace System.Json
{
    internal class JsonPrimitive : JsonValue
    {
        private readonly object _value;

        public JsonPrimitive(string value) => _value = value;
        public JsonPrimitive(int value) => _value = value;
        public JsonPrimitive(ushort value) => _value = value;
        public JsonPrimitive(float value) => _value = value;

        internal override void Write(Utf8JsonWriter writer)
        {
            switch (_value)
            {
                case null:
                    writer.WriteNullValue();
                    break;
                case string text:
                    writer.WriteStringValue(text);
                    break;
                case int number:
                    writer.WriteNumberValue(number);
                    break;
                case ushort number:
                    writer.WriteNumberValue(number);
                    break;
                case float number when float.IsNaN(number) || float.IsInfinity(number):
                    writer.WriteRawValue(number.ToString(CultureInfo.InvariantCulture), true);
                    break;
                case float number:
                    writer.WriteNumberValue(number);
                    break;
            }
        }
    }
}
