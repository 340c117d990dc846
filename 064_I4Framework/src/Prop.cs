/*
 * Holds the host's process-wide properties. A static constructor fills the paths and ids once, on
 * first use of Prop, from the [Prop] section of the INI file in AppContext.BaseDirectory. Each
 * default is built from the paths set before it. The window, page and argument properties are left
 * for the host to set at start.
 */
using System;
using System.IO;
using System.Windows;

namespace I4Framework
{
    /// <summary>
    /// The host's shared properties. The paths end with a separator, since callers append file
    /// names to them. They come from the [Prop] section of I4Framework.ini beside the program (a
    /// relative value is taken from the program's folder); a missing key keeps the default below.
    /// </summary>
    public static class Prop
    {
        private const string SettingsFileName = "I4Framework.ini";

        public static Window MainWindow { get; set; }
        public static FrameworkElement MainPage { get; set; }
        /// <summary>
        /// Starts as an empty array, not null, so it can be read before the host sets it.
        /// </summary>
        public static string[] CommandLineArguments { get; set; } = new string[0];

        public static string AppRootPath { get; set; }
        public static string AppGlobalRootPath { get; set; }
        public static string AppUsersRootPath { get; set; }
        public static string AppUsersPath { get; set; }
        public static string AppManagerPath { get; set; }
        public static string CommonComPath { get; set; }
        public static string AppConfituresPath { get; set; }
        public static string AppCulture { get; set; }
        public static string AppCulturePath { get; set; }
        public static string AppDictionariesRPath { get; set; }
        public static string AppDictionariesAPath { get; set; }

        public static string AppID { get; set; }
        public static string AppVersion { get; set; }
        public static string AppServiceKey { get; set; }
        public static string MainWindowTitle { get; set; }
        /// <summary>
        /// These flags and sizes aren't read from the INI file. They keep their defaults until
        /// someone sets them.
        /// </summary>
        public static bool IsShowMainWindow { get; set; } = true;
        public static bool IsDoubleClickToMaximize { get; set; } = true;
        public static double WindowNormalWidth { get; set; }
        public static double WindowNormalHeight { get; set; }

        static Prop()
        {
            string exeDir = AppContext.BaseDirectory;
            string file = Path.Combine(exeDir, SettingsFileName);
            // Path.Combine returns v unchanged when v is absolute, so a default built from an
            // earlier absolute path stays as it is. An empty value gives exeDir itself.
            string Dir(string key, string def)
            {
                string v = IniFile.Read(file, "Prop", key, def);
                v = Path.Combine(exeDir, v);
                // For example, exeDir "C:\App\" with "data" gives "C:\App\data\". A value already
                // ending in '/' gets nothing appended.
                return v.EndsWith("\\") || v.EndsWith("/") ? v : v + Path.DirectorySeparatorChar;
            }
            AppRootPath = Dir("AppRootPath", "");
            AppGlobalRootPath = Dir("AppGlobalRootPath", AppRootPath);
            AppUsersRootPath = Dir("AppUsersRootPath", AppGlobalRootPath + "Users");
            AppUsersPath = Dir("AppUsersPath", AppUsersRootPath);
            AppManagerPath = Dir("AppManagerPath", AppRootPath + "AppManager");
            CommonComPath = Dir("CommonComPath", AppRootPath + "CommonCom");
            AppConfituresPath = Dir("AppConfituresPath", AppRootPath + "Configures");
            // The culture is a name, not a path, so it skips Dir. With no key it defaults to
            // "zh-CHT", and AppCulturePath becomes AppRootPath + "zh-CHT\".
            AppCulture = IniFile.Read(file, "Prop", "AppCulture", "zh-CHT");
            AppCulturePath = Dir("AppCulturePath", AppRootPath + AppCulture);
            // Stays relative with no separator added. The default is "zh-CHT/Dictionaries/", which
            // AppDictionariesAPath then appends to AppRootPath.
            AppDictionariesRPath = IniFile.Read(file, "Prop", "AppDictionariesRPath", AppCulture + "/Dictionaries/");
            AppDictionariesAPath = Dir("AppDictionariesAPath", AppRootPath + AppDictionariesRPath);
            // The host's start may replace AppID with the app named in its arguments.
            AppID = IniFile.Read(file, "Prop", "AppID", "");
            AppVersion = IniFile.Read(file, "Prop", "AppVersion", "");
            AppServiceKey = IniFile.Read(file, "Prop", "AppServiceKey", "");
            MainWindowTitle = IniFile.Read(file, "Prop", "MainWindowTitle", "");
        }
    }
}
