/*
 * Fetches one app's data from the app store servlets at a time. AppRequest posts the app id and
 * release flag, reads the reply (unzipping a gzip-encoded response) and hands the bytes to a
 * callback, or calls a failure action. AppInfo parses the reply's JSON for version, status,
 * service id and zip encoding. AppImage keeps the bytes as an icon stream. AppBinary saves the
 * zip, can unpack it into the app's folder, and then rewrites that folder's AppInfo.xml. Each
 * class keeps the request helper in webReq and raises its events from the request's callback
 * rather than the UI thread, so handlers that touch windows must dispatch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using I4Framework;
using I4Framework.Serializable;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace APPManager.Download
{
    /// <summary>
    /// One app's store information (servlet AppInfo: version, status code, service id, zip name
    /// encoding), and the reader of an installed app's AppInfo.xml. Raises OnCompletedEvent or
    /// OnFailedEvent on the request's callback thread, as AppManagerInfo does.
    /// </summary>
    class AppInfo
    {
        public delegate void DownloadCompletedDelegate(object sender, EventArgs e);
        public delegate void DownloadFailedDelegate(object sender, EventArgs e);
        public event DownloadCompletedDelegate OnCompletedEvent;
        public event DownloadFailedDelegate OnFailedEvent;

        /// <summary>
        /// The helper of the latest Download call; each call replaces it.
        /// </summary>
        public WebRequestHelper webReq;
        public string appVersion = "";
        public string statusCode = "";
        public string serviceid = "";
        /// <summary>
        /// The name of the encoding the zip's entry names use; AppInfo.Download sets "UTF-8" when
        /// the reply gives none or a JSON null.
        /// </summary>
        public string zipEncodeName = "";

        /// <summary>
        /// The entries of an AppInfo.xml (or info.xml, SettingInfo.xml): &lt;property name value/&gt;
        /// elements. Null when the file is missing or can't be read; the failure is logged under
        /// the owner when logFailure is set.
        /// </summary>
        public static Property<string, string> GetAppInfoMap(string path, object owner, bool logFailure = false)
        {
            // A missing file and an unreadable one both give null, so callers test for null
            // instead of catching; only a read that throws is logged, and only when logFailure is
            // true.
            try
            {
                if (!File.Exists(path)) return null;
                var map = new Property<string, string>();
                using (XmlReader reader = XmlReader.Create(path)) map.ReadXml(reader);
                return map;
            }
            catch (Exception ex)
            {
                if (logFailure) Func.SystemLogger(Define.LogStatus.ERROR, owner, "[GetAppInfoMap] " + path + " " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// isReview asks for the review release (REL "0") instead of the published one ("1");
        /// miliseconds is passed on to the servlet call and defaults to -1.
        /// </summary>
        public void Download(string appId, bool isReview, int miliseconds = -1)
        {
            webReq = AppRequest.Send("AppInfo", appId, isReview, miliseconds, reply =>
            {
                // The first entry of the reply's INFO array, as AppManagerInfo reads its reply.
                JObject info = (JObject)JsonConvert.DeserializeObject<Dictionary<string, JArray>>(Common.UnpackData(reply))["INFO"].First();
                // A reply like {"INFO":[{"VER":"1.2","STATUS":"1"}]} gives appVersion "1.2",
                // statusCode "1" and an empty serviceid. A reply without INFO, or with an empty
                // array, throws on the line above, and AppRequest's catch logs it and raises
                // OnFailedEvent instead.
                appVersion = (string)info["VER"] ?? "";
                statusCode = (string)info["STATUS"] ?? "";
                serviceid = (string)info["SID"] ?? "";
                zipEncodeName = (string)info["ZIPENCODE"] ?? "UTF-8";
                // The EventArgs is null; handlers read the results from the sender's fields.
                OnCompletedEvent?.Invoke(this, null);
            }, () => OnFailedEvent?.Invoke(this, null));
        }
    }

    /// <summary>One app's icon (servlet AppImage), held in ImageMemStream.</summary>
    class AppImage
    {
        public delegate void DownloadCompletedDelegate(object sender, EventArgs e);
        public delegate void DownloadFailedDelegate(object sender, EventArgs e);
        public event DownloadCompletedDelegate OnCompletedEvent;
        public event DownloadFailedDelegate OnFailedEvent;

        public WebRequestHelper webReq;
        /// <summary>
        /// Stays null until a reply arrives; it then wraps the reply bytes.
        /// </summary>
        public MemoryStream ImageMemStream;

        public void Download(string appId, bool isReview, int miliseconds = -1)
        {
            webReq = AppRequest.Send("AppImage", appId, isReview, miliseconds, reply =>
            {
                ImageMemStream = new MemoryStream(reply);
                OnCompletedEvent?.Invoke(this, null);
            }, () => OnFailedEvent?.Invoke(this, null));
        }
    }

    /// <summary>
    /// One app's package (servlet AppBinary): a zip saved as AppFiles\&lt;appId&gt;.zip, unpacked
    /// into AppFiles\&lt;appId&gt;\ (unless the caller unpacks it itself) with its AppInfo.xml
    /// written. Raises OnDownloadCompletedEvent, then OnInstalledCompletedEvent, or OnFailedEvent.
    /// </summary>
    class AppBinary
    {
        public delegate void DownloadCompletedDelegate(object sender, EventArgs e);
        public delegate void InstalledCompletedDelegate(object sender, EventArgs e);
        public delegate void DownloadFailedDelegate(object sender, EventArgs e);
        public event DownloadCompletedDelegate OnDownloadCompletedEvent;
        public event InstalledCompletedDelegate OnInstalledCompletedEvent;
        public event DownloadFailedDelegate OnFailedEvent;

        public WebRequestHelper webReq;
        public string appCate = "";
        public string statusCode = "";
        /// <summary>
        /// Set before the write, so it still names the zip after the zip has been unpacked and
        /// deleted.
        /// </summary>
        public string zipFilePath = "";
        public string exeFileName = "";

        public void Download(string appId, string appName, string newVersion, string oldVersion, string timeStamp, System.Drawing.Image icon,
            string action, string uid, string sid, bool isReview, Encoding zipEncoding, bool needUnzipFile, int miliseconds = -1)
        {
            webReq = AppRequest.Send("AppBinary", appId, isReview, miliseconds, reply =>
            {
                try
                {
                    // For appId "A1" the zip is AppFilesPath + "A1.zip" and the folder
                    // AppFilesPath + "A1\"; the paths are joined by plain concatenation, so
                    // AppFilesPath has to end with a backslash.
                    string appPath = MainContent.AppFilesPath + appId + "\\";
                    zipFilePath = MainContent.AppFilesPath + appId + ".zip";
                    File.WriteAllBytes(zipFilePath, reply);
                    // Raised as soon as the zip is on disk, before unpacking, so a listener can
                    // see this event and then OnFailedEvent if unpacking fails.
                    OnDownloadCompletedEvent?.Invoke(this, null);
                    if (needUnzipFile)
                    {
                        Directory.CreateDirectory(appPath);
                        // The true argument overwrites files already in the folder, so a new
                        // version unpacks over an installed one; zipEncoding decodes the entry
                        // names.
                        ZipFile.ExtractToDirectory(zipFilePath, appPath, zipEncoding, true);
                        // The zip is removed only after a full unpack; with needUnzipFile false it
                        // stays at zipFilePath for the caller.
                        File.Delete(zipFilePath);
                    }
                    // appCate and statusCode come from this object's fields, so the caller sets
                    // them before the reply arrives. A just-unpacked AppInfo.xml from the package
                    // is merged, not replaced.
                    UpdateAppInfo(appPath + "AppInfo.xml", appId, appName, newVersion, appCate, timeStamp, uid, statusCode, sid, icon);
                    Property<string, string> info = AppInfo.GetAppInfoMap(appPath + "AppInfo.xml", this);
                    // UpdateAppInfo always writes APPDIR, so only APPEXE is tested. For APPDIR
                    // "bin" and APPEXE "a.exe", the path is the app folder + "bin\a.exe".
                    if (info != null && info.ContainsKey("APPEXE")) exeFileName = appPath + info["APPDIR"] + "\\" + info["APPEXE"];
                    OnInstalledCompletedEvent?.Invoke(this, null);
                }
                catch (Exception ex)
                {
                    // A disk or zip error after the download is logged and reported as a failure,
                    // even though OnDownloadCompletedEvent may already have fired.
                    Func.SystemLogger(ex, this);
                    OnFailedEvent?.Invoke(this, null);
                }
            }, () => OnFailedEvent?.Invoke(this, null));
        }

        /// <summary>Writes the app's store entries into its AppInfo.xml, keeping the package's own entries (APPEXE, ServiceKey, ...).</summary>
        public static void UpdateAppInfo(string path, string appId, string appName, string version, string cate, string timeStamp,
            string uid, string statusCode, string sid, System.Drawing.Image icon)
        {
            // A missing or unreadable file starts an empty map. The store keys are written in
            // either case, and any other keys already in the file are kept.
            Property<string, string> map = AppInfo.GetAppInfoMap(path, "AppBinary") ?? new Property<string, string>();
            map["APPID"] = appId;
            map["APPNAME"] = appName;
            map["APPVER"] = version;
            map["CATE"] = cate;
            map["TIMESTAMP"] = timeStamp;
            map["STATUS"] = statusCode;
            map["SID"] = sid;
            // An empty APPDIR is added only when the package set none, so readers such as
            // AppBinary.Download can index it without a check.
            if (!map.ContainsKey("APPDIR")) map["APPDIR"] = "";
            // Creates the app folder when the package was not unpacked, so the write has a place
            // to go.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (XmlWriter writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true })) map.WriteXml(writer);
            // Saved as icon.png beside AppInfo.xml in PNG form, whatever the source format. A null
            // icon leaves any earlier icon.png in place.
            if (icon != null) icon.Save(Path.Combine(Path.GetDirectoryName(path), "icon.png"), System.Drawing.Imaging.ImageFormat.Png);
        }
    }

    /// <summary>The app store servlet request the three downloads share: JSON {ID, REL} posted to the servlet, the reply's bytes handed on.</summary>
    internal static class AppRequest
    {
        public static WebRequestHelper Send(string servlet, string appId, bool isReview, int miliseconds, Action<byte[]> completed, Action failed)
        {
            var helper = new WebRequestHelper(MainContent.ServerURL, "servlet", "00servlet") { appid = appId };
            // A request-level failure from the helper goes to the same failed action as a bad
            // reply.
            helper.OnRequestFailedEvent += (s, e) => failed();
            // For app "A1" not under review, the body is {"ID":"A1","REL":"1"}.
            string postdata = JsonConvert.SerializeObject(new Dictionary<string, object> { { "ID", appId }, { "REL", isReview ? "0" : "1" } });
            helper.Servlet(postdata, servlet, result =>
            {
                try
                {
                    using (var response = (HttpWebResponse)((WebRequestState)result.AsyncState).request.EndGetResponse(result))
                    using (Stream stream = response.GetResponseStream())
                    using (var ms = new MemoryStream())
                    {
                        (response.ContentEncoding == "gzip" ? new GZipStream(stream, CompressionMode.Decompress) : stream).CopyTo(ms);
                        // Only a gzip Content-Encoding is unpacked here. A non-OK status or an
                        // empty body counts as a failure, so completed never receives zero bytes.
                        if (response.StatusCode != HttpStatusCode.OK || ms.Length == 0) { failed(); return; }
                        // completed runs inside this try, so an exception it throws is also logged
                        // under the servlet name and turned into a failed call.
                        completed(ms.ToArray());
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, servlet, appId + " " + ex.Message);
                    failed();
                }
            }, true, Common.AppStoreServletMethod, miliseconds);
            // Returns at once; the reply comes later through the callback above.
            return helper;
        }
    }
}
