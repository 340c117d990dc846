/*
 * String, JSON and flag-enum helpers, called as static methods or extensions.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Puzzle.Predefine.Utilities
{
    public static class Utility
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static string SerializableToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T DeserializableFromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>The single flags set in a flags value, e.g. Stock | Option gives {Stock, Option}.</summary>
        public static HashSet<T> SplitEnum<T>(T value) where T : struct, System.Enum
        {
            var set = new HashSet<T>();
            long bits = Convert.ToInt64(value);
            foreach (T flag in System.Enum.GetValues(typeof(T)))
            {
                long f = Convert.ToInt64(flag);
                // f & (f - 1) is zero only for a power of two, so zero and combined members are
                // skipped. For example, with value 5 (Stock | Option), flag 4 passes because 4 & 3
                // = 0 and 5 & 4 = 4.
                if (f != 0 && (f & (f - 1)) == 0 && (bits & f) == f)
                    set.Add(flag);
            }
            return set;
        }
    }
}
