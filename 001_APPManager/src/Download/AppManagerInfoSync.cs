/*
 * Runs a blocking query to the app server for the versions of every managed component and turns
 * the answer into a name-to-version map plus shared update state. CheckAndDownload builds the same
 * NAME/REL JSON as the asynchronous query and sends it to the AppManagerInfoMulti endpoint, either
 * gzip-compressed in a POST body or as a GET query, then reads the reply. On a 200 reply it resets
 * the connection error count and the update timer, refreshes the MainContent version, info and
 * title dictionaries and writes UpdateInfo.txt. A WebException raises a shared failure count that
 * can trigger a tray alert from the third failure on. Every failure returns an empty dictionary
 * rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Compression;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using I4Framework;
using System.Windows;
using System.Windows.Threading;

namespace APPManager.Download
{
    class AppManagerInfoSync
    {
        /// <summary>
        /// Holds the requested name. Inside the INFO loop a local of the same name hides it and
        /// carries each entry's NAME instead.
        /// </summary>
        private string name = "";
        public string version = "";

        public AppManagerInfoSync()
        {

        }

        /// <summary>
        /// Method becomes the HTTP verb and is handled as "POST" or "GET": POST sends the
        /// compressed body, and GET carries the JSON in the query string with no body. The returned
        /// map has one key per INFO entry, SVER included. It is empty when no server URL is set or
        /// anything fails.
        /// </summary>
        public Dictionary<string, string> CheckAndDownload(string Name, string Method = "POST")
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[CheckAndDownload] start Name=" + Name });

            name = Name;

            try
            {
                Dictionary<string, string> result = new Dictionary<string, string>();

                // Returns before the OnlyRelease property is touched and before any counter or
                // timer changes.
                if (string.IsNullOrEmpty(MainContent.ServerURL))
                {
                    return result;
                }

                // Same choice as the asynchronous query: "0" for UpdateBeta "2", or for UpdateBeta
                // "1" with OnlyRelease "0"; otherwise "1".
                string rel = "1";
                if (MainContent.UpdateBeta == "2")
                {
                    rel = "0";
                }
                else if (MainContent.UpdateBeta == "1" && Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0")
                {
                    rel = "0";
                }
                else
                {
                    rel = "1";
                }

                // Runs after rel is chosen, so it only affects later calls. Once UpdateBeta has
                // been "0", a later switch to "1" keeps sending REL "1" until OnlyRelease is set
                // to "0" again.
                if (MainContent.UpdateBeta == "0")
                {
                    Func.SetAppCommonProperty("OnlyRelease", "1");
                }

                Func.SystemLogger(Define.LogStatus.DEBUG, null, new string[] { "5 UpdateReview=" + Func.GetAppGlobalPermanentData("UpdateReview", "0") + " OnlyRelease=" + Func.GetAppCommonProperty("OnlyRelease", "0").ToString() });

                Dictionary<string, object> data = new Dictionary<string, object>()
                {
                    { "NAME", this.name },
                    { "REL", rel }
                };
                string postdata = JsonConvert.SerializeObject(data);
                Trace.WriteLine("[CheckAndDownload] postdata=" + postdata);

                string baseurl = MainContent.ServerURL + "AppManagerInfoMulti";
                if(Method == "GET")
                {
                    // The serialized JSON goes in unchanged as the Data parameter, e.g.
                    // ...AppManagerInfoMulti?Data={"NAME":"x","REL":"1"}.
                    baseurl = baseurl + "?Data=" + postdata;
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[CheckAndDownload] GET url=" + baseurl });
                }

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(baseurl);
                if (MainContent.m_proxy != null)
                {
                    request.Proxy = MainContent.m_proxy;
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "Proxy is enable" });
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "Proxy Address = " + MainContent.m_proxy.Address });
                }
                request.Method = Method;
                request.KeepAlive = false;
                // Timeout is in milliseconds. With the property unset the request gives up after
                // 5000 ms, which raises a WebException and counts as a connection failure below.
                request.Timeout = Convert.ToInt32(Func.GetAppCommonProperty("WebRequestHelper_TimeOut2", "5000"));
                // Without this, the POST would wait for a 100-Continue reply before sending its
                // body.
                request.ServicePoint.Expect100Continue = false;
                if (Method == "POST")
                {
                    // Only POST gets the no-cache, no-store policy; GET keeps the default cache
                    // policy.
                    System.Net.Cache.RequestCachePolicy cachePolicy_ = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                    request.CachePolicy = cachePolicy_;
                }
                // A serialized dictionary is never empty, so this block runs on every call, and
                // the response handling inside it runs with it.
                if (!string.IsNullOrEmpty(postdata))
                {
                    if(Method == "POST")
                    {
                        // The body is UTF-8 JSON, gzip-compressed, with Content-Encoding telling
                        // the server to inflate it. Accept-Encoding allows a compressed reply,
                        // which the gzip branch below reads.
                        byte[] bytes = Encoding.UTF8.GetBytes(postdata);
                        request.ContentType = "application/x-www-form-urlencoded";
                        request.Headers.Add("Content-Encoding", "gzip");
                        request.Headers.Add("Accept-Encoding", "gzip");
                        using (Stream requestStream_ = request.GetRequestStream())
                        {
                            if (requestStream_ == null)
                            {
                                requestStream_.Close();
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "request.GetRequestStream() is null" });
                            }
                            else
                            {
                                // Closing the GZipStream flushes the compressed tail into the
                                // request stream, so it has to close before requestStream_ does.
                                GZipStream zipStream = new GZipStream(requestStream_, CompressionMode.Compress);
                                zipStream.Write(bytes, 0, bytes.Length);
                                zipStream.Close();
                                requestStream_.Close();
                            }
                        }
                    }

                    // GetResponse blocks the calling thread. Error statuses and timeouts throw
                    // WebException and jump to the handler that counts failures.
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[CheckAndDownload] get response ok" });
                            // A single good reply clears the failure streak, so the tray alert
                            // again needs three failures in a row.
                            MainContent.appstore_connect_error_count = 0;
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[CheckAndDownload] RESET appstore_connect_error_count=" + MainContent.appstore_connect_error_count.ToString() });
                            if (MainContent.self != null)
                            {
                                // Only while the main window exists: the timer is given the
                                // freshly computed time as both arguments of Change.
                                MainContent.timerStartTime = Common.GetSystemUpdateTimerTime();
                                if (MainContent.updateTimer != null)
                                {
                                    MainContent.updateTimer.Change(MainContent.timerStartTime, MainContent.timerStartTime);
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[CheckAndDownload] set updateTimer update time=" + MainContent.timerStartTime.ToString() });
                                }
                            }
                            using (var dataStream = response.GetResponseStream())
                            {
                                string data2 = null;
                                if (response.ContentEncoding == "gzip")
                                {
                                    StreamReader reader = new StreamReader(new GZipStream(dataStream, CompressionMode.Decompress), string.IsNullOrEmpty(response.CharacterSet) ? Encoding.UTF8 : Encoding.GetEncoding(response.CharacterSet));
                                    data2 = reader.ReadToEnd();
                                    reader.Close();
                                }
                                else
                                {
                                    StreamReader reader = new StreamReader(dataStream, string.IsNullOrEmpty(response.CharacterSet) ? Encoding.UTF8 : Encoding.GetEncoding(response.CharacterSet));
                                    data2 = reader.ReadToEnd();
                                    reader.Close();
                                }
                                dataStream.Close();
                                response.Close();

                                // Unlike the asynchronous query, an empty body is still
                                // deserialized. A JSON null yields a null dictionary, which the
                                // next check skips, leaving result empty.
                                if (data2 != null)
                                {
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[CheckAndDownload] data=" + data2 });

                                    Dictionary<string, JArray> dict = JsonConvert.DeserializeObject<Dictionary<string, JArray>>(data2);
                                    if (dict != null)
                                    {
                                        // Without update.xml both keys stay "", so the exact-key
                                        // tests for AppManager and TCore cannot match a named
                                        // entry.
                                        string app_m_appid = Prop.AppRootPath + "update.xml";
                                        string app_m_key = "";
                                        string tcore_key = "";
                                        string pdata_key = "PermanentData";
                                        string files_key = "Files";
                                        if (File.Exists(app_m_appid))
                                        {
                                            I4Framework.Serializable.Property<string, string> suinfo = Common.ReadUpdateXml();
                                            app_m_key = suinfo["AppManagerKey"];
                                            tcore_key = suinfo["TCoreKey"];
                                        }

                                        // Only manager_update_info is cleared. A component missing
                                        // from this reply loses its info text but keeps its
                                        // earlier entries in the ver, fver and finfo dictionaries.
                                        MainContent.manager_update_info.Clear();

                                        string appm_updinfo = "";
                                        string appm_info = "";
                                        string tcore_info = "";
                                        string appm_version = "";
                                        string tcore_version = "";
                                        string pdata_info = "";
                                        string pdata_version = "";
                                        string files_info = "";
                                        string files_version = "";
                                        JArray array = dict["INFO"];
                                        foreach (JToken jt in array)
                                        {
                                            // Each entry must carry NAME and VER, or the lookup
                                            // throws and the whole call returns an empty map. FVER
                                            // and FUPDINFO default to "".
                                            Dictionary<string, string> dict2 = ((JObject)jt).Properties().ToDictionary(p => p.Name, p => (string)p.Value);
                                            string name = dict2["NAME"];
                                            string ver = dict2["VER"];
                                            MainContent.manager_update_ver[name] = ver;
                                            string fver = "";
                                            string finfo = "";
                                            if (dict2.ContainsKey("FVER"))
                                            {
                                                fver = dict2["FVER"];
                                            }
                                            if (dict2.ContainsKey("FUPDINFO"))
                                            {
                                                finfo = dict2["FUPDINFO"];
                                            }
                                            MainContent.manager_update_fver[name] = fver;
                                            MainContent.manager_update_finfo[name] = finfo;
                                            // The SVER entry only sets the binary flags through
                                            // the two fixed comparisons and never adds update
                                            // text, though its version still goes into result.
                                            if(name == "SVER")
                                            {
                                                string sver = ver;
                                                Trace.WriteLine("sver = " + sver);
                                                if (!MainContent.CompareVersion2("17.11.15.0", sver))
                                                {
                                                    MainContent.useAppManagerBinaryEx = true;
                                                }
                                                if (!MainContent.CompareVersion2("19.01.10.00", sver))
                                                {
                                                    MainContent.useAppBinaryEx = true;
                                                }
                                            }
                                            else if (dict2.ContainsKey("UPDINFO"))
                                            {
                                                string info1 = dict2["UPDINFO"];
                                                // The literal text NULL from the server is treated
                                                // as no info.
                                                if(info1 == "NULL")
                                                {
                                                    info1 = "";
                                                }
                                                MainContent.manager_update_info[name] = info1;
                                                // Parts are matched in this order: exact AppManager
                                                // key, exact TCore key, then any name containing
                                                // PermanentData, then any containing Files. A part
                                                // is listed only when its server version differs
                                                // from the one in CheckSystemUpdateSync.self, which
                                                // must exist whenever a name matches, or the call
                                                // ends with an empty map.
                                                if (name == app_m_key && CheckSystemUpdateSync.self.appm_ver != ver)
                                                {
                                                    // Sections are joined by a blank line under
                                                    // placeholder headers. Example: AppManager with info
                                                    // "A" and then TCore with "B" gives the lines
                                                    // "[AppManager]", "A", "", "[TCore]", "B".
                                                    if (appm_updinfo.Length > 0)
                                                    {
                                                        appm_updinfo += Environment.NewLine;
                                                        appm_updinfo += Environment.NewLine;
                                                    }
                                                    appm_updinfo += "[AppManager]";
                                                    appm_updinfo += Environment.NewLine;
                                                    appm_updinfo += info1;

                                                    // Each per-part text starts with a line break. It is
                                                    // therefore non-empty even when info1 is "", and the
                                                    // part still gets a title and info entry below.
                                                    appm_info += Environment.NewLine;
                                                    appm_info += info1;
                                                }
                                                else if (name == tcore_key && CheckSystemUpdateSync.self.tcore_ver != ver)
                                                {
                                                    if (appm_updinfo.Length > 0)
                                                    {
                                                        appm_updinfo += Environment.NewLine;
                                                        appm_updinfo += Environment.NewLine;
                                                    }
                                                    appm_updinfo += "[TCore]";
                                                    appm_updinfo += Environment.NewLine;
                                                    appm_updinfo += info1;

                                                    tcore_info += Environment.NewLine;
                                                    tcore_info += info1;
                                                }
                                                else if (name.Contains(pdata_key) && CheckSystemUpdateSync.self.PermanentDataCurrVer != ver)
                                                {
                                                    if (appm_updinfo.Length > 0)
                                                    {
                                                        appm_updinfo += Environment.NewLine;
                                                        appm_updinfo += Environment.NewLine;
                                                    }
                                                    appm_updinfo += "[PermanentData]";
                                                    appm_updinfo += Environment.NewLine;
                                                    appm_updinfo += info1;

                                                    pdata_info += Environment.NewLine;
                                                    pdata_info += info1;
                                                }
                                                else if (name.Contains(files_key) && CheckSystemUpdateSync.self.FilesCurrVer != ver)
                                                {
                                                    if (appm_updinfo.Length > 0)
                                                    {
                                                        appm_updinfo += Environment.NewLine;
                                                        appm_updinfo += Environment.NewLine;
                                                    }
                                                    appm_updinfo += "[Files]";
                                                    appm_updinfo += Environment.NewLine;
                                                    appm_updinfo += info1;

                                                    files_info += Environment.NewLine;
                                                    files_info += info1;
                                                }
                                            }
                                            result[name] = ver;
                                            Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "key=" + name + " ver=" + ver });
                                        }

                                        try
                                        {
                                            // Written before the placeholders are replaced, so the
                                            // file holds the bracketed headers. A write failure is
                                            // only logged and the rest continues.
                                            using (StreamWriter sw = new StreamWriter(Prop.AppRootPath + "UpdateInfo.txt"))
                                            {
                                                sw.WriteLine(appm_updinfo);
                                            }
                                        }
                                        catch(Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                        }

                                        // Titles come from the returned map. Example:
                                        // AppManagerKey "AM" with VER "2.0" gives appm_version "AM
                                        // 2.0". PermanentData and Files titles are looked up only
                                        // under the AppManager key plus ".PermanentData" or
                                        // ".Files", so a part matched by Contains under another
                                        // prefix keeps an empty title.
                                        if (result.ContainsKey(app_m_key))
                                        {
                                            appm_updinfo = appm_updinfo.Replace("[AppManager]", app_m_key + " " + result[app_m_key]);
                                            appm_version = app_m_key + " " + result[app_m_key];
                                        }
                                        if (result.ContainsKey(tcore_key))
                                        {
                                            appm_updinfo = appm_updinfo.Replace("[TCore]", tcore_key + " " + result[tcore_key]);
                                            tcore_version = tcore_key + " " + result[tcore_key];
                                        }
                                        if (result.ContainsKey(app_m_key + ".PermanentData"))
                                        {
                                            appm_updinfo = appm_updinfo.Replace("[PermanentData]", app_m_key + ".PermanentData " + result[app_m_key + ".PermanentData"]);
                                            pdata_version = app_m_key + ".PermanentData " + result[app_m_key + ".PermanentData"];
                                        }
                                        if (result.ContainsKey(app_m_key + ".Files"))
                                        {
                                            appm_updinfo = appm_updinfo.Replace("[Files]", app_m_key + ".Files " + result[app_m_key + ".Files"]);
                                            files_version = app_m_key + ".Files " + result[app_m_key + ".Files"];
                                        }

                                        // A part is written only when it changed. Entries from
                                        // earlier calls are not removed when a part is now
                                        // current.
                                        if (appm_info != "")
                                        {
                                            MainContent.dict_system_update_title["appm"] = appm_version;
                                            MainContent.dict_system_update_info["appm"] = appm_info;
                                        }
                                        if (tcore_info != "")
                                        {
                                            MainContent.dict_system_update_title["tcore"] = tcore_version;
                                            MainContent.dict_system_update_info["tcore"] = tcore_info;
                                        }
                                        if (pdata_info != "")
                                        {
                                            MainContent.dict_system_update_title["pdata"] = pdata_version;
                                            MainContent.dict_system_update_info["pdata"] = pdata_info;
                                        }
                                        if (files_info != "")
                                        {
                                            MainContent.dict_system_update_title["files"] = files_version;
                                            MainContent.dict_system_update_info["files"] = files_info;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { response.ToString() });
                        }
                        response.Close();
                    }
                }

                if (request != null)
                {
                    request.Abort();
                    request = null;
                }

                return result;
            }
            catch (WebException ex1)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { "WebException " + ex1.Message + Environment.NewLine + ex1.StackTrace });
                // Each WebException, including a timeout, adds one to the shared count and
                // restarts the timer with the recomputed interval.
                MainContent.appstore_connect_error_count++;
                MainContent.timerStartTime = Common.GetSystemUpdateTimerTime();
                if (MainContent.updateTimer != null)
                {
                    MainContent.updateTimer.Change(MainContent.timerStartTime, MainContent.timerStartTime);
                }
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[CheckAndDownload] ADD appstore_connect_error_count=" + MainContent.appstore_connect_error_count.ToString() + " update time=" + MainContent.timerStartTime.ToString() });
                // From the third consecutive failure on, every further failure can show the alert
                // again, because the count resets only after a 200 reply. The alert also needs the
                // main window and the SystemAlertMessage property set to "1".
                if (MainContent.appstore_connect_error_count >= 3)
                {
                    // Errors while showing the alert are swallowed, so the call still returns an
                    // empty map.
                    try
                    {
                        if (MainContent.self != null && Func.GetAppCommonProperty("SystemAlertMessage", "1").ToString() == "1")
                        {
                            string body = Func.GetResource("APPM.k944", "").ToString();
                            if (body == "")
                            {
                                // Falls back to the exception text when the resource yields an
                                // empty string.
                                body = ex1.Message;
                            }
                            MainContent.self.ShowSystemTrayMessage(Common.login_window_title, body, "", "", "", false, 0, 0, "", "", "", "", true);
                        }
                    }
                    catch(Exception)
                    {
                    }
                }
                return new Dictionary<string, string>();
            }
            catch (Exception ex)
            {
                // Other exceptions, such as a malformed reply, are logged but change neither the
                // failure count nor the timer.
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                return new Dictionary<string, string>();
            }
        }
    }
}
