using Newtonsoft.Json;

namespace Puzzle.Predefine.Func
{
    public static class JsonExtensions
    {
        public static string Serializable(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// The object that the JSON text describes; with no text, the object it is called on.
        /// </summary>
        public static T Deserializable<T>(this T obj, string json)
        {
            if (string.IsNullOrEmpty(json))
                return obj;
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
