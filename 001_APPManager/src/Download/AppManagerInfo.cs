/*
 * Asks the app server for the version details of one named component and reports the outcome
 * through two events. Download chooses the release flag, puts it with the name into a JSON body
 * and hands it to WebRequestHelper with AppInfoListFinishWebRequest as the completion callback, so
 * the answer arrives later on the helper's callback thread. The callback parses the INFO array,
 * stores the version in the public field and may set shared MainContent flags and update text
 * before raising OnCompletedEvent. A failure in request setup, transport or parsing ends in
 * OnFailedEvent instead.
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

namespace APPManager.Download
{
    class AppManagerInfo
    {
        private string name = "";
        /// <summary>
        /// Set from the VER of each INFO entry, so with several entries the last one wins. It stays
        /// unchanged when the reply body is empty, and the completed handler reads it after
        /// OnCompletedEvent.
        /// </summary>
        public string version = "";

        public delegate void DownloadCompletedDelegate(object sender, EventArgs e);
        public delegate void DownloadFailedDelegate(object sender, EventArgs e);

        public event DownloadCompletedDelegate OnCompletedEvent;
        public event DownloadFailedDelegate OnFailedEvent;

        public void Download(string Name)
        {
            // Kept in a field because the asynchronous callback needs it later as the key into
            // manager_update_info.
            name = Name;

            try
            {
                // REL "0" is sent when UpdateBeta is "2", or when UpdateBeta is "1" and the
                // OnlyRelease property is "0"; every other case sends "1". Example: UpdateBeta "1"
                // with OnlyRelease unset reads the default "1", so REL stays "1".
                string rel = "1";
                if(MainContent.UpdateBeta == "2")
                {
                    rel = "0";
                }
                else if(MainContent.UpdateBeta == "1" && Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0")
                {
                    rel = "0";
                }
                else
                {
                    rel = "1";
                }
                Func.SystemLogger(Define.LogStatus.DEBUG, null, new string[] { "4 UpdateReview=" + Func.GetAppGlobalPermanentData("UpdateReview", "0") + " OnlyRelease=" + Func.GetAppCommonProperty("OnlyRelease", "0").ToString() });
                
                WebRequestHelper w = new WebRequestHelper(MainContent.ServerURL, "servlet", "00servlet");

                Dictionary<string, object> data = new Dictionary<string, object>()
                {
                    { "NAME", this.name },
                    { "REL", rel }
                };

                string postdata = JsonConvert.SerializeObject(data);

                // Subscribed before Servlet is called so that a failure reported by the helper
                // reaches OnFailedEvent.
                w.OnRequestFailedEvent += new WebRequestHelper.RequestFailedDelegate(WebReq_OnRequestFailedEvent);
                w.Servlet(postdata, "AppManagerInfo", AppInfoListFinishWebRequest, true, Common.AppStoreServletMethod);
            }
            catch (Exception e1)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { e1.Message + Environment.NewLine + e1.StackTrace });
                // Only this path passes a status and the stack trace. The other failure paths
                // raise the event with null args, so handlers cannot rely on e.
                OnFailedEvent(this, new I4EventArgs(Define.Status.FAIL, e1.StackTrace));
            }
        }

        void WebReq_OnRequestFailedEvent(object sender, EventArgs e)
        {
            OnFailedEvent(this, null);
        }

        void AppInfoListFinishWebRequest(IAsyncResult result)
        {
            try
            {
                // EndGetResponse finishes the request the helper started, taking the request
                // object from the WebRequestState it stored as AsyncState.
                using (HttpWebResponse response = (HttpWebResponse)((WebRequestState)result.AsyncState).request.EndGetResponse(result))
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (var dataStream = response.GetResponseStream())
                        {
                            string data = null;
                            if (response.ContentEncoding == "gzip")
                            {
                                // The reader is built from CharacterSet. If the server sends no
                                // charset, the body is read as UTF-8.
                                StreamReader reader = new StreamReader(new GZipStream(dataStream, CompressionMode.Decompress), string.IsNullOrEmpty(response.CharacterSet) ? Encoding.UTF8 : Encoding.GetEncoding(response.CharacterSet));
                                data = reader.ReadToEnd();
                                reader.Close();
                            }
                            else
                            {
                                StreamReader reader = new StreamReader(dataStream, string.IsNullOrEmpty(response.CharacterSet) ? Encoding.UTF8 : Encoding.GetEncoding(response.CharacterSet));
                                data = reader.ReadToEnd();
                                reader.Close();
                            }
                            dataStream.Close();
                            response.Close();

                            // An empty body skips parsing but still falls through to
                            // OnCompletedEvent, leaving version as it was.
                            if (data != null && data != "")
                            {
                                // A reply without an INFO key throws KeyNotFoundException here,
                                // and the outer catch turns it into OnFailedEvent.
                                Dictionary<string, JArray> dict = JsonConvert.DeserializeObject<Dictionary<string, JArray>>(data);
                                JArray array = dict["INFO"];
                                foreach (JToken jt in array)
                                {
                                    Dictionary<string, string> dict2 = ((JObject)jt).Properties().ToDictionary(p => p.Name, p => (string)p.Value);

                                    version = dict2["VER"];

                                    // SVER is only compared with two fixed version strings. Each
                                    // comparison for which CompareVersion2 returns false turns on
                                    // one shared binary flag, and nothing here turns either flag
                                    // off.
                                    if (dict2.ContainsKey("SVER"))
                                    {
                                        string sver = dict2["SVER"];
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

                                    if (dict2.ContainsKey("UPDINFO"))
                                    {
                                        MainContent.manager_update_info[name] = dict2["UPDINFO"];
                                    }
                                }
                            }

                            // Raised after the streams are closed, so handlers can read version at
                            // once.
                            OnCompletedEvent(this, null);
                        }
                    }
                    else
                    {
                        // HTTP error statuses make EndGetResponse throw a WebException, which goes
                        // to the catch below. This branch sees only other non-200 codes.
                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { response.ToString() });
                        OnFailedEvent(this, null);
                    }
                    response.Close();
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { e.Message + Environment.NewLine + e.StackTrace });
                OnFailedEvent(this, null);
            }
        }
    }
}
