using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Xml;
using I4Framework;
using I4Framework.Serializable;

namespace APPManager
{
    /// <summary>
    /// The AppManager's shared state and helpers: the version type and system-name groups, the
    /// member login state, the app-store settings, the update.xml state file and small file,
    /// window and text helpers.
    /// </summary>
    public static partial class Common
    {
        public enum VersionType { AlgoStars, AlgoStarsOEM, EvviViaOEM, JALRELOR, MCTrader, Other, SolviTec, TOUCHANCE, TW }

        public static VersionType version_type = VersionType.Other;
        public static bool IsTW = false;
        public static bool IsM2 = false;
        public static bool IsTC4 = false;

        /// <summary>System-name prefixes of each product line (I4EventInitialize tests TCSystemName against them), from the permanent data.</summary>
        public static readonly string[] M2_TCSystemName = List("M2_TCSystemName", "AlgoM2,AlgoMaster2");
        public static readonly string[] TW_TCSystemName = List("TW_TCSystemName", "");
        public static readonly string[] TC4_TCSystemName = List("TC4_TCSystemName", "");
        public static readonly List<string> all_mc_system_name = List("MC_TCSystemName", "MCTrader").ToList();

        private static string[] List(string key, string defaultValue) =>
            Func.GetAppGlobalPermanentData(key, defaultValue).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

        // The member login state, set by the login windows and read by MainContent's handlers.
        public static LoginData loginData = new LoginData();
        public static string id = "";
        public static int loginType = 0;
        public static int LoginMCPRO = 0;
        public static bool isGuest = false;
        public static bool bLoginGuest = false;
        public static string pwd_md5 = "";
        public static string pwd_ice = "";
        public static string pwd_save_ice = "";
        public static string tac_server = "";
        public static string tac_server_name = "";
        public static string login_window_title = "";
        public static readonly List<string> list_mobile_section = new List<string>();
        // No pass code is in the repo: the member service gets none.
        public static string pass_code = "";
        public static string TradeBrokerID = "";
        public static bool TCTradeAccountAPI_is_ready = false;
        public static bool hasMCPermission = false;
        public static bool install_teamviewer_enable_mcgo = false;
        public const string separator_PIN = "|PIN|";
        public const string separator_Quote = "|QUOTE|";
        public const string strPINSamePwd = "SAMEPWD";

        // The remote login (the member login window) is the one in force; no setting turns local login on.
        public static string UseLocalLogin = "0";
        public static string SessionType = "";
        public static string EnableCommunicationPassword => Func.GetAppGlobalPermanentData("EnableCommunicationPassword", "0");
        public static string EnableDynamicPassword => Func.GetAppGlobalPermanentData("EnableDynamicPassword", "0");
        public static string AppStoreServletMethod => Func.GetAppGlobalPermanentData("AppStoreServletMethod", "POST");
        // The MultiCharts service key is not in the repo: a value no member's key list holds, so no setting or
        // empty key grants the MC entitlement (the lists are matched with Contains, which an empty key passes).
        public static readonly string mc_service_key = Guid.NewGuid().ToString("N");
        public static string mc_root32 = "";
        public static string mc_root64 = "";
        public static string netVersion = "";
        public static string netRelease = "";
        public static readonly Dictionary<string, string> dict_product_name = new Dictionary<string, string>();

        public static bool IsInRole_Administrator
        {
            get
            {
                try { return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator); }
                catch (Exception) { return false; }
            }
        }

        // The screen's work area, which RestoreWindowPosition keeps the main window inside.
        public static double workingArea_left => SystemParameters.WorkArea.Left;
        public static double workingArea_top => SystemParameters.WorkArea.Top;
        public static double workingArea_right => SystemParameters.WorkArea.Right;
        public static double workingArea_bottom => SystemParameters.WorkArea.Bottom;

        #region update.xml

        /// <summary>
        /// The key update.xml is protected with. It is not in the repo, so a protected update.xml is
        /// not decoded: the file is read and written in its plain form (&lt;root&gt;&lt;property name value/&gt;), which the update chain also reads.
        /// </summary>
        public static string cryptoKey = "";
        public static readonly ReaderWriterLock _readerWriterLock_updateXml = new ReaderWriterLock();
        private static string UpdateXmlPath => Prop.AppRootPath + "update.xml";

        // The protected update.xml's library (SetInit names its folder) and its AES forms: these
        // would decode or encode the file with the code's hidden key, so they stay empty. A
        // protected file is not read (its callers then log the missing decoded copy); the plain
        // form above is read and written instead.
        public static void SetInit(string path) { }

        public static void AesDecryptFile(string source, string target, string key) { }

        public static void AesEncryptFile(string source, string target, string key) { }

        public static void CreateUpdateXml()
        {
            if (!File.Exists(UpdateXmlPath)) WriteUpdateXml(new Property<string, string>());
        }

        /// <summary>The entries of update.xml; empty when it is missing or protected.</summary>
        public static Property<string, string> ReadUpdateXml()
        {
            var map = new Property<string, string>();
            try
            {
                if (File.Exists(UpdateXmlPath) && File.ReadAllText(UpdateXmlPath).TrimStart().StartsWith("<root", StringComparison.OrdinalIgnoreCase))
                    using (XmlReader reader = XmlReader.Create(UpdateXmlPath)) map.ReadXml(reader);
            }
            catch (Exception ex) { Func.SystemLogger(ex, (object)"Common"); }
            return map;
        }

        /// <summary>Writes update.xml; a write that fails is logged, as the update chain logs its other file errors.</summary>
        public static void WriteUpdateXml(IDictionary<string, string> entries)
        {
            try
            {
                var doc = new XmlDocument();
                XmlElement root = doc.CreateElement("root");
                doc.AppendChild(root);
                foreach (var entry in entries)
                {
                    XmlElement e = doc.CreateElement("property");
                    e.SetAttribute("name", entry.Key);
                    e.SetAttribute("value", entry.Value ?? "");
                    root.AppendChild(e);
                }
                doc.Save(UpdateXmlPath);
            }
            catch (Exception ex) { Func.SystemLogger(ex, (object)"Common"); }
        }

        #endregion

        #region Files and INI

        public static string ReadString(string section, string key, string defaultValue, string file, string encoding = "", int size = 1024) =>
            TCoreAPI.Util.ReadString(section, key, defaultValue, file, encoding, size);
        public static bool WriteString(string section, string key, string value, string file, string encoding = "") =>
            TCoreAPI.Util.WriteString(section, key, value, file, encoding);
        public static string ReadValue(string section, string key, string file, string defaultValue) => TCoreAPI.Util.ReadValue(section, key, file, defaultValue);
        public static string[] ReadSections(string file) => TCoreAPI.Util.ReadSections(file);
        public static string[] ReadKeys(string section, string file) => TCoreAPI.Util.ReadKeys(section, file);
        public static string[] ReadKeyValuePairs(string section, string file) => TCoreAPI.Util.ReadKeyValuePairs(section, file);

        /// <summary>Deletes the folder and all in it; false when it could not be deleted.</summary>
        public static bool DeleteDirectory(string path, object owner = null) => WidgetsContainer.Common.DeleteDirectory(path, owner);

        /// <summary>The trading core's program: the TCorePath setting, else TCoreRelease\TCore.exe under the app root.</summary>
        public static string GetTCoreExeFilepath() =>
            Func.GetAppGlobalPermanentData("TCorePath", Prop.AppRootPath + "TCoreRelease\\TCore.exe");

        /// <summary>Finds the MultiCharts folders (32/64 bit) the MC menu items start apps from.</summary>
        public static void ScanDlls()
        {
            mc_root32 = Func.GetAppGlobalPermanentData("MCRoot32", "");
            mc_root64 = Func.GetAppGlobalPermanentData("MCRoot64", "");
        }

        public static void GetSessionType() => SessionType = Func.GetAppGlobalPermanentData("SessionType", "");

        public static void GetNETVersionFromRegistry()
        {
            netVersion = Environment.Version.ToString();
            netRelease = System.Runtime.InteropServices.RuntimeInformation.FrameworkDescription;
        }

        /// <summary>Reads the purchased service keys of the signed-in member into MainContent.AppServiceKeyList.</summary>
        public static void GetAppServiceKeyList()
        {
            object result = "";
            MainContent.memberAPI?.DoSomething(3, 0, "AppServiceKeyList", ref result);
            MainContent.AppServiceKeyList = result as string ?? "";
        }

        /// <summary>The system update check's interval in milliseconds (SystemUpdateTimer setting, in minutes, default 30).</summary>
        public static int GetSystemUpdateTimerTime() =>
            (int.TryParse(Func.GetAppGlobalPermanentData("SystemUpdateTimer", "30"), out int minutes) && minutes > 0 ? minutes : 30) * 60 * 1000;

        /// <summary>A protected pass code is not decoded (its protection is not in the repo): it is left as it is.</summary>
        public static void DecodePassCode() { }

        /// <summary>A reply body: gzip data unpacked, else the bytes as UTF-8.</summary>
        public static string UnpackData(byte[] data)
        {
            if (data == null) return "";
            if (data.Length > 2 && data[0] == 0x1f && data[1] == 0x8b)
            {
                using (var gz = new System.IO.Compression.GZipStream(new MemoryStream(data), System.IO.Compression.CompressionMode.Decompress))
                using (var reader = new StreamReader(gz, Encoding.UTF8)) return reader.ReadToEnd();
            }
            return Encoding.UTF8.GetString(data);
        }

        #endregion

        #region Text

        public static string RSADecrypt(string cipher) => TCoreAPI.Util.RSADecrypt(cipher);

        public static string CreateMD5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input ?? "")).Select(b => b.ToString("X2")));
        }

        public static string Base64Encrypt(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? ""));

        #endregion

        #region Windows and processes

        public static void ShowWindowInCurrentScreen(Window window) => TCoreAPI.Util.ShowWindowInCurrentScreen(window);

        /// <summary>With the permanent data RenderModeSoftwareOnly "1", the window draws without the graphics card.</summary>
        public static void SetRenderModeSoftwareOnly(Visual visual)
        {
            if (Func.GetAppGlobalPermanentData("RenderModeSoftwareOnly", "0") != "1") return;
            Window window = visual as Window;
            if (window == null) return;
            window.SourceInitialized += (s, e) =>
            {
                if (PresentationSource.FromVisual(window) is HwndSource source) source.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
            };
        }

        /// <summary>Starts a MultiCharts app: the program in the MC folder named by tag (its folder and file), with the mode as argument.</summary>
        public static void ExecMCApp(string name, string tag, int mode = 0)
        {
            string path = File.Exists(tag) ? tag : Path.Combine(mc_root64 != "" ? mc_root64 : mc_root32, tag);
            Func.SystemLogger(Define.LogStatus.INFO, "Common", "[ExecMCApp] " + name + " " + path);
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true, WorkingDirectory = Path.GetDirectoryName(path) });
        }

        /// <summary>Starts AppManagerDetector.exe beside the program when it is there.</summary>
        public static void ExecuteAppManagerDetector()
        {
            string path = Prop.AppRootPath + "AppManagerDetector.exe";
            if (File.Exists(path)) Process.Start(new ProcessStartInfo(path) { UseShellExecute = false });
        }

        /// <summary>Registers the trading core's COM components: the core's own RegisterComponents.bat when there is one.</summary>
        public static void RegisterTCoreComponents()
        {
            string bat = Path.Combine(Path.GetDirectoryName(GetTCoreExeFilepath()) ?? "", "RegisterComponents.bat");
            if (File.Exists(bat)) Process.Start(new ProcessStartInfo(bat) { UseShellExecute = true, Verb = "runas" })?.WaitForExit();
        }

        public static void OpenCertificateUrl()
        {
            string url = Func.GetAppGlobalPermanentData("CertificateUrl", "");
            if (url != "") Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }

        /// <summary>Opens the system-update menu's tooltip once an update is waiting.</summary>
        public static void ShowUpdateButtonToolTip()
        {
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                var menu = MainContent.self?.menu_systemUpdate;
                if (menu == null) return;
                menu.ToolTip = new System.Windows.Controls.ToolTip { Content = menu.Header, PlacementTarget = menu, IsOpen = true };
            }));
        }

        #endregion
    }
}
