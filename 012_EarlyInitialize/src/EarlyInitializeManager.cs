/*
 * Supplies application paths and settings to the rest of the program, mostly held in static fields
 * that every instance shares. The static constructor sets up the state in a fixed order. It
 * derives the directory paths from the working directory and builds the app-data folder from the
 * system name. It then parses the open/close time history file and reads the system name, UAT flag
 * and unsubscribe timeout. Most other settings are read lazily, first from UserSetting.ini and,
 * when that is empty, from the framework's permanent data. Some of them use a -1 or empty sentinel
 * to decide whether that fallback read reloads, and the Clear methods put the sentinel back.
 */
using Predefine.Interfaces;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services;
using I4Framework;
using static I4Framework.Define;
using Prism.Mvvm;
using Puzzle.Predefine.Enum.Menu;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Xml.Linq;
using Puzzle.Predefine.Utilities;

namespace EarlyInitialize
{
    public class EarlyInitializeManager : BindableBase, IEarlyInitialize, IGobalSetting
    {
        private const string HISTORY_OPEN_CLOSE_TIME_FILE_NAME = "HistoryOpenCloseTime.ini";

        private const string SETTINGS_FILE_NAME = "I4Framework.PermanentData.xml";

        private const string APPINFO_FILE_NAME = "AppInfo.xml";

        private const string SETTINGS_FILE_PROPERTY_ENTRY = "property";

        /// <summary>
        /// Held in write mode only while InitDictionary fills a dictionary, and released in its
        /// finally block.
        /// </summary>
        private static readonly ReaderWriterLockSlim readerWriterLockSlim = new ReaderWriterLockSlim();

        /// <summary>
        /// Maps each symbol to its OpenCloseTime values in file order. It is filled once by the
        /// static constructor and handed out only as a copy by GetHistoryOpenCloseTimeData.
        /// </summary>
        private static readonly Dictionary<string, List<string>> _historyOpenCloseTimeDictionary = new Dictionary<string, List<string>>();

        private static readonly Dictionary<string, string> _settingsDictionary = new Dictionary<string, string>();

        /// <summary>
        /// Holds the key/value pairs from the property elements of AppInfo.xml, filled on the first
        /// GetAppInfo call that finds it empty.
        /// </summary>
        private static readonly Dictionary<string, string> _infosDictionary = new Dictionary<string, string>();

        /// <summary>
        /// Stays null while no settings file has been found, so each access of SettingsFile
        /// searches again.
        /// </summary>
        private static XDocument _settingsFile = null;

        private static XDocument _infosFile = null;

        private static string _tCoreAppManagerExePath_ = string.Empty;

        private static string _appDataPath_ = string.Empty;

        /// <summary>
        /// This static initializer runs before the static constructor body, so InitDirectoryPath
        /// can derive the other paths from the working directory.
        /// </summary>
        private static string _appExeFilePath_ = Environment.CurrentDirectory;

        private static string _tCoreReleasePath_ = string.Empty;

        /// <summary>
        /// Used only when permanent data is read with reload set, so two reloading reads never run
        /// at once.
        /// </summary>
        private static object LockObjectPermanentData = new object();

        private static XDocument SettingsFile
        {
            get
            {
                if (_settingsFile == null)
                {
                    // Looks in the AppManager directory first and then in the working directory.
                    // If neither holds the file, the field stays null.
                    LoadFile(_tCoreAppManagerExePath_, SETTINGS_FILE_NAME, ref _settingsFile);

                    if (_settingsFile == null)
                        LoadFile(Environment.CurrentDirectory, SETTINGS_FILE_NAME, ref _settingsFile);
                }

                return _settingsFile;
            }
        }

        private static XDocument InfosFile
        {
            get
            {
                if (_infosFile == null)
                {
                    // Looks first in the release directory, the parent of the exe directory, and
                    // then falls back to the working directory.
                    LoadFile(_tCoreReleasePath_, APPINFO_FILE_NAME, ref _infosFile);

                    if (_infosFile == null)
                        LoadFile(Environment.CurrentDirectory, APPINFO_FILE_NAME, ref _infosFile);
                }

                return _infosFile;
            }
        }

        public string TCoreAppManagerExePath
        {
            get
            {
                return _tCoreAppManagerExePath_;
            }
        }

        public string AppDataPath
        {
            get
            {
                return _appDataPath_;
            }
        }

        public string AppExeFilePath
        {
            get
            {
                return _appExeFilePath_;
            }
        }

        public string TCoreReleasePath
        {
            get
            {
                return _tCoreReleasePath_;
            }
        }


        static EarlyInitializeManager()
        {
            // This step must come before LoadHistoryOpenCloseTime, because that method reads the
            // AppManager path set here.
            InitDirectoryPath();
            InitTCoreParameters();
            LoadHistoryOpenCloseTime();
            InitGobalSetting();
        }

        private static void LoadHistoryOpenCloseTime()
        {
            // Matches a section header made of exactly one uppercase letter in brackets, such as
            // "[F]".
            Regex rType = new Regex(@"^\[[A-Z]{1}\]$");
            string fullFilename = Path.Combine(_tCoreAppManagerExePath_, HISTORY_OPEN_CLOSE_TIME_FILE_NAME);
            // A missing file leaves the history dictionary empty and raises no error.
            if (File.Exists(fullFilename))
            {
                var fileData = File.ReadAllLines(fullFilename);
                HashSet<string> symbols = new HashSet<string>();
                for (int i = 0; i < fileData.Length; i++)
                {
                    string data = fileData[i].Trim();
                    if (rType.IsMatch(data))
                    {
                        // A new section starts with no symbols, so time lines after it attach only
                        // to symbols listed after it.
                        symbols.Clear();
                        continue;
                    }

                    // Lines that match none of the three forms are skipped.
                    if (data.StartsWith("symbol="))
                    {
                        data = data.Replace("symbol=", string.Empty);
                        symbols.Add(data);
                        continue;
                    }

                    if (data.StartsWith("OpenCloseTime="))
                    {
                        data = data.Replace("OpenCloseTime=", string.Empty);
                        // The value is added to every symbol collected so far in this section. For
                        // "[F]", "symbol=TX", "symbol=MTX", "OpenCloseTime=0845-1345", both TX and
                        // MTX get "0845-1345". A time line that comes before any symbol adds
                        // nothing, and a symbol gets one entry for each time line in its section.
                        foreach (var productType in symbols)
                        {
                            if (!_historyOpenCloseTimeDictionary.ContainsKey(productType))
                            {
                                _historyOpenCloseTimeDictionary.Add(productType, new List<string>());
                            }

                            _historyOpenCloseTimeDictionary[productType].Add(data);
                        }

                        continue;
                    }
                }
            }
        }

        private static void InitDirectoryPath()
        {
            // Each ?. gives null when a parent is missing. For an exe directory C:\A\B\C\D, this
            // yields C:\A, and the release path below yields C:\A\B\C.
            _tCoreAppManagerExePath_ = new DirectoryInfo(_appExeFilePath_).Parent?.Parent?.Parent?.FullName;  // Main: AppManager.exe Path
            _tCoreReleasePath_ = new DirectoryInfo(_appExeFilePath_).Parent?.FullName;        // TCore Release Path
        }

        private static void InitTCoreParameters()
        {
            // The folder name comes from GetAppPermanentData, so the SIM suffix applies. System
            // name "ABC" in a SIM session gives "Master2(ABC_SIM)" under roaming AppData.
            _appDataPath_ = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), $"Master2({GetAppPermanentData("TCSystemName", false)})");
        }

        /// <summary>
        /// Reads a value through the framework. Reading with reload set is serialized on
        /// LockObjectPermanentData, while plain reads are not locked. For TCSystemName only, the
        /// result then gets the session suffix.
        /// </summary>
        public static string GetAppPermanentData(string key, bool reload = false)
        {
            string retStr = "";
            if (reload == true)
            {
                lock (LockObjectPermanentData)
                {

                    retStr = I4Framework.Func.GetAppGlobalPermanentData(key, string.Empty, reload);
                }
            }
            else
            {
                retStr = I4Framework.Func.GetAppGlobalPermanentData(key, string.Empty, reload);
            }

            try
            {
                if (key == "TCSystemName")
                {
                    string SessionType = "";
                    // The path is built by plain concatenation, not Path.Combine, so
                    // AppManagerPath must already end with a separator.
                    string filename = I4Framework.Prop.AppManagerPath + "SessionType.ini";
                    if (File.Exists(filename))
                    {
                        var fileData = File.ReadAllLines(filename);
                        foreach (var data in fileData)
                        {
                            // When the file has several non-blank lines, the last one wins.
                            if (data.Trim() != "")
                                SessionType = data.Trim();
                        }
                    }
                    // Appends the suffix only once, so "ABC" becomes "ABC_SIM" and "ABC_SIM" stays
                    // unchanged.
                    if (SessionType == "SIM" && retStr.EndsWith("_SIM") == false)
                    {
                        retStr += "_SIM";
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors while reading the session file are only traced, and the value read from
                // permanent data is still returned.
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return retStr;
        }

        public static string GetAppInfo(string key)
        {
            // An empty dictionary triggers a load. If AppInfo.xml is missing or has no property
            // elements, the dictionary stays empty and every call tries again.
            if (_infosDictionary.Count == 0)
            {
                InitDictionary(InfosFile?.Root, _infosDictionary);
            }

            if (!_infosDictionary.ContainsKey(key))
            {
                // An unknown key gives an empty string rather than an exception.
                return string.Empty;
            }

            return _infosDictionary[key];
        }
        /// <summary>
        /// Uses each property element's first attribute as the key and its last attribute as the
        /// value. When an element has only one attribute, that attribute serves as both. For
        /// duplicate keys the first one wins. On an exception the error is logged, and entries
        /// added before the failure stay.
        /// </summary>
        private static void InitDictionary(XElement rootNode, Dictionary<string, string> dictionary)
        {
            if (rootNode == null)
            {
                return;
            }

            try
            {
                readerWriterLockSlim.EnterWriteLock();
                // The Element check skips the loop when the root has no property children.
                if (rootNode != null && rootNode.Element(SETTINGS_FILE_PROPERTY_ENTRY) != null)
                {
                    foreach (var xmlElement in rootNode.Elements(SETTINGS_FILE_PROPERTY_ENTRY))
                    {
                        if (!dictionary.ContainsKey(xmlElement.FirstAttribute.Value))
                        {
                            dictionary.Add(xmlElement.FirstAttribute.Value, xmlElement.LastAttribute.Value);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, Application.Current, $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
            finally
            {
                // The lock is released only if it is held, so a failure in EnterWriteLock does not
                // lead to a second exception from ExitWriteLock.
                if (readerWriterLockSlim.IsWriteLockHeld)
                {
                    readerWriterLockSlim.ExitWriteLock();
                }
            }

        }

        private static void LoadFile(string path, string fileName, ref XDocument xmlFile)
        {
            try
            {
                var fullFilename = Path.Combine(path, fileName);
                if (!File.Exists(fullFilename))
                {
                    // A missing file returns early and leaves the ref argument as it was, so the
                    // caller can try the next directory.
                    return;
                }
                xmlFile = XDocument.Load(fullFilename);
            }
            catch (Exception ex)
            {
                // Any load or parse error is traced, and the document stays as it was.
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// This and the next two dictionaries are static, so assigning through any instance
        /// replaces the dictionary for all instances.
        /// </summary>
        private static Dictionary<string, int> breakRefMultiple = new Dictionary<string, int>();
        public Dictionary<string, int> BreakRefMultiple
        {
            get { return breakRefMultiple; }
            set
            {
                breakRefMultiple = value;
            }
        }

        private static Dictionary<string, decimal> breakRefPercent = new Dictionary<string, decimal>();
        public Dictionary<string, decimal> BreakRefPercent
        {
            get { return breakRefPercent; }
            set
            {
                breakRefPercent = value;
            }
        }

        private static Dictionary<string, List<decimal>> _TASPriceLimit = new Dictionary<string, List<decimal>>();
        public Dictionary<string, List<decimal>> TASPriceLimit
        {
            get { return _TASPriceLimit; }
            set
            {
                _TASPriceLimit = value;
            }
        }

        /// <summary>
        /// The value -1 cast to the enum means "not read yet". Once the value is read, later gets
        /// return the cached value until ClearMarginIsIntegerType.
        /// </summary>
        private static MarginIsIntegerTypeEnum marginIsIntegerType = (MarginIsIntegerTypeEnum)(-1);
        public MarginIsIntegerTypeEnum MarginIsIntegerType
        {
            get
            {
                bool Readed = false;
                if ((int)marginIsIntegerType == -1)
                {
                    Readed = true;
                }
                if (Readed)
                {
                    string filename = I4Framework.Prop.AppGlobalRootPath + "UserSetting.ini";
                    // UserSetting.ini section AppManager is checked first. Permanent data is read,
                    // with reload, only when this is empty.
                    string MarginIsInteger = TCoreAPI.Util.ReadString("AppManager", "MarginIsInteger", "", filename, "utf-8", 1024);
                    if (string.IsNullOrEmpty(MarginIsInteger))
                    {
                        MarginIsInteger = EarlyInitializeManager.GetAppPermanentData("MarginIsInteger", Readed);
                    }
                    // An empty value or "0" gives Percent, and any other value, such as "1", gives
                    // Prize.
                    marginIsIntegerType = string.IsNullOrEmpty(MarginIsInteger) || MarginIsInteger == "0" ? MarginIsIntegerTypeEnum.Percent : MarginIsIntegerTypeEnum.Prize;
                }

                return marginIsIntegerType;
            }
            set
            {
                if (marginIsIntegerType == value)
                    return;

                marginIsIntegerType = value;
            }
        }

        /// <summary>
        /// Uses -1 as the not-read marker, in the same way as marginIsIntegerType, but reads
        /// section Common.
        /// </summary>
        private static int shortDollarGreeks = -1;
        public int ShortDollarGreeks
        {
            get
            {
                if (shortDollarGreeks == -1)
                {
                    string filename = I4Framework.Prop.AppGlobalRootPath + "UserSetting.ini";
                    string SDolGreeks = TCoreAPI.Util.ReadString("Common", "ShortDollarGreeks", "", filename, "utf-8", 1024);
                    if (string.IsNullOrEmpty(SDolGreeks))
                        SDolGreeks = I4Framework.Func.GetAppGlobalPermanentData("ShortDollarGreeks", "0", shortDollarGreeks == -1);

                    // Only "1" gives 1. An empty value, "0" or any other text gives 0.
                    if (string.IsNullOrEmpty(SDolGreeks))
                    {
                        shortDollarGreeks = 0; //default
                    }
                    else if (SDolGreeks == "0") //default
                    {
                        shortDollarGreeks = 0;
                    }
                    else if (SDolGreeks == "1")
                    {
                        shortDollarGreeks = 1;
                    }
                    else
                    {
                        shortDollarGreeks = 0; //default
                    }
                }
                return shortDollarGreeks;
            }
            set
            {
                if (shortDollarGreeks == value)
                {
                    return;
                }

                shortDollarGreeks = value;
            }
        }

        /// <summary>
        /// Going through the setter puts back -1, so the next get reads the files again. The change
        /// notification makes bound views ask for the value again.
        /// </summary>
        public void ClearShortDollarGreeks()
        {
            ShortDollarGreeks = -1;
            this.RaisePropertyChanged("ShortDollarGreeks");
        }

        public void ClearMarginIsIntegerType()
        {
            MarginIsIntegerType = (MarginIsIntegerTypeEnum)(-1);
            this.RaisePropertyChanged("MarginIsIntegerType");
        }
        /// <summary>
        /// Nothing is cached here, so every get reads UserSetting.ini and, when that is empty,
        /// reloads permanent data.
        /// </summary>
        public MenuGroupItems OrderBoxType
        {
            get
            {
                string filename = I4Framework.Prop.AppGlobalRootPath + "UserSetting.ini";
                string OrderBoxType = TCoreAPI.Util.ReadString("AppManager", "OrderBoxType", null, filename, "utf-8", 1024);
                if (string.IsNullOrEmpty(OrderBoxType))
                {
                    OrderBoxType = EarlyInitializeManager.GetAppPermanentData("OrderBoxType", true);
                }
                // An empty value or "0" gives LayoutManagerPage. Any other value gives
                // OrderBoxLayoutManagerPage, which becomes FlashOrderBoxPage when the
                // FlashOrderBoxLite permission is "1".
                MenuGroupItems orderBoxType = string.IsNullOrEmpty(OrderBoxType) || OrderBoxType == "0" ? MenuGroupItems.LayoutManagerPage : MenuGroupItems.OrderBoxLayoutManagerPage;
                if (orderBoxType == MenuGroupItems.OrderBoxLayoutManagerPage && widgetPermission.ContainsKey("FlashOrderBoxLite") && widgetPermission["FlashOrderBoxLite"] == "1")
                {
                    orderBoxType = MenuGroupItems.FlashOrderBoxPage;
                }

                return orderBoxType;
            }
        }

        /// <summary>
        /// Unlike marginIsIntegerType, the getter reads the file on every call. The -1 marker only
        /// decides whether the permanent-data fallback reloads, so a value assigned through the
        /// setter is replaced by the file value on the next get.
        /// </summary>
        private static OrderBoxClickTypeEnum orderBoxClickType = (OrderBoxClickTypeEnum)(-1);
        public OrderBoxClickTypeEnum OrderBoxClickType
        {
            get
            {
                bool Readed = false;
                if ((int)orderBoxClickType == -1)
                {
                    Readed = true;
                }

                string filename = I4Framework.Prop.AppGlobalRootPath + "UserSetting.ini";
                string OrderBoxClickType = TCoreAPI.Util.ReadString("AppManager", "OrderBoxClickType", null, filename, "utf-8", 1024);

                if (string.IsNullOrEmpty(OrderBoxClickType))
                {
                    OrderBoxClickType = EarlyInitializeManager.GetAppPermanentData("OrderBoxClickType", Readed);
                }

                // An empty value or "0" gives DirectClick, and any other value gives DoubleClick.
                orderBoxClickType = string.IsNullOrEmpty(OrderBoxClickType) || OrderBoxClickType == "0" ? OrderBoxClickTypeEnum.DirectClick : OrderBoxClickTypeEnum.DoubleClick;
                return orderBoxClickType;
            }
            set
            {
                if (orderBoxClickType == value)
                    return;

                orderBoxClickType = value;
            }
        }

        public void ClearOrderBoxClickType()
        {
            OrderBoxClickType = (OrderBoxClickTypeEnum)(-1);
            this.RaisePropertyChanged("OrderBoxClickType");
        }

        /// <summary>
        /// This is an instance field, unlike most of the state in this class, so each instance
        /// keeps its own value.
        /// </summary>
        private int _UseDirectX = 1;
        public int UseDirectX
        {
            get
            {
                return _UseDirectX; //預設值
            }
            set
            {
                if (_UseDirectX == value)
                {
                    return;
                }

                _UseDirectX = value;
            }
        }

        /// <summary>
        /// InitGobalSetting replaces this only when the TimeToUnSub permanent value parses as an
        /// integer.
        /// </summary>
        private static int timeToUnSub = 600000; //預設600秒
        public int TimeToUnSub
        {
            get
            {
                return timeToUnSub;
            }
        }

        /// <summary>
        /// Caches resolved resource strings by key. The default given on the first lookup of a key
        /// decides its cached value.
        /// </summary>
        private static Dictionary<string, string> i4ResourceCache = new Dictionary<string, string>();

        private static string systemName = string.Empty;

        public string SystemName
        {
            get
            {
                return systemName;
            }
        }

        private static bool isUAT = false;
        public bool IsUAT
        {
            get
            {
                return isUAT;
            }
        }

        /// <summary>
        /// The value -1 marks that the next get should reload permanent data.
        /// </summary>
        private static int _AvgPriceShowDigitLength = -1;
        public int AvgPriceShowDigitLength
        {
            get
            {
                // The TW version always shows 3 digits and skips the lookup.
                if (VersionType == "TW")
                    return 3;
                bool Readed = false;
                if (_AvgPriceShowDigitLength == -1)
                {
                    Readed = true;
                }
                // TryParse writes straight into the field. The value "4" stores and returns 4, and
                // later gets read without reload. Unparseable text stores 0 and returns 0.
                if (int.TryParse(EarlyInitializeManager.GetAppPermanentData("AvgPriceShowDigitLength", Readed), out _AvgPriceShowDigitLength))
                {
                    return _AvgPriceShowDigitLength;
                }

                return 0;
            }
            set
            {
                if (_AvgPriceShowDigitLength == value)
                {
                    return;
                }

                _AvgPriceShowDigitLength = value;
            }
        }

        /// <summary>
        /// Unlike the other Clear methods, this raises no change notification.
        /// </summary>
        public void ClearAvgPriceShowDigitLength()
        {
            AvgPriceShowDigitLength = -1;
        }

        public string GreeksList { get; set; } = "";

        /// <summary>
        /// Read once during type initialization, before the static constructor body runs.
        /// </summary>
        private static string VersionType = I4Framework.Func.GetAppGlobalPermanentData("VersionType", "");

        /// <summary>
        /// The getter always returns the permanent-data value and never this field. The field only
        /// decides whether that read reloads, which happens while it is empty.
        /// </summary>
        private static string _MarginLevelCal = "";
        public string MarginLevelCal
        {
            get
            {
                bool Readed = false;
                if (_MarginLevelCal == "")
                {
                    Readed = true;
                }

                string MarginLevelCal = EarlyInitializeManager.GetAppPermanentData("MarginLevelCal", Readed);
                if (string.IsNullOrEmpty(MarginLevelCal))
                {
                    // An empty value defaults to "1".
                    MarginLevelCal = "1";
                }
                return MarginLevelCal;
            }
            set
            {
                if (_MarginLevelCal == value)
                {
                    return;
                }

                _MarginLevelCal = value;
            }
        }




        /// <summary>
        /// Only the reference is readonly. The getter returns this shared list, so a caller that
        /// changes it changes it for everyone.
        /// </summary>
        private static readonly List<int> technologyChartAutoRefreshSeconds = new List<int> { 5, 15, 30, 60 };
        private static readonly int technologyChartSmoothPointCount = 100; // 圖表平滑處理參數:保留了多少比資料數

        public List<int> TechnologyChartAutoRefreshSeconds
        {
            get
            {
                return technologyChartAutoRefreshSeconds;
            }
        }

        public int TechnologyChartSmoothPointCount
        {
            get
            {
                return technologyChartSmoothPointCount;
            }
        }

        /// <summary>
        /// 初始化設定
        /// </summary>
        private static void InitGobalSetting()
        {
            // This goes through GetAppPermanentData, so it carries the SIM suffix.
            systemName = GetAppPermanentData("TCSystemName");
            // The check ignores case. "abc_uat" is UAT, but in a SIM session "ABCUAT" becomes
            // "ABCUAT_SIM" and is not UAT.
            isUAT = systemName.ToUpper().EndsWith("UAT");

            int timeToUnSubValue;
            if (int.TryParse(GetAppPermanentData("TimeToUnSub"), out timeToUnSubValue))
            {
                timeToUnSub = timeToUnSubValue;
            }
        }

        /// <summary>
        ///  取得國際化清單
        /// </summary>
        /// <param name="key"></param>
        /// <param name="defaultString"></param>
        /// <returns></returns>
        public string GetResource(string key, string defaultString)
        {
            // Any exception returns defaultString, and nothing is cached for that key.
            try
            {
                if (!i4ResourceCache.ContainsKey(key))
                {
                    i4ResourceCache[key] = I4Framework.Func.GetResource(key, defaultString).ToString();
                }

                return i4ResourceCache[key];
            }
            catch (Exception)
            {
                return defaultString;
            }
        }

        public Dictionary<string, List<string>> GetHistoryOpenCloseTimeData()
        {
            // Deep copy
            string jsonString = Utility.SerializableToJson(_historyOpenCloseTimeDictionary);
            // The JSON round trip gives the caller its own copy, so changes to it never reach the
            // shared static dictionary.
            return Utility.DeserializableFromJson<Dictionary<string, List<string>>>(jsonString);
        }

        private static Dictionary<string, string> widgetPermission = new Dictionary<string, string>();
        public Dictionary<string, string> WidgetPermission
        {
            get
            {
                return widgetPermission;
            }
            set
            {
                if (widgetPermission == value)
                {
                    return;
                }

                widgetPermission = value;
            }
        }
        public string GetWidgetPermission(string WidgetControlName)
        {
            if (WidgetPermission.ContainsKey(WidgetControlName))
                return WidgetPermission[WidgetControlName];
            // An unknown widget name gives an empty string.
            return "";
        }

        #region IGobalSetting
        /// <summary>
        /// These backing fields are static, so the IGobalSetting values are shared by all
        /// instances.
        /// </summary>
        private static QuoteTypeEnum _QuoteType = QuoteTypeEnum.Normal;

        private static string _ServerDate = "";
        private static string _ServerTime = "";
        private static string _ReplaySpeed = "";
        private static string _ReplayDataType = "";

        public string GetServerTime()
        {
            return this.ServerTime;
        }

        public string GetServerDate()
        {
            // Falls back to the local date in yyyyMMdd form while ServerDate is null or empty.
            return string.IsNullOrEmpty(this.ServerDate) ? DateTime.Now.ToString("yyyyMMdd") : this.ServerDate;
        }

        public string GetReplaySpeed()
        {
            return this.ReplaySpeed;
        }

        /// <summary>
        /// Reads the key named by Product from section PERIOD of CallAuction.ini. It returns an
        /// empty string when the file is missing, the key is absent, or reading fails.
        /// </summary>
        public string GetCallAuction(string Product)
        {
            string PERIOD = "";
            try
            {
                string filename = I4Framework.Prop.AppGlobalRootPath + "CallAuction.ini";
                if (File.Exists(filename))
                {
                    PERIOD = TCoreAPI.Util.ReadString("PERIOD", Product, "", filename, "utf-8", 1024);
                }
            }
            catch (Exception)
            {
            }
            return PERIOD;
        }

        public QuoteTypeEnum QuoteType
        {
            get
            {
                return _QuoteType;
            }
            set
            {
                if (_QuoteType == value)
                {
                    return;
                }

                _QuoteType = value;
            }
        }
        public string ServerDate
        {
            get
            {
                return _ServerDate;
            }
            set
            {
                if (_ServerDate == value)
                {
                    return;
                }

                _ServerDate = value;
            }
        }
        public string ServerTime
        {
            get
            {
                return _ServerTime;
            }
            set
            {
                if (_ServerTime == value)
                {
                    return;
                }

                _ServerTime = value;
            }
        }
        public string ReplaySpeed
        {
            get
            {
                return _ReplaySpeed;
            }
            set
            {
                if (_ReplaySpeed == value)
                {
                    return;
                }

                _ReplaySpeed = value;
            }
        }

        public string ReplayDataType
        {
            get
            {
                return _ReplayDataType;
            }
            set
            {
                if (_ReplayDataType == value)
                {
                    return;
                }

                _ReplayDataType = value;
            }
        }

        /// <summary>
        /// These auto-properties are per instance and default to false or 0.
        /// </summary>
        public bool HasTG { get; set; }

        public bool HasOG { get; set; }

        public int LeftDayType { get; set; }

        public int IVDisplayType { get; set; }

        public int DeltaDisplayType { get; set; }

        public int ATMStraddleDisplayType { get; set; }

        public int WingModel { get; set; }
        #endregion
    }
}
