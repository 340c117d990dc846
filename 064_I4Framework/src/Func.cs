using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using static I4Framework.Define;

namespace I4Framework
{
    /// <summary>
    /// The framework's functions: the log, the message bus, settings and shared objects. The
    /// members that need WPF at run time are in Func.Wpf.cs, so that these run without it.
    /// </summary>
    public static partial class Func
    {
        #region Log

        private static readonly object logSync = new object();
        private static readonly string[] levelNames = { "TRACE", "DEBUG", "INFO", "WARN", "ERROR", "EXCEPTION", "FATAL" };

        /// <summary>The day's log file, Logs\I4Framework_yyyyMMdd.log under the global root.</summary>
        public static string LogFilePath => Path.Combine(Prop.AppGlobalRootPath, "Logs", "I4Framework_" + DateTime.Now.ToString("yyyyMMdd") + ".log");

        public static void SystemLogger(LogStatus status, object owner, params string[] args)
        {
            string who = owner == null ? "" : owner as string ?? owner.GetType().FullName;
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] [{2}] {3}", DateTime.Now, levelNames[(int)status], who,
                string.Join(" ", args ?? new string[0]));
            try
            {
                lock (logSync)
                {
                    string file = LogFilePath;
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.AppendAllText(file, line + Environment.NewLine, Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(line + " (" + ex.Message + ")");
            }
        }

        public static void SystemLogger(LogStatus status, string message) => SystemLogger(status, null, message);

        public static void SystemLogger(object owner, string message) => SystemLogger(LogStatus.INFO, owner, message);

        public static void SystemLogger(Exception ex, object owner = null) =>
            SystemLogger(LogStatus.EXCEPTION, owner, ex.Message + Environment.NewLine + ex.StackTrace);

        #endregion

        #region Message bus

        private static readonly Dictionary<string, List<object>> receivers = new Dictionary<string, List<object>>();
        private static readonly ConcurrentDictionary<Type, MethodInfo> handlers = new ConcurrentDictionary<Type, MethodInfo>();

        /// <summary>Adds the receiver to the group. The flag is kept for callers; they all pass false.</summary>
        public static void RegisterMessage(object receiver, string msgGroup, bool flag = false)
        {
            if (receiver == null || msgGroup == null) return;
            lock (receivers)
            {
                if (!receivers.TryGetValue(msgGroup, out var list)) receivers[msgGroup] = list = new List<object>();
                if (!list.Contains(receiver)) list.Add(receiver);
            }
        }

        public static void UnRegisterMessage(object receiver, string msgGroup)
        {
            if (msgGroup == null) return;
            lock (receivers)
            {
                if (receivers.TryGetValue(msgGroup, out var list) && list.Remove(receiver) && list.Count == 0) receivers.Remove(msgGroup);
            }
        }

        public static void UnRegisterAllMessage(object receiver)
        {
            lock (receivers)
            {
                foreach (string group in receivers.Keys.ToList()) UnRegisterMessage(receiver, group);
            }
        }

        /// <summary>
        /// Hands the message to OnFrameworkMessageEx(sender, MessageType, MsgData, Group) of every
        /// receiver of the group: on the receiver's dispatcher where it is a UI object (at once when
        /// already on its thread), else on the calling thread.
        /// </summary>
        public static void SendMessage(object sender, MessageType msgType, object msgData = null, object msgGroup = null) =>
            Send(sender, msgType, msgData, msgGroup?.ToString(), -1);

        private static void Send(object sender, MessageType msgType, object msgData, string msgGroup, int priority)
        {
            if (msgGroup == null) return;
            object[] targets;
            lock (receivers)
            {
                if (!receivers.TryGetValue(msgGroup, out var list)) return;
                targets = list.ToArray();
            }
            foreach (object receiver in targets)
            {
                MethodInfo handler = handlers.GetOrAdd(receiver.GetType(), t => t.GetMethod("OnFrameworkMessageEx",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new[] { typeof(object), typeof(MessageType), typeof(object), typeof(object) }, null));
                if (handler == null) continue;
                object[] args = { sender, msgType, msgData, msgGroup };
                if (dispatcherObjectType != null && dispatcherObjectType.IsInstanceOfType(receiver))
                    DeliverOnDispatcher(receiver, handler, args, priority);
                else
                    Deliver(receiver, handler, args);
            }
        }

        private static void Deliver(object receiver, MethodInfo handler, object[] args)
        {
            try
            {
                handler.Invoke(receiver, args);
            }
            catch (TargetInvocationException ex)
            {
                SystemLogger(LogStatus.EXCEPTION, receiver, "[OnFrameworkMessageEx] " + args[3] + " " + ex.InnerException);
            }
        }

        #endregion

        #region Settings

        private const string PermanentDataFileName = "I4Framework.PermanentData.xml";
        private const string UserSettingFileName = "UserSetting.ini";
        private const string CommonSection = "AppCommonProperty", AppSection = "AppProperty";

        private static string CommonFile => Path.Combine(Prop.AppGlobalRootPath, UserSettingFileName);
        private static string CommonDefaultFile => Path.Combine(Prop.AppRootPath, "UserSetting_default.ini");
        private static string AppFile => Path.Combine(Prop.AppRootPath, UserSettingFileName);

        /// <summary>A common (all apps') property: UserSetting.ini under the global root, else its shipped default.</summary>
        public static string GetAppCommonProperty(string key, string defaultValue) =>
            IniFile.Read(CommonFile, CommonSection, key, null) ?? GetAppCommonDefaultProperty(key, defaultValue);

        public static T GetAppCommonProperty<T>(string key, T defaultValue) => To(GetAppCommonProperty(key, (string)null), defaultValue);

        /// <summary>The shipped default: UserSetting_default.ini beside the program.</summary>
        public static string GetAppCommonDefaultProperty(string key, string defaultValue) =>
            IniFile.Read(CommonDefaultFile, CommonSection, key, defaultValue);

        /// <summary>Writes the property. The flag and owner are kept for callers; they pass false and null.</summary>
        public static void SetAppCommonProperty(string key, object value, bool flag = false, object owner = null) =>
            IniFile.Write(CommonFile, CommonSection, key, value?.ToString() ?? "");

        public static void ReloadAppCommonProperty() => IniFile.Forget();

        /// <summary>This app's own property: UserSetting.ini under the app root.</summary>
        public static string GetAppProperty(string key, string defaultValue) => IniFile.Read(AppFile, AppSection, key, defaultValue);

        public static void SetAppProperty(string key, object value, bool flag = false, object owner = null) =>
            IniFile.Write(AppFile, AppSection, key, value?.ToString() ?? "");

        /// <summary>
        /// I4Framework.PermanentData.xml under the global root: &lt;property name="key" value="value"/&gt;
        /// entries, the first attribute the key and the last the value. The file is read once, and
        /// again when reload is set.
        /// </summary>
        public static string GetAppGlobalPermanentData(string key, string defaultValue = "", bool reload = false) =>
            PermanentData(Path.Combine(Prop.AppGlobalRootPath, PermanentDataFileName), reload).LookupXml(key) ?? defaultValue;

        public static T GetAppGlobalPermanentData<T>(string key, T defaultValue, bool reload = false) =>
            To(GetAppGlobalPermanentData(key, null, reload), defaultValue);

        public static void SetAppGlobalPermanentData(string key, string value) =>
            SetPermanentData(Path.Combine(Prop.AppGlobalRootPath, PermanentDataFileName), key, value);

        /// <summary>The same file under this app's root.</summary>
        public static string GetAppPermanentData(string key, string defaultValue = "") =>
            PermanentData(Path.Combine(Prop.AppRootPath, PermanentDataFileName), false).LookupXml(key) ?? defaultValue;

        public static T GetAppPermanentData<T>(string key, T defaultValue) => To(GetAppPermanentData(key, null), defaultValue);

        public static void SetAppPermanentData(string key, string value) =>
            SetPermanentData(Path.Combine(Prop.AppRootPath, PermanentDataFileName), key, value);

        private static readonly Dictionary<string, XmlDictionary> permanentData =
            new Dictionary<string, XmlDictionary>(StringComparer.OrdinalIgnoreCase);

        private static XmlDictionary PermanentData(string file, bool reload)
        {
            lock (permanentData)
            {
                if (!reload && permanentData.TryGetValue(file, out var map)) return map;
                return permanentData[file] = new XmlDictionary(Path.GetDirectoryName(file), Path.GetFileName(file), "property");
            }
        }

        private static void SetPermanentData(string file, string key, string value)
        {
            lock (permanentData)
            {
                XDocument doc = File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("PermanentData"));
                XElement entry = doc.Root.Elements("property").FirstOrDefault(e => e.FirstAttribute?.Value == key);
                if (entry == null) doc.Root.Add(new XElement("property", new XAttribute("name", key), new XAttribute("value", value ?? "")));
                else entry.LastAttribute.Value = value ?? "";
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                doc.Save(file);
                PermanentData(file, true);
            }
        }

        private static T To<T>(string value, T defaultValue) =>
            value == null ? defaultValue : (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);

        #endregion

        #region Shared objects

        private static readonly ConcurrentDictionary<string, object> shares = new ConcurrentDictionary<string, object>();

        /// <summary>The object published under the name, or null.</summary>
        public static object Share(string name) => shares.TryGetValue(name, out object value) ? value : null;

        /// <summary>Publishes an object for other parts (e.g. the dock host's "DockTrader.TradeAPI").</summary>
        public static void Share(string name, object value) => shares[name] = value;

        public static bool HasShare(string name) => shares.ContainsKey(name);

        #endregion
    }
}
