/*
 * Keeps settings in INI files: Read parses a whole file into a map keyed by section and key, and
 * caches that map until the file's last write time changes. Write rereads the file's current lines
 * and replaces or inserts a single "key=value" line, then saves all the lines. Save drops the
 * cache entry, so the next Read parses the new text. All three go through one lock, so a read
 * never parses a file halfway through a write by this class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace I4Framework
{
    /// <summary>
    /// Plain INI reading and writing ("[Section]" lines, then "key=value" lines), UTF-8. A write
    /// reads the file afresh and changes only its own line, so sections written by others stay.
    /// </summary>
    internal static class IniFile
    {
        /// <summary>
        /// A single lock guards the cache and every file touched through this class, whichever file
        /// it is.
        /// </summary>
        private static readonly object sync = new object();

        // Parsed files, kept until the file's write time changes.
        private static readonly Dictionary<string, (DateTime time, Dictionary<string, string> map)> cache =
            new Dictionary<string, (DateTime, Dictionary<string, string>)>(StringComparer.OrdinalIgnoreCase);

        public static string Read(string file, string section, string key, string def)
        {
            lock (sync)
            {
                if (!File.Exists(file)) return def;
                DateTime time = File.GetLastWriteTimeUtc(file);
                // A changed write time means the file is parsed again. Otherwise the cached map
                // answers.
                if (!cache.TryGetValue(file, out var entry) || entry.time != time)
                {
                    var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    // Keys above any section header get the section null. null + "]" is "]", so
                    // they are found with a null or empty section.
                    string current = null;
                    foreach (string raw in File.ReadAllLines(file, Encoding.UTF8))
                    {
                        string line = raw.Trim();
                        if (line.StartsWith("[") && line.EndsWith("]")) { current = line.Substring(1, line.Length - 2).Trim(); continue; }
                        int eq = line.IndexOf('=');
                        // The map key joins section and key with "]". For example, "[Prop]"
                        // followed by "AppID = X" stores "Prop]AppID" with the value "X".
                        string name = current + "]" + (eq > 0 ? line.Substring(0, eq).Trim() : "");
                        // A line with no '=' or with nothing before it (eq <= 0) is skipped. For a
                        // repeated key the first line wins. The value is everything after the
                        // first '=', so "a=b=c" gives "b=c".
                        if (eq > 0 && !map.ContainsKey(name)) map[name] = line.Substring(eq + 1).Trim();
                    }
                    cache[file] = entry = (time, map);
                }
                return entry.map.TryGetValue(section + "]" + key, out string value) ? value : def;
            }
        }

        /// <summary>
        /// Clears every cached map, so the next Read parses again even if a file's write time
        /// hasn't changed.
        /// </summary>
        public static void Forget()
        {
            lock (sync) cache.Clear();
        }

        public static void Write(string file, string section, string key, string value)
        {
            lock (sync)
            {
                var lines = new List<string>(File.Exists(file) ? File.ReadAllLines(file, Encoding.UTF8) : new string[0]);
                string current = null;
                // Index just after the last line seen in the matching section. Header lines never
                // set it, so a section with only its header leaves it at -1.
                int sectionEnd = -1;
                for (int i = 0; i < lines.Count; i++)
                {
                    string line = lines[i].Trim();
                    if (line.StartsWith("[") && line.EndsWith("]")) { current = line.Substring(1, line.Length - 2).Trim(); continue; }
                    if (!string.Equals(current, section, StringComparison.OrdinalIgnoreCase)) continue;
                    sectionEnd = i + 1;
                    int eq = line.IndexOf('=');
                    if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        // Only the first matching line is replaced, rewritten as key=value without
                        // its old spacing.
                        lines[i] = key + "=" + value;
                        Save(file, lines);
                        return;
                    }
                }
                if (sectionEnd < 0)
                {
                    int header = lines.FindIndex(l => string.Equals(l.Trim(), "[" + section + "]", StringComparison.OrdinalIgnoreCase));
                    // A missing section is appended at the end, and the key goes straight after
                    // the new header.
                    if (header < 0) { lines.Add("[" + section + "]"); sectionEnd = lines.Count; }
                    else sectionEnd = header + 1;
                }
                lines.Insert(sectionEnd, key + "=" + value);
                // The folder is created only on this insert path. When a line was replaced above,
                // the file already existed.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
                Save(file, lines);
            }
        }

        /// <summary>
        /// Callers already hold the lock, which also covers the cache change here.
        /// </summary>
        private static void Save(string file, List<string> lines)
        {
            File.WriteAllLines(file, lines, Encoding.UTF8);
            cache.Remove(file);
        }
    }
}
