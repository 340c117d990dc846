/*
 * Builds the set of apps to install or update and then runs those installs and updates, using
 * shared static state on MainContent. DetechInstallAppVersion reads the version of each installed
 * app from its AppInfo.xml. PreLoadAppsIdFromServer and LoadAppsIdFromServer fetch the server app
 * list, through a configured list URL or, in LoadAppsIdFromServer's other mode, a servlet post.
 * PreLoadAppsIdFromServer compares server data with installed versions to fill dict_force_update,
 * which a timer later drains one app at a time on the UI thread. CheckUpdateQueue and
 * CheckUpdateQueue2 drain update_queue in a similar one-app-per-call way.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using APPManager.Download;
using I4Framework.Serializable;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Builds a map from app folder name to the APPVER value in that folder's AppInfo.xml,
        /// scanning each subfolder of AppFilesPath. A folder whose name is missing, unreadable or
        /// has no APPVER is left out. An error on one folder is logged and the scan moves on. An
        /// error while listing AppFilesPath returns whatever was collected so far, which is an
        /// empty map. Callers use the result as the installed-version lookup.
        /// </summary>
        private static Dictionary<string, string> DetechInstallAppVersion()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();

            try
            {
                Func.SystemLogger(LogStatus.STATUS, Application.Current, "[DetechInstallAppVersion] start");

                // Only direct subfolders are scanned, and each folder name becomes the app id key.
                string[] appDirList = Directory.GetDirectories(AppFilesPath);

                foreach (string appDir in appDirList)
                {
                    try
                    {
                        // 讀取app資料夾
                        DirectoryInfo di = new DirectoryInfo(appDir);

                        // appid 排除非app的資料夾，eg.bin
                        string appId = di.Name;
                        // The test is index greater than zero, so "bin.x" is skipped but a name
                        // starting with a dot, where IndexOf returns 0, is still processed.
                        if (appId.IndexOf('.') > 0) continue;

                        // 安裝檔 AppInfo.xml
                        string xmlFile = appDir + "\\AppInfo.xml";
                        if (!File.Exists(xmlFile)) continue;

                        // 解析安裝檔 AppInfo.xml
                        Property<string, string> propAppInfo = APPManager.Download.AppInfo.GetAppInfoMap(xmlFile, Application.Current, true);
                        if (propAppInfo == null) continue;
                        if (!propAppInfo.ContainsKey("APPVER")) continue;

                        // Indexer assignment, so a repeated key overwrites the earlier value
                        // instead of throwing.
                        dict[appId] = propAppInfo["APPVER"];

                        Func.SystemLogger(LogStatus.STATUS, Application.Current, "[DetechInstallAppVersion] " + appId + " " + propAppInfo["APPVER"]);
                    }
                    catch (Exception ex1)
                    {
                        Func.SystemLogger(LogStatus.EXCEPTION, Application.Current, "[DetechInstallAppVersion] 1 " + ex1.Message + Environment.NewLine + ex1.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, Application.Current, "[PreDetectAppUpdates] " + ex.Message + Environment.NewLine + ex.StackTrace);
            }

            // Returned even after a failure, so callers always receive a dictionary and never
            // null.
            return dict;
        }
        /// <summary>
        /// Runs the server app-list fetch on a new STA thread and fills the static version and
        /// force-update dictionaries from it. On any exception it asks SwitchAppStoreServerUrl for
        /// another server and calls itself again, which starts a fresh thread. It does not retry
        /// when the returned index matches the one recorded on the first failure. On M2 the caller
        /// blocks until the thread finishes, so those dictionaries are filled before the caller
        /// goes on.
        /// </summary>
        private static void PreLoadAppsIdFromServer()
        {
            Thread LoadAppsIdFromServerThread = new Thread(() =>
            {
                try
                {
                    Func.SystemLogger(LogStatus.STATUS, Application.Current, "[PreLoadAppsIdFromServer] start");

                    // Installed versions are refreshed first because the force-update comparison
                    // below reads them. This refresh runs even when the server branch is skipped.
                    dict_appid_install_ver = DetechInstallAppVersion();

                    // Only in manager mode "2" or on TC4 is the server list fetched; otherwise
                    // this thread only refreshes installed versions.
                    if ((MainContent.NewAppManager == "2") || Common.IsTC4)
                    {
                        // Strips the scheme and every AppServlet form from ServerURL so only the
                        // host part is left for the [AppManagerServer] placeholder. For example,
                        // scheme + host + "/AppServlet/" reduces to just the host.
                        string server = ServerURL.Replace("https://", "").Replace("http://", "");
                        server = server.Replace("/AppServlet/", "");
                        server = server.Replace("/AppServlet", "");
                        server = server.Replace("AppServlet/", "");
                        server = server.Replace("AppServlet", "");

                        // The URL template comes from global permanent data with an empty default.
                        // An empty result skips the whole request, leaving every dictionary except
                        // the installed-version map unchanged.
                        string AppListURL = Func.GetAppGlobalPermanentData("AppListURL", "", false).Replace("[AppManagerServer]", server);
                        Func.SystemLogger(LogStatus.STATUS, Application.Current, "[PreLoadAppsIdFromServer] AppListURL=" + AppListURL);

                        if (AppListURL != "") {
                            // Maps the UI culture to the server's language token. "zh-CHT"
                            // lowercases to "zh-cht" and becomes "zh_tw", "zh-chs" becomes
                            // "zh_cn", and any other culture falls back to "en_us".
                            string lang = "en_us";
                            if (I4Framework.Prop.AppCulture.ToLower() == "zh-cht")
                            {
                                lang = "zh_tw";
                            }
                            else if (I4Framework.Prop.AppCulture.ToLower() == "zh-chs")
                            {
                                lang = "zh_cn";
                            }

                            // Turns the comma list in AppRegions into repeated query values.
                            // "1,2,3" becomes "1&r=2&r=3", so together with an "r=" before
                            // [REGION] in the template each region becomes its own parameter. A
                            // single value such as "0", or an empty string, is used unchanged.
                            string regions = "";
                            string[] re = AppRegions.Split(',');
                            if (re.Length > 1)
                            {
                                foreach (string r in re)
                                {
                                    if (regions == "")
                                    {
                                        regions += r;
                                    }
                                    else
                                    {
                                        regions = regions + "&r=" + r;
                                    }
                                }
                            }
                            else
                            {
                                regions = AppRegions;
                            }

                            // Both placeholders are filled after the host substitution. A template
                            // without them is sent as is.
                            AppListURL = AppListURL.Replace("[REGION]", regions).Replace("[LANG]", lang);

                            // A plain GET with a 10-second timeout, shorter than the 30 seconds
                            // used by LoadAppsIdFromServer. The proxy is set only when m_proxy has
                            // been configured.
                            HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(AppListURL);

                            if (m_proxy != null)
                            {
                                webReq.Proxy = m_proxy;
                            }

                            webReq.Method = "GET";
                            // KeepAlive false makes the connection close after this single
                            // response instead of being pooled.
                            webReq.KeepAlive = false;
                            webReq.ServicePoint.Expect100Continue = false;
                            webReq.ContentType = "text/plain";
                            webReq.Timeout = 10000;

                            using (HttpWebResponse httpWebResponse = (HttpWebResponse)webReq.GetResponse())
                            {
                                using (Stream stream = httpWebResponse.GetResponseStream())
                                {
                                    if (stream == null)
                                    {
                                        stream.Close();
                                    }
                                    else
                                    {
                                        byte[] rc = new byte[4096];
                                        int readSize;
                                        MemoryStream ms = new MemoryStream();
                                        // Copies the body in 4096-byte chunks until Read returns
                                        // 0, so a body of any length ends up whole in ms.
                                        while ((readSize = stream.Read(rc, 0, rc.Length)) > 0)
                                        {
                                            ms.Write(rc, 0, readSize);
                                        }

                                        // decrypt if encrypted
                                        byte[] resData = ms.ToArray();
                                        // The unpacked text is kept only if it parses as JSON.
                                        // Otherwise the raw bytes are read as UTF-8 and used
                                        // instead.
                                        string data = Common.UnpackData(resData);
                                        
                                        try
                                        {
                                            JsonConvert.DeserializeObject(data);
                                        }
                                        catch (Exception ex1)
                                        {
                                            data = System.Text.Encoding.UTF8.GetString(resData);
                                        }

                                        if (data != null)
                                        {
                                            // Replaces and persists the cached list only when the
                                            // new text differs and is not blank. A blank response
                                            // leaves the previous json_appIdList in place, so the
                                            // loop below still works from the last good list.
                                            if (json_appIdList != data)
                                            {
                                                if (data.Trim() != "")
                                                {
                                                    Func.SystemLogger(LogStatus.STATUS, Application.Current, "[PreLoadAppsIdFromServer] get app list data ok!!");
                                                    json_appIdList = data;
                                                    Func.SetAppPermanentData("AppIdList", json_appIdList);
                                                }
                                            }
                                            else if ((data.Trim() != "") && (data.Trim() == "[]"))
                                            {
                                                // Reached only when data equals the cached text. An
                                                // empty array "[]" is written to AppIdList storage
                                                // again; any other unchanged text is not written.
                                                json_appIdList = data;
                                                Func.SetAppPermanentData("AppIdList", json_appIdList);
                                            }

                                            // Parses the cached field, not data. After the checks
                                            // above both hold the same text unless the response
                                            // was blank. If the cache is empty or not an array,
                                            // jArray is null and nothing below runs.
                                            JArray jArray = JsonConvert.DeserializeObject(json_appIdList) as JArray;
                                            if (jArray != null)
                                            {
                                                // Each element must be a JSON object. Its appid,
                                                // appname, target_audience, force_update and
                                                // category keys are read with ToString, so a missing
                                                // one throws out of the loop into the retry handlers
                                                // below.
                                                foreach (JObject jObject in jArray)
                                                {
                                                    string appid = jObject["appid"].ToString();
                                                    string appname = jObject["appname"].ToString();
                                                    // A locally known name in dict_appName takes
                                                    // precedence over the server's appname.
                                                    if (dict_appName.ContainsKey(appid))
                                                    {
                                                        appname = dict_appName[appid];
                                                    }
                                                    string target_Audience = jObject["target_audience"].ToString();
                                                    string forceUdateVersion = jObject["force_update"].ToString();
                                                    string category = jObject["category"].ToString();

                                                    // These defaults apply when neither a review nor a
                                                    // release object is found. A status_code of "0" then
                                                    // fails both filters below, so such an element is
                                                    // skipped.
                                                    string status_code = "0";
                                                    string version = "";
                                                    string update_info = "";

                                                    // In review mode the "review" object is preferred.
                                                    // Otherwise, or if it is absent, the "release"
                                                    // object is used.
                                                    bool is_get_review = false;
                                                    JObject joRelease = null;
                                                    if (isReviewVersion)
                                                    {
                                                        if (jObject["review"] != null)
                                                        {
                                                            joRelease = jObject["review"] as JObject;
                                                            is_get_review = true;
                                                        }
                                                    }

                                                    // Falls back to "release" when review mode is off,
                                                    // when there is no "review" key, or when "review" is
                                                    // not an object.
                                                    if (joRelease == null)
                                                    {
                                                        if (jObject["release"] != null)
                                                        {
                                                            joRelease = jObject["release"] as JObject;
                                                        }
                                                    }

                                                    // Each of these release fields replaces its default
                                                    // only when present. Release-level force_update
                                                    // overrides the top-level one read earlier.
                                                    if (joRelease != null)
                                                    {
                                                        if (joRelease["status_code"] != null)
                                                        {
                                                            status_code = joRelease["status_code"].ToString();
                                                        }
                                                        if (joRelease["force_update"] != null)
                                                        {
                                                            forceUdateVersion = joRelease["force_update"].ToString();
                                                        }
                                                        if (joRelease["version"] != null)
                                                        {
                                                            version = joRelease["version"].ToString();
                                                        }
                                                        if (joRelease["update_info"] != null)
                                                        {
                                                            update_info = joRelease["update_info"].ToString();
                                                        }
                                                    }

                                                    string appVersionInstall = "";
                                                    // appVersionInstall stays null when the app is not
                                                    // installed. Here it is only used for logging.
                                                    dict_appid_install_ver.TryGetValue(appid, out appVersionInstall);

                                                    // A review entry passes with status "06", "08" or
                                                    // "12", and a release entry only with "12". Skipped
                                                    // apps keep any dict_force_update entry left from an
                                                    // earlier run, because the removal below is never
                                                    // reached for them.
                                                    if (is_get_review)
                                                    {
                                                        if ((status_code != "06") && (status_code != "08") && (status_code != "12"))
                                                        {
                                                            continue;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (status_code != "12") continue;
                                                    }

                                                    // Only apps that passed the status filter get server
                                                    // version, update text and display name.
                                                    // CheckUpdateQueue2 reads these three maps by
                                                    // indexer.
                                                    dict_appid_server_ver[appid] = version;
                                                    dict_appid_update_info[appid] = update_info;
                                                    dict_appid_app_name[appid] = appname;

                                                    // forceBetaVersion and forceReleaseVersion are
                                                    // optional top-level keys and default to empty.
                                                    string forceBetaVersion = "";
                                                    string forceReleaseVersion = "";
                                                    if (jObject["forceBetaVersion"] != null)
                                                    {
                                                        forceBetaVersion = jObject["forceBetaVersion"].ToString();
                                                    }
                                                    if (jObject["forceReleaseVersion"] != null)
                                                    {
                                                        forceReleaseVersion = jObject["forceReleaseVersion"].ToString();
                                                    }

                                                    Func.SystemLogger(LogStatus.STATUS, Application.Current,
                                                        "[PreLoadAppsIdFromServer] appid=" + appid +
                                                        " forceBetaVersion=" + forceBetaVersion +
                                                        " forceReleaseVersion=" + forceReleaseVersion +
                                                        " server_ver=" + version +
                                                        " install_ver=" + appVersionInstall +
                                                        " force_update=" + forceUdateVersion +
                                                        " status_code=" + status_code
                                                    );

                                                    // The forced version starts as forceReleaseVersion.
                                                    // In review mode with a non-empty beta, the beta
                                                    // replaces it when the release value is empty or
                                                    // when CompareVersion2(beta, release) is true. For
                                                    // example, beta "2.1" with release "" gives fv =
                                                    // "2.1".
                                                    string fv = forceReleaseVersion;
                                                    if ((MainContent.isReviewVersion) && (!string.IsNullOrEmpty(forceBetaVersion)))
                                                    {
                                                        if (string.IsNullOrEmpty(forceReleaseVersion))
                                                        {
                                                            fv = forceBetaVersion;
                                                        }

                                                        if ((!string.IsNullOrEmpty(forceReleaseVersion)) && (CompareVersion2(forceBetaVersion, forceReleaseVersion)))
                                                        {
                                                            fv = forceBetaVersion;
                                                        }
                                                    }

                                                    // Clears the old entry first, so an app whose server
                                                    // data no longer forces an update drops out of the
                                                    // queue.
                                                    if (dict_force_update.ContainsKey(appid))
                                                    {
                                                        dict_force_update.Remove(appid);
                                                    }

                                                    // A force entry is added only when fv is set, the
                                                    // app is installed with a non-empty version, and
                                                    // CompareVersion2(fv, installed) is true. An app
                                                    // that is not installed is never force-updated.
                                                    if ((!string.IsNullOrEmpty(fv)) && (dict_appid_install_ver.ContainsKey(appid)) && (!string.IsNullOrEmpty(dict_appid_install_ver[appid])))
                                                    {
                                                        if (CompareVersion2(fv, dict_appid_install_ver[appid]))
                                                        {
                                                            dict_force_update[appid] = fv;

                                                            Func.SystemLogger(LogStatus.STATUS, Application.Current,
                                                                "[PreLoadAppsIdFromServer] appid=" + appid +
                                                                " version=" + dict_appid_install_ver[appid] +
                                                                " force_ver=" + fv +
                                                                " --> 需要強制更新"
                                                            );
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            Func.SystemLogger(LogStatus.STATUS, Application.Current, "[PreLoadAppsIdFromServer] data is null");
                                        }
                                    }
                                }
                            }

                            if (webReq != null)
                            {
                                webReq.Abort();
                                webReq = null;
                            }
                        }
                    }
                }
                catch (System.TimeoutException ex_timeout)
                {
                    // Both handlers do the same work. They log, switch the store server, and retry
                    // by calling this method again, which starts a new thread.
                    Func.SystemLogger(LogStatus.EXCEPTION, Application.Current, "[PreLoadAppsIdFromServer] <TimeoutException> " + ex_timeout.Message + Environment.NewLine + ex_timeout.StackTrace);

                    Func.SystemLogger(LogStatus.STATUS, null, "do SwitchAppStoreServerUrl.....2");
                    // The first failure records the server index it got. After that, a retry
                    // happens only while SwitchAppStoreServerUrl returns a different index, so the
                    // retries stop once the returned index equals that first recorded value.
                    int server_idx = SwitchAppStoreServerUrl();
                    if (PreLoadAppsIdFromServer_server_idx == -1)
                    {
                        PreLoadAppsIdFromServer_server_idx = server_idx;
                        PreLoadAppsIdFromServer();
                    }
                    else if (server_idx != PreLoadAppsIdFromServer_server_idx)
                    {
                        PreLoadAppsIdFromServer();
                    }

                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.EXCEPTION, Application.Current, "[PreLoadAppsIdFromServer] " + ex.Message + Environment.NewLine + ex.StackTrace);

                    Func.SystemLogger(LogStatus.STATUS, null, "do SwitchAppStoreServerUrl.....2");
                    int server_idx = SwitchAppStoreServerUrl();
                    if (PreLoadAppsIdFromServer_server_idx == -1)
                    {
                        PreLoadAppsIdFromServer_server_idx = server_idx;
                        PreLoadAppsIdFromServer();
                    }
                    else if (server_idx != PreLoadAppsIdFromServer_server_idx)
                    {
                        PreLoadAppsIdFromServer();
                    }
                }
            });

            // The worker runs in a single-threaded apartment. Start returns at once unless the
            // Join below applies.
            LoadAppsIdFromServerThread.SetApartmentState(ApartmentState.STA);
            LoadAppsIdFromServerThread.Start();

            // Must be wait on M2
            if (Common.IsM2)
            {
                // On M2 the caller blocks until the whole fetch finishes, including a nested
                // retry, because a retry started on this thread is itself joined.
                LoadAppsIdFromServerThread.Join();
            }
        }
        /// <summary>
        /// Refreshes the visible app list. It first renders the persisted AppIdList if nothing is
        /// cached yet, then picks AppRegions and fetches fresh data on a background STA thread. In
        /// manager mode "2" or on TC4 it GETs the list URL and passes the text to
        /// UpdateAppListFromJsonString. Otherwise it posts the locally installed ids and versions
        /// to the store servlet, which answers through FinishWebRequest. key is passed as the
        /// servlet's KEY parameter. On both paths SetForceUpdateTimer is armed afterward unless an
        /// exception escapes.
        /// </summary>
        public void LoadAppsIdFromServer(string key = "")
        {
            try
            {
                // Categories are loaded before any list data in manager mode "2" or main-window
                // postfix "4".
                if (((MainContent.NewAppManager == "2") || (MainContent.MainWindowPostfix == "4")))
                {
                    LoadCatetory();
                }

                // Only on the first call, while the cache is empty, is the persisted list read and
                // shown, so the UI has content before the network answer arrives. A read failure
                // leaves the cache empty and skips that rendering.
                if (json_appIdList == "")
                {
                    try
                    {
                        json_appIdList = Func.GetAppPermanentData("AppIdList", "").ToString();
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        json_appIdList = "";
                    }

                    if (!string.IsNullOrEmpty(json_appIdList))
                    {
                        UpdateAppListFromJsonString(json_appIdList, true, "");
                    }
                }

                // An MCTrader system name that is not in all_mc_system_name reads MCPROREGIONS
                // when logged in with LoginMCPRO == 1. Every other case reads REGIONS. Both
                // default to "0".
                if (TCSystemName.StartsWith("MCTrader") && (!Common.all_mc_system_name.Contains(TCSystemName)))
                {
                    if (Common.LoginMCPRO == 1)
                    {
                        AppRegions = Func.GetAppGlobalPermanentData("MCPROREGIONS", "0", false).ToString();
                    }
                    else
                    {
                        AppRegions = Func.GetAppGlobalPermanentData("REGIONS", "0", false).ToString();
                    }
                }
                else
                {
                    AppRegions = Func.GetAppGlobalPermanentData("REGIONS", "0", false).ToString();
                }

                // The fetch runs off the calling thread. The calling method returns right after
                // Start, and results arrive through UpdateAppListFromJsonString or
                // FinishWebRequest.
                Thread LoadAppsIdFromServerThread = new Thread(() =>
                {
                    try
                    {
                        // The branch test is the same as in PreLoadAppsIdFromServer, and URL
                        // building is identical. The differences are the 30-second timeout and
                        // that a failure here switches the server once without retrying.
                        if ((MainContent.NewAppManager == "2") || Common.IsTC4)
                        {
                            string server = ServerURL.Replace("https://", "").Replace("http://", "");
                            server = server.Replace("/AppServlet/", "");
                            server = server.Replace("/AppServlet", "");
                            server = server.Replace("AppServlet/", "");
                            server = server.Replace("AppServlet", "");

                            string AppListURL = Func.GetAppGlobalPermanentData("AppListURL", "", false).Replace("[AppManagerServer]", server);

                            Func.SystemLogger(LogStatus.STATUS, Application.Current, "[LoadAppsIdFromServer] AppListURL=" + AppListURL);

                            if (AppListURL != "") {
                                string lang = "en_us";
                                if (I4Framework.Prop.AppCulture.ToLower() == "zh-cht")
                                {
                                    lang = "zh_tw";
                                }
                                else if (I4Framework.Prop.AppCulture.ToLower() == "zh-chs")
                                {
                                    lang = "zh_cn";
                                }

                                string regions = "";
                                string[] re = AppRegions.Split(',');
                                if (re.Length > 1)
                                {
                                    foreach (string r in re)
                                    {
                                        if (regions == "")
                                        {
                                            regions += r;
                                        }
                                        else
                                        {
                                            regions = regions + "&r=" + r;
                                        }
                                    }
                                }
                                else
                                {
                                    regions = AppRegions;
                                }

                                AppListURL = AppListURL.Replace("[REGION]", regions).Replace("[LANG]", lang);

                                HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(AppListURL);

                                if (m_proxy != null)
                                {
                                    webReq.Proxy = m_proxy;
                                }

                                webReq.Method = "GET";
                                webReq.KeepAlive = false;
                                webReq.ServicePoint.Expect100Continue = false;
                                webReq.ContentType = "text/plain";
                                webReq.Timeout = 30000;

                                try
                                {
                                    // This inner try keeps request and read errors on this path. A
                                    // failure still reaches SetForceUpdateTimer after the server
                                    // switch.
                                    using (HttpWebResponse httpWebResponse = (HttpWebResponse)webReq.GetResponse())
                                    {
                                        using (Stream stream = httpWebResponse.GetResponseStream())
                                        {
                                            if (stream == null)
                                            {
                                                stream.Close();
                                            }
                                            else
                                            {
                                                byte[] rc = new byte[4096];
                                                int readSize;
                                                MemoryStream ms = new MemoryStream();
                                                while ((readSize = stream.Read(rc, 0, rc.Length)) > 0)
                                                {
                                                    ms.Write(rc, 0, readSize);
                                                }

                                                // decrypt if encrypted
                                                byte[] resData = ms.ToArray();
                                                string data = Common.UnpackData(resData);

                                                try
                                                {
                                                    JsonConvert.DeserializeObject(data);
                                                }
                                                catch (Exception ex)
                                                {
                                                    data = System.Text.Encoding.UTF8.GetString(resData);
                                                }

                                                // The raw list text is handed over with the URL, and
                                                // favorites are checked only after a body was read.
                                                UpdateAppListFromJsonString(data, false, AppListURL);

                                                CheckFavoriteApps();
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // On failure the list update is called with empty text and the
                                    // store server URL is switched. A later call of this method
                                    // uses whichever server that switch selected.
                                    Func.SystemLogger(LogStatus.EXCEPTION, this, "[LoadAppsIdFromServer] 0 " + ex.Message + Environment.NewLine + ex.StackTrace);
                                    UpdateAppListFromJsonString("", false, AppListURL);

                                    Func.SystemLogger(LogStatus.STATUS, null, "do SwitchAppStoreServerUrl.....3");
                                    SwitchAppStoreServerUrl();
                                }

                                if (webReq != null)
                                {
                                    webReq.Abort();
                                    webReq = null;
                                }
                            }
                        }
                        else
                        {
                            // The servlet mode sends the installed apps as a list of {ID, VER}
                            // pairs. The folder filter matches DetechInstallAppVersion, but here
                            // this control is passed to GetAppInfoMap instead of the application.
                            string[] appDirList = Directory.GetDirectories(AppFilesPath);
                            List<Dictionary<string, string>> list_appid = new List<Dictionary<string, string>>();
                            foreach (string appDir in appDirList)
                            {
                                try
                                {
                                    // 讀取app資料夾
                                    DirectoryInfo di = new DirectoryInfo(appDir);

                                    // appid 排除非app的資料夾，eg.bin
                                    string appId = di.Name;
                                    if (appId.IndexOf('.') > 0) continue;

                                    // 安裝檔 AppInfo.xml
                                    string xmlFile = appDir + "\\AppInfo.xml";
                                    if (!File.Exists(xmlFile)) continue;

                                    // 解析安裝檔 AppInfo.xml
                                    Property<string, string> propAppInfo = APPManager.Download.AppInfo.GetAppInfoMap(xmlFile, this, true);
                                    if (propAppInfo == null) continue;
                                    if (!propAppInfo.ContainsKey("APPVER")) continue;

                                    Dictionary<string, string> app = new Dictionary<string, string>();
                                    app["ID"] = appId;
                                    app["VER"] = propAppInfo["APPVER"];

                                    list_appid.Add(app);
                                }
                                catch (Exception ex1)
                                {
                                    Func.SystemLogger(LogStatus.EXCEPTION, this, "[LoadAppsIdFromServer] 1 " + ex1.Message + Environment.NewLine + ex1.StackTrace);
                                }
                            }

                            // 取得app資料
                            WebRequestHelper httpHelper = new WebRequestHelper(ServerURL, "servlet", "00servlet");
                            // Requests the first page of up to 150 apps from index 0 with ALL set,
                            // and sends the review flag, regions and search key. CATETYPE "1" is
                            // sent with an empty CATE.
                            var param = new Dictionary<string, object>();
                            param["IDS"] = list_appid;
                            param["IDX"] = 0;
                            param["CNT"] = 150;
                            param["RV"] = isReviewVersion;
                            param["ALL"] = true;
                            param["REG"] = AppRegions;
                            param["KEY"] = key;
                            param["CATETYPE"] = "1";
                            param["CATE"] = "";

                            // The culture becomes lowercase with underscores, for example "zh-CHT"
                            // to "zh_cht". LANG is added only when the result is not "en_us".
                            string lang = I4Framework.Prop.AppCulture.ToLower().Replace('-', '_');
                            if (lang != "en_us")
                            {
                                param["LANG"] = lang;
                            }
                            // Service keys are sent only for system names starting with TOUCAN.
                            if (TCSystemName.StartsWith("TOUCAN"))
                            {
                                param["SIDLIST"] = AppServiceKeyList;
                            }

                            string postdata = JsonConvert.SerializeObject(param);

                            // The failure handler only logs. The response is handled by
                            // FinishWebRequest under the "AppIdList" tag, using the method set in
                            // Common.AppStoreServletMethod.
                            httpHelper.OnRequestFailedEvent += webReq_OnRequestFailedEvent;
                            httpHelper.Servlet(postdata, "AppIdList", FinishWebRequest, true, Common.AppStoreServletMethod, -1);
                        }

                        // Reached on both fetch paths unless an exception escapes to the catch
                        // below. In the servlet path this runs right after Servlet returns.
                        SetForceUpdateTimer();
                    }
                    catch (Exception ex2)
                    {
                        // Catches errors outside the inner request handling, such as the
                        // AppFilesPath scan in servlet mode. It switches the server without arming
                        // the force-update timer.
                        Func.SystemLogger(LogStatus.EXCEPTION, this, "[LoadAppsIdFromServer] 2 " + ex2.Message + Environment.NewLine + ex2.StackTrace);

                        Func.SystemLogger(LogStatus.STATUS, null, "do SwitchAppStoreServerUrl.....4");
                        SwitchAppStoreServerUrl();
                    }

                }
                    
                );
                LoadAppsIdFromServerThread.SetApartmentState(ApartmentState.STA);
                LoadAppsIdFromServerThread.Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, "[LoadAppsIdFromServer] 3 " + this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Subscribed to the servlet helper's failure event and only writes a status log line.
        /// </summary>
        void webReq_OnRequestFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(LogStatus.STATUS, this, "webReq_OnRequestFailedEvent");
        }
        /// <summary>
        /// Arms the timer that drains dict_force_update. Setting EnableForceUpdate to "0" turns
        /// this off.
        /// </summary>
        void SetForceUpdateTimer(int dueTime = 3000)
        {
            try
            {
                Func.SystemLogger(LogStatus.STATUS, this, "[SetForceUpdateTimer] dueTime=" + dueTime.ToString());

                // Global permanent data defaults to "1", so force updates stay on unless
                // explicitly set to "0".
                string EnableForceUpdate = Func.GetAppGlobalPermanentData("EnableForceUpdate", "1", false);
                if (EnableForceUpdate == "0") return; 

                // The first call creates the timer. It fires after dueTime, 3000 ms by default,
                // then every 1800000 ms, which is 30 minutes.
                if (forceUpdateTimer == null)
                {
                    forceUpdateTimer = new Timer(ForceUpdateApp, null, dueTime, 1800000);
                }
                else
                {
                    // Later calls set the next run to 1 second with period 0. A
                    // System.Threading.Timer given period 0 fires once, so the 30-minute
                    // repetition is replaced by that single run.
                    forceUpdateTimer.Change(1000, 0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Timer callback, run on a thread-pool thread. It clears the download cancel flag, then
        /// runs CheckForceUpdateQueue on the UI thread, because that method changes button state
        /// and starts downloads from list items.
        /// </summary>
        void ForceUpdateApp(object state)
        {
            try
            {
                // The flag is reset before each drain attempt, so a cancel from an earlier
                // download does not stop this one.
                DownloadingApp.cancelDownload = false;
                // Invoke blocks the timer thread until CheckForceUpdateQueue has finished on the
                // dispatcher. Errors inside are logged there and do not reach the timer.
                Dispatcher.Invoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                {
                    try
                    {
                        CheckForceUpdateQueue();
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Drops queued apps whose process image lies under AppFiles\&lt;appid&gt;. The match
        /// includes the folder separator, so "ab" does not match a process from "abc". Processes
        /// whose MainModule cannot be read throw, and those errors are ignored.
        /// </summary>
        void RemoveFromUpdateQueue()
        {
            // Process lists are read once per call. For each process, every queued id is tested
            // against its main module path.
            Process[] processList = Process.GetProcesses();
            foreach (Process process in processList)
            {
                try
                {
                    if (MainContent.update_queue != null)
                    {
                        // Iterates a copy because matching ids are removed from update_queue
                        // inside the loop.
                        foreach (var appid in MainContent.update_queue.ToList())
                        {
                            if (process.MainModule.FileName.StartsWith(I4Framework.Prop.AppRootPath + "AppFiles\\" + appid + "\\"))
                            {
                                MainContent.update_queue.Remove(appid);
                            }
                        }
                    }
                }
                catch (Exception e)
                {

                }
            }
        }
        /// <summary>
        /// Starts at most one forced update per call, and only when AppList.self is null. The app
        /// must have a dict_force_update entry, must not be running from its AppFiles folder, and
        /// must have a matching row in list_appListItemSmall. Its entry is removed only after
        /// DoUpdate is called. Running apps and apps without a row keep their entries for the next
        /// timer run.
        /// </summary>
        public void CheckForceUpdateQueue()
        {
            try
            {
                Func.SystemLogger(LogStatus.STATUS, this, new string[] { "[CheckForceUpdateQueue] dict_force_update.count=" + dict_force_update.Count.ToString() });

                // Nothing starts while any row reports isUpdateing, so only one update runs at a
                // time.
                if (AppList.self == null)
                {
                    foreach (AppListItemSmall app in list_appListItemSmall)
                    {
                        if (app.isUpdateing)
                        {
                            return;
                        }
                    }

                    string appid_;

                    appid_ = "";
                    // Iterates a copy of the keys because the chosen entry is removed before
                    // returning.
                    foreach (var appid in dict_force_update.Keys.ToList())
                    {
                        bool runing = false;

                        // An app counts as running when any process image lies under
                        // AppFiles\<appid>\. Processes whose MainModule cannot be read throw and
                        // are passed over.
                        Process[] processList = Process.GetProcesses();
                        foreach (Process process in processList)
                        {
                            try
                            {
                                if (MainContent.dict_force_update != null && process.MainModule.FileName.StartsWith(I4Framework.Prop.AppRootPath + "AppFiles\\" + appid + "\\"))
                                {
                                    runing = true;
                                    break;
                                }
                            }
                            catch (Exception e)
                            {

                            }
                        }

                        // A running app is left in the queue and checked again on a later timer
                        // run.
                        if (!runing)
                        {
                            foreach (AppListItemSmall app in list_appListItemSmall)
                            {
                                if (app.appId == appid)
                                {
                                    app.btn_update.IsEnabled = false;
                                    app.btn_delete.IsEnabled = false;

                                    // The label is compared with the localized "Update" resource
                                    // text. Only in that state does it switch to the localized
                                    // "Waiting" text; any other label is kept.
                                    if (app.btn_update.Content.ToString() == Func.GetResource("APPM.k1804", "Update").ToString())
                                    {
                                        app.btn_update.Content = Func.GetResource("APPM.k949", "Waiting").ToString();
                                    }

                                    appid_ = appid;

                                    bool isLogin = false;
                                    bool hide_mode = false;
                                    // Updates run hidden on the TW version type or when
                                    // DoNotShowMainWindow is "1".
                                    if ((Common.version_type == Common.VersionType.TW) || (MainContent.DoNotShowMainWindow == "1"))
                                    {
                                        hide_mode = true;
                                    }

                                    Func.SystemLogger(LogStatus.STATUS, this, "[CheckForceUpdateQueue] 強制更新 " + appid + " ver=" + MainContent.dict_force_update[appid]);
                                    // Passes the forced version with the download-only option. The
                                    // entry is removed right after the call, so it is not started
                                    // twice even though the download is still running.
                                    app.DoUpdate(MainContent.dict_force_update[appid], (int)AppList.UpdateAppOption.ONLY_DOWNLOAD, false, false, hide_mode, isLogin);
                                    MainContent.dict_force_update.Remove(appid_);
                                    Func.SystemLogger(LogStatus.STATUS, this, "[CheckForceUpdateQueue] " + appid + " 已執行 DoUpdate --> 移除 dict_force_update");

                                    // One forced update per call. The rest wait for later timer
                                    // runs.
                                    return;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        /// <summary>
        /// Starts the next queued update, at most one per call. The first queued id with a matching
        /// row is updated and removed, and ids without a row stay queued. Which rows are searched
        /// depends on the manager mode. On the TW version type it first handles the end of the
        /// initial queue by loading the default layout once.
        /// </summary>
        public void CheckUpdateQueue()
        {
            try
            {
                Func.SystemLogger(LogStatus.STATUS, this, new string[] { "[CheckUpdateQueue] update_queue.count=" + MainContent.update_queue.Count.ToString() });

                // Runs once, on the first call that finds the queue empty while
                // isFirstLoadDefaultAppLayout is set on the TW version type. It clears the flag
                // and loads the default layout only if login_id is non-empty. It always returns
                // here, so no update is started.
                if ((Common.version_type == Common.VersionType.TW) && (MainContent.isFirstLoadDefaultAppLayout) && (MainContent.update_queue.Count <= 0))
                {
                    MainContent.isFirstLoadDefaultAppLayout = false;
                    if (MainContent.login_id != "")
                    {
                        LoadDefaultAppLayout();
                        Func.SystemLogger(LogStatus.STATUS, this, "LoadDefaultAppLayout...........5");
                    }

                    return;
                }

                // Modes "1" and "2" and main-window postfix "4" use the small row list. Mode "0"
                // uses rows in AppList.self, and any other mode does nothing.
                if ((MainContent.NewAppManager == "1") || (MainContent.NewAppManager == "2") || (MainContent.MainWindowPostfix == "4"))
                {
                    foreach (AppListItemSmall app in list_appListItemSmall)
                    {
                        if (app.isUpdateing)
                        {
                            return;
                        }
                    }


                    string appid_;

                    appid_ = "";
                    // The outer loop follows queue order, so the earliest queued id with a
                    // matching row wins.
                    foreach (var appid in MainContent.update_queue.ToList())
                    {
                        foreach (AppListItemSmall app in list_appListItemSmall)
                        {
                            if (app.appId == appid)
                            {
                                appid_ = appid;

                                bool _isLogin = true;

                                if (MainContent.update_queue.Contains(appid))
                                {
                                    _isLogin = false;
                                }

                                bool _hide_mode = false;
                                if ((Common.version_type == Common.VersionType.TW) || (MainContent.DoNotShowMainWindow == "1"))
                                {
                                    _hide_mode = true;
                                }

                                // Decides between update and install. An app folder with
                                // AppInfo.xml is downloaded as an update with hide mode applied.
                                // Without it the app is installed and downloaded, never hidden.
                                if (File.Exists(AppFilesPath + appid + "\\" + "AppInfo.xml"))
                                {
                                    app.DoUpdate(null, (int)AppList.UpdateAppOption.ONLY_DOWNLOAD, false, false, _hide_mode, _isLogin);
                                }
                                else
                                {
                                    app.DoUpdate(null, (int)AppList.UpdateAppOption.INSTALL_DOWNLOAD, false, false, false, true);
                                }

                                // The id is removed right after DoUpdate is called, and the return
                                // ends the pass.
                                MainContent.update_queue.Remove(appid_);


                                return;
                            }
                        }
                    }
                }
                else if (MainContent.NewAppManager == "0")
                {
                    // This mode reads rows from AppList.self.stackPanel1. If AppList.self is null
                    // the access throws, which is caught and logged below.
                    foreach (var child in AppList.self.stackPanel1.Children)
                    {
                        AppListItem appListItem = child as AppListItem;
                        if (appListItem != null)
                        {
                            if (appListItem.isUpdateing)
                            {
                                return;
                            }
                        }
                    }

                    string appid_;

                    appid_ = "";
                    // Same one-at-a-time rule as above, except this DoUpdate overload takes no
                    // version, hide or login arguments.
                    foreach (var appid in MainContent.update_queue.ToList())
                    {
                        foreach (var child in AppList.self.stackPanel1.Children)
                        {
                            AppListItem appListItem = child as AppListItem;
                            if (appListItem != null)
                            {
                                if (appListItem.appId == appid)
                                {
                                    appid_ = appid;

                                    if (File.Exists(AppFilesPath + appid + "\\" + "AppInfo.xml"))
                                    {
                                        appListItem.DoUpdate((int)AppList.UpdateAppOption.ONLY_DOWNLOAD, false, false);
                                    }
                                    else
                                    {
                                        appListItem.DoUpdate((int)AppList.UpdateAppOption.INSTALL_DOWNLOAD, false, false);
                                    }
                                    MainContent.update_queue.Remove(appid_);


                                    return;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        /// <summary>
        /// Opens a modal download window for the first id in update_queue only, using its installed
        /// version, server version and name from the shared dictionaries. An id missing from any of
        /// those three maps throws and is logged by the outer catch, and no window opens. This
        /// method does not remove the id from update_queue.
        /// </summary>
        public void CheckUpdateQueue2()
        {
            try
            {
                Func.SystemLogger(LogStatus.STATUS, this, new string[] { "[CheckUpdateQueue2] update_queue.count=" + MainContent.update_queue.Count.ToString() });

                // Iterates a copy, but the return after the first item means only one id is
                // handled per call.
                foreach (var appid in MainContent.update_queue.ToList())
                {
                    // Values are read here, on the calling thread, before the dispatcher work, and
                    // the lambda captures these locals.
                    string appVersion1 = MainContent.dict_appid_install_ver[appid];
                    string appVersion2 = MainContent.dict_appid_server_ver[appid];
                    string appname = MainContent.dict_appid_app_name[appid];

                    // BeginInvoke queues the window on the UI thread, and Wait blocks the caller
                    // until that work ends. Because ShowDialog is modal, that is when the window
                    // closes.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                    {
                        try
                        {
                            DownloadingApp downloadingWindow = new DownloadingApp(appid, appname, appVersion1, appVersion2, "", "12", "", false, true, true);

                            downloadingWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            downloadingWindow.OnFailedEvent += downloadingWindow_OnFailedEvent2;
                            downloadingWindow.OnDownloadCompletedEvent += downloadingWindow_OnDownloadCompletedEvent2;
                            downloadingWindow.OnInstalledCompletedEvent += downloadingWindow_OnInstalledCompletedEvent2;
                            downloadingWindow.ShowInTaskbar = true;

                            // ShowDialog blocks until the user or the download closes the window.
                            // Errors building or showing the window are not logged.
                            downloadingWindow.ShowDialog();

                            return;
                        }
                        catch (Exception ex)
                        {
                        }
                    })).Wait();

                    // Ends after the first queued id, so any others wait for another call.
                    return;
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

    }
}
