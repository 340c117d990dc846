// Stand-in for the local trading core's settings: where the core runs and how the in-process
// simulation behaves. Read from TCoreSim.ini beside the program (see that file).
using System;
using System.Collections.Generic;
using System.IO;

namespace TCoreSim
{
    public static class Settings
    {
        private static readonly object sync = new object();
        private static List<KeyValuePair<string, string>> items;

        /// <summary>Loads a settings file ("key=value" lines, ';' or '#' comments, [sections] ignored).</summary>
        public static void Load(string path)
        {
            var list = new List<KeyValuePair<string, string>>();
            if (File.Exists(path))
            {
                foreach (string raw in File.ReadAllLines(path))
                {
                    string line = raw.Trim();
                    int eq = line.IndexOf('=');
                    if (line.Length == 0 || line[0] == ';' || line[0] == '#' || line[0] == '[' || eq <= 0) continue;
                    list.Add(new KeyValuePair<string, string>(line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim()));
                }
            }
            lock (sync) items = list;
        }

        /// <summary>All values given for a key, in file order.</summary>
        public static List<string> GetAll(string key)
        {
            lock (sync)
            {
                if (items == null) Load(Path.Combine(AppContext.BaseDirectory, "TCoreSim.ini"));
                var values = new List<string>();
                foreach (var kv in items)
                    if (string.Equals(kv.Key, key, StringComparison.OrdinalIgnoreCase)) values.Add(kv.Value);
                return values;
            }
        }

        public static string Get(string key, string defaultValue)
        {
            var values = GetAll(key);
            return values.Count > 0 ? values[values.Count - 1] : defaultValue;
        }
    }
}
