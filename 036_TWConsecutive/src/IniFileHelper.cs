namespace TWConsecutive
{
    /// <summary>
    /// The strategy file TWConsecutive_&lt;login&gt;.ini: one section a strategy, read and written
    /// through the INI functions of TCoreAPI.Util. A null key removes the whole section.
    /// </summary>
    public static class IniFileHelper
    {
        public static string[] ReadSections(string path) => TCoreAPI.Util.ReadSections(path);

        public static string ReadValue(string section, string key, string path, string defaultValue = "") => TCoreAPI.Util.ReadValue(section, key, path, defaultValue);

        public static bool WriteValue(string section, string key, string value, string path) => TCoreAPI.Util.WriteString(section, key, value, path);
    }
}
