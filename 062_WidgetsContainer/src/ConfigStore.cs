using Newtonsoft.Json;
using Predefine.Domains.Infrastructure.ConfigData;
using System.IO;
using System.Reflection;

namespace WidgetsContainer
{
    /// <summary>
    /// The container's pages, layouts and workspace list, kept as JSON files in the WorkSpace
    /// folder beside the program (a rooted key is a file of its own). Without a key the type's
    /// name is the file name.
    /// </summary>
    internal static class ConfigStore
    {
        private static string PathOf(string key)
        {
            if (Path.IsPathRooted(key))
            {
                return key;
            }
            return new FileInfo(Assembly.GetEntryAssembly().Location).Directory.FullName + "\\WorkSpace\\" + key;
        }

        public static T GetPublicConfig<T>() where T : ConfigDataBase, new()
        {
            return GetPublicConfig<T>(typeof(T).Name);
        }

        /// <summary>The record stored under key, or null when there is none or it cannot be read.</summary>
        public static T GetPublicConfig<T>(string key) where T : ConfigDataBase, new()
        {
            string path = PathOf(key);
            if (!File.Exists(path))
            {
                return null;
            }
            try
            {
                return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static void SavePublicConfig<T>(T configData, string key) where T : ConfigDataBase, new()
        {
            string path = PathOf(key);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(configData, Formatting.Indented));
        }
    }
}
