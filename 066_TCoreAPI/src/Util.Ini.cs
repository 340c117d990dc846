using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace TCoreAPI
{
    /// <summary>
    /// INI files as the Windows profile API keeps them: "[section]" lines, "key=value" lines,
    /// names matched without case; writing a null value removes the key, a null key the section.
    /// The encoding is the one named ("utf-8", "big5" ...), UTF-8 when none is named.
    /// </summary>
    public static partial class Util
    {
        static readonly object iniLock = new object();

        static Encoding IniEncoding(string encoding)
        {
            // UTF-8 without a byte order mark, so written files start with no BOM.
            if (string.IsNullOrEmpty(encoding)) return new UTF8Encoding(false);
            // GetEncoding throws ArgumentException for a name it cannot supply, and that falls
            // back to UTF-8.
            try { return encoding.Equals("utf-8", StringComparison.OrdinalIgnoreCase) ? new UTF8Encoding(false) : Encoding.GetEncoding(encoding); }
            catch (ArgumentException) { return new UTF8Encoding(false); }
        }

        static List<string> IniLines(string file, string encoding)
        {
            // A null, empty or missing file reads as no lines. Every call reads the file afresh,
            // with no cache.
            return !string.IsNullOrEmpty(file) && File.Exists(file) ? File.ReadAllLines(file, IniEncoding(encoding)).ToList() : new List<string>();
        }

        static string SectionName(string line)
        {
            string t = line.Trim();
            // Text after the first ']' is ignored, so "[a] ;x" is section "a". A line that is not
            // a header gives null.
            return t.StartsWith("[") && t.Contains("]") ? t.Substring(1, t.IndexOf(']') - 1).Trim() : null;
        }

        /// <summary>The lines of a section's body as (index, key, value); index -1 when the section is missing.</summary>
        static int FindSection(List<string> lines, string section, out List<Tuple<int, string, string>> entries)
        {
            entries = new List<Tuple<int, string, string>>();
            int start = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string name = SectionName(lines[i]);
                if (name != null)
                {
                    // Only the first section of that name is used. Its body ends at the next
                    // header.
                    if (start >= 0) break;
                    if (name.Equals(section, StringComparison.OrdinalIgnoreCase)) start = i;
                    continue;
                }
                if (start < 0) continue;
                string t = lines[i].Trim();
                int eq = t.IndexOf('=');
                // Lines starting with ';' and lines with nothing before '=' are not entries.
                if (eq > 0 && !t.StartsWith(";")) entries.Add(Tuple.Create(i, t.Substring(0, eq).Trim(), t.Substring(eq + 1).Trim()));
            }
            return start;
        }

        public static string ReadString(string section, string key, string defaultValue, string file, string encoding = "", int size = 1024)
        {
            lock (iniLock)
            {
                List<Tuple<int, string, string>> entries;
                FindSection(IniLines(file, encoding), section ?? "", out entries);
                var e = entries.FirstOrDefault(x => x.Item2.Equals(key ?? "", StringComparison.OrdinalIgnoreCase));
                string v = e == null ? defaultValue ?? "" : e.Item3;
                // This mirrors the profile API's buffer: at most size - 1 characters. For example,
                // size 1024 keeps 1023.
                return v.Length >= size ? v.Substring(0, size - 1) : v;
            }
        }

        public static string ReadValue(string section, string key, string file, string defaultValue)
        {
            // Note the order: file comes before the default here. The default encoding and a size
            // of 1024 apply.
            return ReadString(section, key, defaultValue, file);
        }

        public static bool WriteString(string section, string key, string value, string file, string encoding = "")
        {
            lock (iniLock)
            {
                try
                {
                    List<string> lines = IniLines(file, encoding);
                    List<Tuple<int, string, string>> entries;
                    int start = FindSection(lines, section, out entries);
                    if (key == null)
                    {
                        // A missing section needs no change and the file is left untouched.
                        if (start < 0) return true;
                        int end = start + 1;
                        while (end < lines.Count && SectionName(lines[end]) == null) end++;
                        // This removes the header and every line up to the next header, comments
                        // and blank lines included.
                        lines.RemoveRange(start, end - start);
                    }
                    else
                    {
                        var e = entries.FirstOrDefault(x => x.Item2.Equals(key, StringComparison.OrdinalIgnoreCase));
                        // The file's own key casing is kept when replacing a value.
                        if (value == null) { if (e != null) lines.RemoveAt(e.Item1); }
                        else if (e != null) lines[e.Item1] = e.Item2 + "=" + value;
                        else if (start < 0) { lines.Add("[" + section + "]"); lines.Add(key + "=" + value); }
                        else lines.Insert(entries.Count > 0 ? entries[entries.Count - 1].Item1 + 1 : start + 1, key + "=" + value);
                    }
                    string dir = Path.GetDirectoryName(Path.GetFullPath(file));
                    if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                    // The file is rewritten, and created if missing, even when no line changed.
                    File.WriteAllLines(file, lines, IniEncoding(encoding));
                    return true;
                }
                catch (Exception ex)
                {
                    // Any failure is logged and reported as false rather than thrown.
                    Logger.Exception("Util", ex);
                    return false;
                }
            }
        }

        public static string[] ReadSections(string file, string encoding = "")
        {
            // Every header in file order, so a repeated section appears more than once.
            lock (iniLock) return IniLines(file, encoding).Select(SectionName).Where(n => n != null).ToArray();
        }

        public static string[] ReadKeys(string section, string file, string encoding = "")
        {
            lock (iniLock)
            {
                List<Tuple<int, string, string>> entries;
                FindSection(IniLines(file, encoding), section ?? "", out entries);
                // Keys of the first section of that name, duplicates included, without comment
                // lines.
                return entries.Select(e => e.Item2).ToArray();
            }
        }

        /// <summary>The section's "key=value" lines.</summary>
        public static string[] ReadKeyValuePairs(string section, string file, string encoding = "")
        {
            lock (iniLock)
            {
                List<Tuple<int, string, string>> entries;
                FindSection(IniLines(file, encoding), section ?? "", out entries);
                return entries.Select(e => e.Item2 + "=" + e.Item3).ToArray();
            }
        }
    }
}
