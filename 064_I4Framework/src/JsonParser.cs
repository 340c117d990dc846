using System.Collections.Generic;

namespace System.Text.Json
{
    /// <summary>
    /// Reads a JSON text into plain objects, as the parts that name it (006, 007 and 013, under
    /// this namespace) read them: an object is a Dictionary&lt;string, object&gt;, an array a
    /// List&lt;object&gt;, a string a string, a number a double, true/false a bool, null null.
    /// Text that isn't JSON throws a JsonException.
    /// </summary>
    public class JsonParser
    {
        public object Parse(string json)
        {
            using (JsonDocument document = JsonDocument.Parse(json))
                return ToObject(document.RootElement);
        }

        private static object ToObject(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> map = new Dictionary<string, object>();
                    foreach (JsonProperty property in element.EnumerateObject())
                        map[property.Name] = ToObject(property.Value);
                    return map;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray())
                        list.Add(ToObject(item));
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    return element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}
