/*
 * Applies an app list in JSON, either freshly fetched or previously stored, to the app manager's
 * views and local app folders. With NewAppManager "2" the text is an array of app objects filtered
 * by status. Otherwise it is a dictionary whose CATE, DEL, HIDE and ADD arrays rebuild category
 * labels, remove apps, delete desktop shortcuts, and add or refresh apps. Per-app UI work is
 * queued on the Dispatcher and awaited through Done, so apps are handled one at a time. Queued
 * steps then reorder items by AppItemOrder and drop items whose ids were not collected in
 * add_appid, and completion is signalled.
 */
using I4Framework;
using I4Framework.Serializable;
using Newtonsoft.Json.Linq;
using TCoreAPI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using Newtonsoft.Json;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Xml;
using APPManager.Download;
using System.Xml.Linq;
using CefSharp;
using WebControl = CefSharp.Wpf.ChromiumWebBrowser;
using Newtonsoft.Json.Converters;
using CefSharp.Wpf;
using System.Windows.Interop;


/// <summary>
/// MainContent.xaml 的互動邏輯
/// </summary>
namespace APPManager
{
    public partial class MainContent : UserControl, IComponentConnector
    {
        /// <summary>
        /// data is the newly fetched list text, isCache tells whether that text came from a cache,
        /// and appListUrl names the source so repeated blank responses can be tracked. Nothing is
        /// returned. The results are the stored list text, the FORCE values in installed
        /// AppInfo.xml files, the shared id-keyed dictionaries, and the item controls in the list
        /// views. In the code shown, isCache only decides whether existing large items reload their
        /// tags. The local-folder fallback calls back into this method with isCache false.
        /// </summary>
        private void UpdateAppListFromJsonString(string data, bool isCache, string appListUrl)
        {
            // Everything below runs under this try. An exception that no inner catch handles ends
            // the whole update. It skips the remaining apps, the sort and removal steps, the
            // completion flags and the notification, and it is logged together with the stored
            // list text.
            try
            {
                #region 取得app清單
                // Any non-blank text that differs from the stored copy replaces it and is saved
                // under AppIdList. A good response also clears the record of servers that sent
                // blank data. Text equal to the stored copy is not saved again, but the processing
                // below still runs on json_appIdList, so an unchanged list still refreshes the
                // views.
                if (json_appIdList != data && data.Trim() != "")
                {
                    Func.SystemLogger(Define.LogStatus.INFO, Application.Current, "[UpdateAppListFromJsonString] get app list data ok!!");
                    json_appIdList = data;
                    // Parsing below always reads json_appIdList and never data directly, so
                    // whatever is stored here is what the rest of the method works on.
                    Func.SetAppPermanentData("AppIdList", json_appIdList);
                    list_applist_error_server.Clear();
                }
                else if (data.Trim() == "")
                {
                    // Blank data leaves json_appIdList as it was, so everything after this region
                    // works on the last stored list instead of stopping.
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[UpdateAppListFromJsonString] app list data is empty");
                    if (appListUrl != "")
                    {

                        // Worked case: the first blank response from a URL only adds that URL to
                        // list_applist_error_server. A second blank response from the same URL
                        // shows the App list error tray message, provided no non-blank data
                        // cleared the list in between. Blank data with an empty appListUrl is only
                        // logged.
                        if (list_applist_error_server.Contains(appListUrl))
                        {
                            this.ShowSystemTrayMessage(Common.login_window_title, Func.GetResource("APPM.k106", "App list error").ToString(), "", "", "", false, 0, 0, "", "", "", "", true);
                        }
                        else
                        {
                            list_applist_error_server.Add(appListUrl);
                        }
                    }
                }
                else if (data.Trim() == "[]")
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[UpdateAppListFromJsonString] app list data = " + data);
                    json_appIdList = data;
                    Func.SetAppPermanentData("AppIdList", json_appIdList);
                    list_applist_error_server.Clear();
                }
                #endregion

                // Collects the ids accepted in this pass. The removal step near the end drops list
                // items whose ids are not here. An app that vanished from the list, or that failed
                // the status filter, therefore also vanishes from the views.
                List<string> add_appid = new List<string>();
                // Array format: each element is an app object with app-level fields and a release
                // object. It may also hold an object under the review key, which is used when
                // isReviewVersion is set.
                if (NewAppManager == "2")
                {
                    // The as-cast gives null whenever the stored text is not a JSON array, for
                    // example an object or text that deserializes to nothing. That null is what
                    // switches processing to building the list from local folders.
                    JArray jarray_appId = JsonConvert.DeserializeObject(json_appIdList) as JArray;
                    if (jarray_appId == null)
                    {
                        jarray_appId = new JArray();

                        #region load ext	
                        // Fallback: every folder below AppFiles is a candidate, at any depth
                        // because of SearchOption.AllDirectories. The folder name becomes the app
                        // id, and folders whose names end in _Logs are skipped.
                        List<string> list_dir2 = Directory.GetDirectories(Prop.AppRootPath + "AppFiles", "*", SearchOption.AllDirectories).ToList();
                        foreach (string dir_name2 in list_dir2)
                        {
                            string appid = new DirectoryInfo(dir_name2).Name;
                            if (appid.EndsWith("_Logs"))
                                continue;
                            JObject joApp = new JObject();
                            joApp["appid"] = appid;
                            // Only folders whose AppInfo.xml yields a map containing APPVER
                            // produce an entry. A missing or unreadable file, or one without
                            // APPVER, leaves the folder out. APPNAME fills the name, description
                            // and update_info fields, and the app-level strings stay empty.
                            Property<string, string> app_ext = AppInfo.GetAppInfoMap(dir_name2 + "\\AppInfo.xml", this, true);
                            if (app_ext != null)
                            {
                                if (app_ext.ContainsKey("APPVER"))
                                {
                                    joApp["appname"] = app_ext["APPNAME"];
                                    joApp["target_audience"] = "";
                                    joApp["force_update"] = "";
                                    joApp["category"] = "";
                                    JObject joRelease = new JObject();
                                    // 12 is the only status the non-review filter below accepts,
                                    // so every locally found app passes that filter when the built
                                    // list is processed.
                                    joRelease["status_code"] = "12";
                                    joRelease["force_update"] = "";
                                    joRelease["version"] = app_ext["APPVER"];
                                    joRelease["description"] = app_ext["APPNAME"];
                                    joRelease["update_info"] = app_ext["APPNAME"];
                                    joApp["release"] = joRelease;
                                    jarray_appId.Add(joApp);
                                }

                            }
                        }
                        // Traced: the built text always parses as a JArray, even as [] when no
                        // folder qualified, and it differs from the unparsable stored text. The
                        // inner call therefore saves it and takes the parsing branch without
                        // recursing again. That inner call does all the remaining work, including
                        // sorting, removal and the completion notification, with isCache false so
                        // tags load. The return keeps this outer call from repeating that work on
                        // the old text.
                        UpdateAppListFromJsonString(jarray_appId.ToString(Newtonsoft.Json.Formatting.None), false, appListUrl);
                        #endregion
                        return;
                    }
                    if (jarray_appId != null)
                    {
                        // Each element must be an object with appid, appname, target_audience,
                        // force_update and category. A non-object element fails the foreach cast,
                        // and a missing field makes ToString on null throw. Either way the outer
                        // catch ends the update for all remaining apps.
                        foreach (JObject key in jarray_appId)
                        {
                            string appid = key["appid"].ToString();
                            string appname = key["appname"].ToString();
                            // A locally known name in dict_appName replaces the listed name. It is
                            // used for display, for dict_appid_app_name and for the menu entry.
                            if (dict_appName.ContainsKey(appid))
                                appname = dict_appName[appid];

                            string target_audience = key["target_audience"].ToString();
                            string force_update = key["force_update"].ToString();
                            string category = key["category"].ToString();
                            string status_code = "0";
                            string version = "";
                            string description = "";
                            string updatedAt = "";
                            string update_info = "";
                            string forceBetaVersion = "";
                            string forceReleaseVersion = "";

                            JArray tag_json = null;

                            // tags is optional. A value that is not an array also leaves tag_json
                            // null, and StartLoadTag later receives that null.
                            if (key["tags"] != null)
                            {
                                tag_json = key["tags"] as JArray;
                            }

                            if (key["forceBetaVersion"] != null)
                                forceBetaVersion = key["forceBetaVersion"].ToString();

                            if (key["forceReleaseVersion"] != null)
                                forceReleaseVersion = key["forceReleaseVersion"].ToString();
                            Func.SystemLogger(Define.LogStatus.INFO, Application.Current, "[UpdateAppListFromJsonString] appid=" + appid + " forceBetaVersion=" + forceBetaVersion + " forceReleaseVersion=" + forceReleaseVersion);
                            // Without isReviewVersion, forceReleaseVersion is always used. With
                            // it, a non-empty forceBetaVersion wins when forceReleaseVersion is
                            // empty, or when CompareVersion2(beta, release) returns true. Example:
                            // beta 2.1 with an empty release gives 2.1. Beta 2.1 with release 2.0
                            // gives 2.1 only if CompareVersion2 returns true for that pair,
                            // otherwise 2.0.
                            string forceVer = forceReleaseVersion;
                            if (isReviewVersion && !string.IsNullOrEmpty(forceBetaVersion))
                            {
                                if (string.IsNullOrEmpty(forceReleaseVersion))
                                    forceVer = forceBetaVersion;

                                if (!string.IsNullOrEmpty(forceReleaseVersion) && CompareVersion2(forceBetaVersion, forceReleaseVersion))
                                    forceVer = forceBetaVersion;
                            }

                            // The rest of the loop treats the presence of this AppInfo.xml as
                            // meaning the app is installed. It decides forced updates, the FORCE
                            // sync, and whether items enter the management views.
                            string force_file_path = AppFilesPath + appid + "\\" + "AppInfo.xml";
                            // The old entry is removed first, so a requirement that no longer
                            // applies is dropped. It comes back only through the assignments
                            // below.
                            if (dict_force_update.ContainsKey(appid))
                                dict_force_update.Remove(appid);

                            // An app without AppInfo.xml never gets a forced-update entry,
                            // whatever forceVer holds.
                            if (File.Exists(force_file_path))
                            {
                                Property<string, string> app_info = AppInfo.GetAppInfoMap(force_file_path, Application.Current, true);
                                if (app_info != null && app_info.ContainsKey("APPVER"))
                                {
                                    // Recording needs forceVer and the installed APPVER both
                                    // non-empty, and CompareVersion2(forceVer, APPVER) true. For
                                    // example, forceVer 3.0 against installed 2.5 is recorded only
                                    // if CompareVersion2 returns true for that pair.
                                    if (!string.IsNullOrEmpty(forceVer) && !string.IsNullOrEmpty(app_info["APPVER"]) && CompareVersion2(forceVer, app_info["APPVER"]))
                                    {
                                        dict_force_update[appid] = forceVer;
                                        Func.SystemLogger(Define.LogStatus.INFO, Application.Current, "[UpdateAppListFromJsonString] appid=" + appid + " version=" + app_info["APPVER"] + " force_ver=" + forceVer + " --> 需要強制更新");
                                    }
                                }
                                else
                                {
                                    // When AppInfo.xml exists but gives no map or no APPVER, the
                                    // app is recorded with forceVer without any comparison, even
                                    // when forceVer is empty.
                                    dict_force_update[appid] = forceVer;
                                    Func.SystemLogger(Define.LogStatus.INFO, Application.Current, "[UpdateAppListFromJsonString] appid=" + appid + " force_ver=" + forceVer + " --> 需要強制更新");
                                }
                            }

                            JObject jobject_release = null;
                            bool isReview = false;
                            // When isReviewVersion is set and the entry has a review key, that
                            // object is read and isReview becomes true. Otherwise, or when that
                            // value is not an object and the as-cast gives null, the release
                            // object is used instead.
                            if (isReviewVersion && key["review"] != null)
                            {
                                jobject_release = key["review"] as JObject;
                                isReview = true;
                            }
                            if (jobject_release == null && key["release"] != null)
                                jobject_release = key["release"] as JObject;

                            // An entry with no usable object skips everything below. It is not
                            // added to add_appid and gets no dictionary values and no UI work, so
                            // the removal step later drops its existing items.
                            if (jobject_release != null)
                            {
                                if (jobject_release["status_code"] != null)
                                    status_code = jobject_release["status_code"].ToString();

                                // A force_update in the chosen object overrides the app-level
                                // value read above. The resulting value is what goes into the
                                // FORCE key and into the items' forceUpdate.
                                if (jobject_release["force_update"] != null)
                                    force_update = jobject_release["force_update"].ToString();

                                // Status filter: with isReview the entry passes on 06, 08 or 12;
                                // otherwise it passes only on 12. A rejected app continues before
                                // add_appid.Add. For example, a release entry with status 06 is
                                // not shown and its existing items are removed later.
                                if (isReview)
                                {
                                    if (status_code != "06" && status_code != "08" && status_code != "12")
                                        continue;
                                    else
                                        add_appid.Add(appid);
                                }
                                else
                                {
                                    if (status_code != "12")
                                        continue;
                                    else
                                        add_appid.Add(appid);
                                }

                                // Fields missing from the chosen object keep their empty defaults.
                                // Version and update_info are stored below even when empty.
                                if (jobject_release["version"] != null)
                                    version = jobject_release["version"].ToString();

                                if (jobject_release["description"] != null)
                                    description = jobject_release["description"].ToString();

                                if (jobject_release["updatedAt"] != null)
                                    updatedAt = jobject_release["updatedAt"].ToString();

                                if (jobject_release["update_info"] != null)
                                    update_info = jobject_release["update_info"].ToString();

                                // These dictionaries are written only for apps that passed the
                                // filter. Each write overwrites the value from an earlier pass for
                                // the same appid.
                                dict_appid_server_ver[appid] = version;
                                dict_appid_update_info[appid] = update_info;
                                dict_appid_app_name[appid] = appname;

                                // appIsInstalled becomes true only when AppInfo.xml exists and the
                                // FORCE sync below reads it, and rewrites it when needed, without
                                // throwing. A failed read leaves the app treated as not installed
                                // when items are placed.
                                bool appIsInstalled = false;
                                if (File.Exists(force_file_path))
                                {
                                    try
                                    {
                                        Property<string, string> pp = new Property<string, string>();
                                        using (XmlTextReader reader = new XmlTextReader(force_file_path))
                                        {
                                            // With XmlResolver set to null, the reader does not
                                            // fetch external resources, such as a DTD, that the
                                            // file refers to.
                                            reader.XmlResolver = null;
                                            pp.ReadXml(reader);
                                            // The reader is closed before the writer opens the
                                            // same path, so the file is no longer held open for
                                            // reading when it is overwritten.
                                            reader.Close();

                                            // The file is rewritten only when FORCE is missing or
                                            // differs, so an unchanged value leaves it untouched.
                                            // The whole map is written back as indented UTF-8,
                                            // replacing the previous content.
                                            if (!pp.ContainsKey("FORCE") || pp["FORCE"] != force_update)
                                            {
                                                pp["FORCE"] = force_update;

                                                using (XmlTextWriter writer = new XmlTextWriter(force_file_path, Encoding.UTF8))
                                                {
                                                    writer.Formatting = System.Xml.Formatting.Indented;
                                                    pp.WriteXml(writer);
                                                    writer.Close();
                                                }
                                            }
                                        }
                                        appIsInstalled = true;
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, "[UpdateAppListFromJsonString] 1 " + ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }

                                // Done is reset before the UI work is queued, set in that work's
                                // finally block, and awaited right after queuing. This loop
                                // therefore does not move to the next app until the item lists
                                // have been updated for this one.
                                Done.Reset();
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                (ThreadStart)delegate()
                                {
                                    try
                                    {

                                        // isFind is set by a match in either place, but
                                        // isAlreadyFind only by a match in list_appListItemBig2.
                                        // Only that second case later calls CheckVersion on the
                                        // small item.
                                        bool isFind = false;
                                        bool isAlreadyFind = false;

                                        AppListItemBig2 item_big = null;
                                        AppListItemSmall item_small = null;
                                        AppListItemSmall2 item_small2 = null;

                                        foreach (AppListItemBig2 item in list_appListItemBig2)
                                        {
                                            if (item != null && item.appId == appid)
                                            {
                                                isFind = true;
                                                isAlreadyFind = true;
                                                item_big = item;
                                                break;
                                            }
                                        }
                                        // A found large item takes the new force_update straight
                                        // away, before any other field is refreshed.
                                        if (item_big != null)
                                            item_big.forceUpdate = force_update;

                                        // The foreach casts every child of this panel to
                                        // AppListItemSmall. A child of another type throws, the
                                        // catch below logs it, and Done is still set.
                                        foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children)
                                        {
                                            if (item.appId == appid)
                                            {
                                                isFind = true;
                                                item_small = item;
                                                break;
                                            }
                                        }

                                        if (item_small != null)
                                            item_small.forceUpdate = force_update;

                                        // add_appid already holds appid here, because it was added
                                        // before this work was queued. New items are therefore
                                        // built exactly when no item for the app exists in either
                                        // place.
                                        if (!isFind && add_appid.Contains(appid))
                                        {
                                            item_big = new AppListItemBig2(appid, appname, version, status_code, category, force_update, target_audience);
                                            list_appListItemBig2.Add(item_big);
                                            item_big.appTag.appid = appid;
                                            item_big.appTag.StartLoadTag(tag_json);
                                            // With no saved order, the large item goes straight
                                            // into AppList3. Otherwise the sort step near the end
                                            // adds items in AppItemOrder order.
                                            if (AppItemOrder.Count == 0)
                                                AppList3.self.AddAppListItem(item_big);

                                            // The small item also carries description, updatedAt
                                            // and update_info, which the large item does not take.
                                            item_small = new AppListItemSmall(appid, appname, version, status_code, category, force_update, description, updatedAt, update_info);
                                            list_appListItemSmall.Add(item_small);

                                            // With MainWindowPostfix 4, an AppListItemSmall2 is
                                            // also kept for every new app, installed or not.
                                            if (MainWindowPostfix == "4")
                                            {
                                                item_small2 = new AppListItemSmall2(appid, appname, version, status_code, category, force_update, description, updatedAt, update_info);
                                                this.list_appListItemSmall2.Add(item_small2);
                                            }

                                            // The large and small items exist for every accepted
                                            // app, but only installed apps enter the AppManagement
                                            // views and, with postfix 4, the app menu.
                                            if (appIsInstalled)
                                            {
                                                AppManagement.self.AddItem(item_small);

                                                if (MainWindowPostfix == "4")
                                                {
                                                    AppManagement2.self.AddItem(appid);
                                                    AddAppMenuItem(appid, appname);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (item_big != null)
                                            {
                                                // Existing items reload tags only when the data did
                                                // not come from cache. Newly created items always
                                                // load them.
                                                if (!isCache)
                                                {
                                                    item_big.appTag.appid = appid;
                                                    item_big.appTag.StartLoadTag(tag_json);
                                                }

                                                item_big.appName = appname;
                                                item_big.text.Text = appname;
                                                // Category labels are looked up by category id plus
                                                // culture; for example, category 5 with culture
                                                // en-US uses key 5en-US. With no such key the label
                                                // keeps its old text.
                                                if (hash_cate_des.ContainsKey(category + Prop.AppCulture))
                                                    item_big.text_category.Text = hash_cate_des[category + Prop.AppCulture].ToString();
                                                item_big.statusCode = status_code;
                                                item_big.appNewVersion = version;
                                                item_big.text_targetAudience.Text = target_audience;
                                            }

                                            if (item_small != null)
                                            {
                                                item_small.appName = appname;
                                                item_small.statusCode = status_code;
                                                item_small.appNewVersion = version;
                                                item_small.description = description;
                                                item_small.text.Text = item_small.appName;
                                                item_small.text_newVersion.Text = item_small.appNewVersion;
                                                // Keeps the part before the first space and turns
                                                // hyphens into slashes, so YYYY-MM-DD hh:mm shows as
                                                // YYYY/MM/DD. An empty updatedAt gives an empty
                                                // label.
                                                item_small.text_updatedAt.Text = updatedAt.Split(' ')[0].Replace("-", "/");
                                                item_small.SetUpdateInfo(update_info, item_small.description);

                                                // CheckVersion runs only for apps already present in
                                                // the large item list, not for apps found only in
                                                // AppManagement.
                                                if (isAlreadyFind)
                                                    item_small.CheckVersion(version);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, "[UpdateAppListFromJsonString] 2 " + ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                    finally
                                    {
                                        // Set in finally so the waiting loop is released even when
                                        // this UI work throws.
                                        Done.Set();
                                    }
                                });
                                Done.WaitOne();
                            }
                        }
                    }
                }
                #region Previous
                else
                {
                    // Dictionary format: the stored text must deserialize to arrays keyed CATE,
                    // DEL, HIDE and ADD. CATE and HIDE are optional. DEL and ADD are read without
                    // a check, so text lacking either throws into the outer catch.
                    rootdict = JsonConvert.DeserializeObject<Dictionary<string, JArray>>(json_appIdList);

                    #region category
                    // The category map is rebuilt from scratch on each pass, so categories dropped
                    // from CATE lose their labels.
                    if (hash_cate_des != null)
                        hash_cate_des.Clear();

                    if (rootdict.ContainsKey("CATE"))
                    {
                        foreach (JObject p in rootdict["CATE"])
                        {
                            // Every property value is cast to string, and each category entry must
                            // have CATE and DES.
                            Dictionary<string, string> dict2 = p.Properties().ToDictionary(p1 => p1.Name, p1 => (string)p1.Value);
                            string cate2 = dict2["CATE"];
                            string[] des2 = dict2["DES"].Split('|');
                            // When a resource named AppCategory.k plus the category id exists, it
                            // labels the category the same way in all three cultures and DES is
                            // not used.
                            string str_cate_res = Func.GetResource("AppCategory.k" + cate2, "").ToString();
                            if (str_cate_res != "")
                            {
                                hash_cate_des[cate2 + "en-US"] = str_cate_res;
                                hash_cate_des[cate2 + "zh-CHT"] = str_cate_res;
                                hash_cate_des[cate2 + "zh-CHS"] = str_cate_res;
                            }
                            else
                            {
                                // DES holds three labels separated by a vertical bar, for en-US,
                                // zh-CHT and zh-CHS. An empty second or third part falls back to
                                // the first. Example: A|B| gives A, B and A. A DES with fewer than
                                // three parts throws, and the outer catch ends the update.
                                hash_cate_des[cate2 + "en-US"] = des2[0];
                                hash_cate_des[cate2 + "zh-CHT"] = des2[1] == "" ? des2[0] : des2[1];
                                hash_cate_des[cate2 + "zh-CHS"] = des2[2] == "" ? des2[0] : des2[2];
                            }

                        }

                        // Queued without waiting. With NewAppManager 0 and AppList present,
                        // existing category headers in both panels are relabelled for the current
                        // culture. The labels come from whatever hash_cate_des holds when the work
                        // runs.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        (ThreadStart)delegate()
                        {
                            try
                            {
                                if (NewAppManager == "0" && AppList.self != null)
                                {
                                    foreach (object item in AppList.self.stackPanel1.Children)
                                    {
                                        AppListCategoryItem item2 = item as AppListCategoryItem;
                                        if (item2 != null)
                                        {
                                            item2.text.Text = hash_cate_des[item2.cate + Prop.AppCulture].ToString();
                                        }
                                    }
                                    foreach (object item in AppList.self.stackPanel2.Children)
                                    {
                                        AppListCategoryItem item2 = item as AppListCategoryItem;
                                        if (item2 != null)
                                        {
                                            item2.text.Text = hash_cate_des[item2.cate + Prop.AppCulture].ToString();
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, "[UpdateAppListFromJsonString] 1 " + ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        });
                    }
                    #endregion

                    #region delete app
                    // Each DEL entry must have ID, VER and DELC and is handled in its own try. A
                    // bad entry is logged and skipped without stopping the others.
                    foreach (JObject dyn in rootdict["DEL"])
                    {
                        try
                        {
                            Dictionary<string, string> dict2 = dyn.Properties().ToDictionary(p => p.Name, p => (string)p.Value);
                            string appid = dict2["ID"];

                            string current_ver = dict2["VER"];

                            // Only DELC 1 removes anything; any other DEL entry is read and passed
                            // over.
                            if (dict2["DELC"] == "1")
                            {
                                // The id becomes part of a folder path, so an id that is not a
                                // single plain file name is skipped.
                                if (!IsSingleFileName(appid))
                                    continue;

                                string app_path = AppFilesPath + appid + "\\";
                                // Nothing is removed when GetAppInfoMap gives no map for the app's
                                // AppInfo.xml.
                                Property<string, string> pp = AppInfo.GetAppInfoMap(app_path + "AppInfo.xml", this, true);
                                if (pp != null)
                                {
                                    // The executable path joins the app folder, APPDIR and APPEXE
                                    // from AppInfo.xml. That path and the display name are what
                                    // ProcessRunning receives.
                                    string str_app_bin = app_path + pp["APPDIR"] + "\\" + pp["APPEXE"];

                                    string encoding = pp.ContainsKey("ZIPENCODE") ? pp["ZIPENCODE"] : Func.GetAppProperty("AppBinaryEncoding", "UTF-8").ToString();
                                    if (encoding.ToUpper().StartsWith("UTF") && encoding.IndexOf("-") < 0)
                                        encoding = encoding.ToUpper().Replace("UTF", "UTF-");
                                    Encoding enc = Encoding.GetEncoding(encoding);
                                    string app_name = pp["APPNAME"];
                                    if (dict_appName.ContainsKey(appid))
                                        app_name = dict_appName[appid];

                                    #region process running
                                    // When ProcessRunning returns true, this entry is skipped and
                                    // nothing is deleted or unlisted in this pass.
                                    bool isProcessRunning = ProcessRunning(str_app_bin, appid, app_name, true, true, 1);
                                    if (isProcessRunning)
                                        continue;
                                    #endregion

                                    // Writing the UID to the registry has its own try, so a
                                    // failure there is logged and the removal still goes ahead.
                                    try
                                    {
                                        Func.WriteRegistry(pp["UID"], "temp");
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, "[UpdateAppListFromJsonString] 2 " + ex.Message + Environment.NewLine + ex.StackTrace);
                                    }

                                    Func.SystemLogger(Define.LogStatus.INFO, this, "App下架，並且設定強制移除App " + appid);

                                    // The app folder is deleted first; its items are then taken
                                    // out of whichever views the current mode uses.
                                    if (Directory.Exists(app_path))
                                        Common.DeleteDirectory(app_path, this);

                                    if (NewAppManager == "2" || MainWindowPostfix == "4")
                                    {
                                        // Matches are gathered first and removed afterwards,
                                        // because removing from Children while a foreach walks it
                                        // would throw InvalidOperationException.
                                        List<AppListItemSmall> remove_list = new List<AppListItemSmall>();
                                        foreach (object item in AppManagement.self.stackPanel.Children)
                                        {
                                            AppListItemSmall item2 = item as AppListItemSmall;
                                            if (item2 != null && item2.appId == appid)
                                                remove_list.Add(item2);
                                        }
                                        foreach (AppListItemSmall item in remove_list)
                                            AppManagement.self.stackPanel.Children.Remove(item);

                                        if (MainWindowPostfix == "4")
                                        {
                                            List<AppListItemSmall2> remove_list2 = new List<AppListItemSmall2>();
                                            List<object> stackPanelChilderen = AppManagement2.self.stackPanel.Children.Cast<object>().ToList();
                                            if (Common.IsTC4)
                                                stackPanelChilderen = AppManagement2.self.wrapPanel.Children.Cast<object>().ToList();
                                            foreach (object item in stackPanelChilderen)
                                            {
                                                AppListItemSmall2 item2 = item as AppListItemSmall2;
                                                if (item2 != null && item2.appId == appid)
                                                    remove_list2.Add(item2);
                                            }
                                            foreach (AppListItemSmall2 item in remove_list2)
                                                AppManagement2.self.stackPanel.Children.Remove(item);
                                        }
                                    }
                                    else
                                    {
                                        // In the other modes, only AppList's stackPanel1 is
                                        // searched for the app's items.
                                        List<AppListItem> remove_list = new List<AppListItem>();
                                        foreach (object item in AppList.self.stackPanel1.Children)
                                        {
                                            AppListItem item2 = item as AppListItem;
                                            if (item2 != null && item2.appId == appid)
                                                remove_list.Add(item2);
                                        }

                                        foreach (AppListItem item in remove_list)
                                            AppList.self.stackPanel1.Children.Remove(item);
                                    }

                                    #region LogMemberAction
                                    // Each forced removal is logged as REMOTE DEL with the login
                                    // id, the app id, the version listed in the entry, and
                                    // AppRegions.
                                    LogMemberAction log = new LogMemberAction();
                                    log.LogAction(login_id, appid, current_ver, AppRegions, "REMOTE DEL");
                                    #endregion
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, "[UpdateAppListFromJsonString] 3 " + ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                    #endregion

                    #region delete app desktop icon

                    // HIDE is optional. Each entry's NAME names a desktop shortcut NAME.lnk, which
                    // is deleted when present. The single-name check keeps the built path directly
                    // inside the desktop folder, and each entry has its own try.
                    if (rootdict.ContainsKey("HIDE"))
                    {
                        foreach (JObject dyn in rootdict["HIDE"])
                        {
                            try
                            {
                                Dictionary<string, string> dict2 = dyn.Properties().ToDictionary(p => p.Name, p => (string)p.Value);
                                if (dict2.ContainsKey("NAME") && IsSingleFileName(dict2["NAME"]))
                                {
                                    string file_name = Environment.GetFolderPath(Environment.SpecialFolder.Desktop).ToString() + "\\" + dict2["NAME"] + ".lnk";
                                    if (File.Exists(file_name))
                                        File.Delete(file_name);
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                    }

                    #endregion

                    #region add app
                    // list_controller is emptied here and refilled inside the queued work for each
                    // controller entry, so it lists only the controllers named in this pass.
                    list_controller.Clear();
                    foreach (JObject dyn in rootdict["ADD"])
                    {
                        try
                        {
                            // Each ADD entry must have ID, NAME, VER, CATE, TIME and STATUS. FORCE
                            // is optional and defaults to 0.
                            Dictionary<string, string> dict = dyn.Properties().ToDictionary(p => p.Name, p => (string)p.Value);

                            // The id is recorded before any other field is read. An entry that
                            // throws later, for example on a missing NAME or a non-numeric CATE,
                            // still keeps its existing items from being removed.
                            add_appid.Add(dict["ID"]);

                            string appid = dict["ID"];
                            string appname = dict["NAME"];
                            if (dict_appName.ContainsKey(appid))
                                appname = dict_appName[appid];

                            string appversion = dict["VER"];
                            string category = dict["CATE"];
                            string time = dict["TIME"];
                            string status = dict["STATUS"];

                            string force_update = dict.ContainsKey("FORCE") ? dict["FORCE"] : "0";

                            //INTANGIBLE CONTROLLER
                            if (int.Parse(category) < 0)
                            {
                                // Reached for entries whose CATE parses to a negative number.
                                // These are handled as controllers through list_controller and
                                // controllerPath rather than as list items. Done is reset here and
                                // awaited after the branch, as in the item branch.
                                Done.Reset();
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                    (ThreadStart)delegate()
                                    {
                                        try
                                        {
                                            list_controller.Add(appid);
                                            hash_controllerVersion[appid] = appversion;

                                            bool isNewController = false;
                                            bool isForce = true;
                                            // serverVersion is read back from
                                            // hash_controllerVersion just after being stored, so
                                            // it equals this entry's VER.
                                            string serverVersion = hash_controllerVersion[appid].ToString();
                                            string clientVersion = "";
                                            string controllerPath = this.controllerPath + appid + "\\";
                                            // A missing controller folder means a fresh, forced
                                            // download. An existing folder has its SettingInfo.xml
                                            // VERSION compared, and that version stays empty when
                                            // the file gives no map. The download is then unforced
                                            // and happens only when CompareVersion(serverVersion,
                                            // clientVersion) returns true.
                                            if (!Directory.Exists(controllerPath))
                                            {
                                                isNewController = true;
                                                isForce = true;
                                            }
                                            else
                                            {
                                                Property<string, string> pp = AppInfo.GetAppInfoMap(this.controllerPath + appid + "\\" + "SettingInfo.xml", this, false);
                                                if (pp != null)
                                                    clientVersion = pp["VERSION"];

                                                if (CompareVersion(serverVersion, clientVersion))
                                                {
                                                    isNewController = true;
                                                    isForce = false;
                                                }
                                            }

                                            if (isNewController)
                                            {
                                                // The download window gets the installed version in
                                                // clientVersion, which is empty for a fresh
                                                // controller. Its three handlers are attached before
                                                // StartDownload so that events raised by the
                                                // download reach them. The window is owned by the
                                                // main window unless DoNotShowMainWindow is 1.
                                                DownloadingApp info = new DownloadingApp(appid, appname, clientVersion, null, time, status, category, false, isForce, false);
                                                if (DoNotShowMainWindow != "1")
                                                    info.Owner = Application.Current.MainWindow;

                                                info.OnFailedEvent += new DownloadingApp.DownloadFailedDelegate(downloadingWindow_OnFailedEvent);
                                                info.OnDownloadCompletedEvent += new DownloadingApp.DownloadCompletedDelegate(downloadingWindow_OnDownloadCompletedEvent);
                                                info.OnInstalledCompletedEvent += new DownloadingApp.InstalledCompletedDelegate(downloadingWindow_OnInstalledCompletedEvent);
                                                info.StartDownload();
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, "[UpdateAppListFromJsonString] 4 " + ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                        finally
                                        {
                                            Done.Set();
                                        }
                                    });
                            }
                            else
                            {
                                //不用Load App List 
                                string app_info_path = AppFilesPath + appid + "\\" + "AppInfo.xml";
                                // Same FORCE sync as in the array format. appIsInstalled becomes
                                // true only when AppInfo.xml exists, is read, and is rewritten if
                                // FORCE is missing or differs, all without an exception.
                                bool appIsInstalled = false;
                                if (File.Exists(app_info_path))
                                {
                                    try
                                    {
                                        Property<string, string> pp = new Property<string, string>();
                                        XmlTextReader reader = new XmlTextReader(app_info_path);
                                        // External resources referenced by the file are not
                                        // fetched. The reader is closed before the writer reopens
                                        // the same path.
                                        reader.XmlResolver = null;
                                        pp.ReadXml(reader);
                                        reader.Close();

                                        if (!pp.ContainsKey("FORCE") || pp["FORCE"] != force_update)
                                        {
                                            pp["FORCE"] = force_update;

                                            using (XmlTextWriter writer = new XmlTextWriter(app_info_path, Encoding.UTF8))
                                            {
                                                writer.Formatting = System.Xml.Formatting.Indented;
                                                pp.WriteXml(writer);
                                                writer.Close();
                                            }
                                        }
                                        appIsInstalled = true;
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }

                                Done.Reset();
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                (ThreadStart)delegate()
                                {
                                    try
                                    {

                                        #region Category
                                        // Makes sure each AppList panel has a header for this
                                        // category before items are placed, because new items are
                                        // inserted right after their header. Installed items go
                                        // into stackPanel1 and the rest into stackPanel2. New
                                        // headers are collapsed when AppCategoryOrder is empty.
                                        if (AppList.self != null)
                                        {
                                            bool isCategory1Find = false;
                                            bool isCategory2Find = false;
                                            foreach (object child in AppList.self.stackPanel1.Children)
                                            {
                                                AppListCategoryItem item2 = child as AppListCategoryItem;
                                                if (item2 != null && item2.cate == category)
                                                {
                                                    isCategory1Find = true;
                                                    break;
                                                }
                                            }
                                            foreach (object child in AppList.self.stackPanel2.Children)
                                            {
                                                AppListCategoryItem item2 = child as AppListCategoryItem;
                                                if (item2 != null && item2.cate == category)
                                                {
                                                    isCategory2Find = true;
                                                    break;
                                                }
                                            }

                                            if (!isCategory1Find)
                                            {
                                                AppListCategoryItem category_item = new AppListCategoryItem();
                                                category_item.cate = category;
                                                category_item.text.Text = hash_cate_des[category + Prop.AppCulture].ToString();
                                                if (AppCategoryOrder == "")
                                                    category_item.Visibility = System.Windows.Visibility.Collapsed;
                                                AppList.self.stackPanel1.Children.Add(category_item);
                                            }

                                            if (!isCategory2Find)
                                            {
                                                AppListCategoryItem category_item = new AppListCategoryItem();
                                                category_item.cate = category;
                                                category_item.text.Text = hash_cate_des[category + Prop.AppCulture].ToString();
                                                if (AppCategoryOrder == "")
                                                    category_item.Visibility = System.Windows.Visibility.Collapsed;
                                                AppList.self.stackPanel2.Children.Add(category_item);
                                            }
                                        }
                                        #endregion

                                        bool isFind = false;
                                        bool isAlreadyFind = false;

                                        AppListItem item = null;
                                        AppListItemBig item_big = null;
                                        AppListItemBig2 item_big2 = null;
                                        AppListItemSmall item_small = null;
                                        AppListItemSmall2 item_small2 = null;

                                        // Existing items are looked up per mode. NewAppManager 1
                                        // uses the AppListItemBig and AppListItemSmall lists;
                                        // value 2 or MainWindowPostfix 4 uses list_appListItemBig2
                                        // and the AppManagement panels. Each match takes the new
                                        // force_update at once.
                                        if (NewAppManager == "1")
                                        {
                                            foreach (AppListItemBig item2 in list_appListItemBig)
                                            {
                                                if (item2 != null && item2.appId == dict["ID"])
                                                {
                                                    isFind = true;
                                                    isAlreadyFind = true;
                                                    item_big = item2;
                                                    break;
                                                }
                                            }
                                            if (item_big != null)
                                                item_big.forceUpdate = force_update;

                                            foreach (AppListItemSmall item2 in list_appListItemSmall)
                                            {
                                                AppListItemSmall item3 = item2 as AppListItemSmall;
                                                if (item3.appId == dict["ID"])
                                                {
                                                    isFind = true;
                                                    item_small = item3;
                                                    break;
                                                }
                                            }

                                            if (item_small != null)
                                                item_small.forceUpdate = force_update;
                                        }
                                        else if (NewAppManager == "2" || MainWindowPostfix == "4")
                                        {
                                            foreach (AppListItemBig2 item2 in list_appListItemBig2)
                                            {
                                                if (item2 != null && item2.appId == dict["ID"])
                                                {
                                                    isFind = true;
                                                    isAlreadyFind = true;
                                                    item_big2 = item2;
                                                    break;
                                                }
                                            }
                                            if (item_big2 != null)
                                                item_big2.forceUpdate = force_update;


                                            foreach (AppListItemSmall item2 in AppManagement.self.stackPanel.Children)
                                            {
                                                if (item2.appId == dict["ID"])
                                                {
                                                    isFind = true;
                                                    item_small = item2;
                                                    break;
                                                }
                                            }

                                            if (item_small != null)
                                                item_small.forceUpdate = force_update;

                                            if (MainWindowPostfix == "4")
                                            {
                                                List<object> list1 = AppManagement2.self.stackPanel.Children.Cast<object>().ToList();
                                                if (Common.IsTC4)
                                                    list1 = AppManagement2.self.wrapPanel.Children.Cast<object>().ToList();

                                                // The foreach casts every child of the chosen panel,
                                                // which is wrapPanel when Common.IsTC4 holds, to
                                                // AppListItemSmall2.
                                                foreach (AppListItemSmall2 item2 in list1)
                                                {
                                                    if (item2.appId == dict["ID"])
                                                    {
                                                        isFind = true;
                                                        item_small2 = item2;
                                                        break;
                                                    }
                                                }

                                                if (item_small2 != null)
                                                    item_small2.forceUpdate = force_update;
                                            }
                                        }

                                        // A match in stackPanel1 sets isAlreadyFind, while a match
                                        // in stackPanel2 sets only isFind. stackPanel2 is searched
                                        // second, so when both panels hold the app, its match is
                                        // the item updated.
                                        if (AppList.self != null)
                                        {
                                            foreach (object item2 in AppList.self.stackPanel1.Children)
                                            {
                                                AppListItem item3 = item2 as AppListItem;
                                                if (item3 != null && item3.appId == dict["ID"])
                                                {
                                                    isFind = true;
                                                    isAlreadyFind = true;
                                                    item = item3;
                                                    break;
                                                }
                                            }

                                            foreach (object item2 in AppList.self.stackPanel2.Children)
                                            {
                                                AppListItem item3 = item2 as AppListItem;
                                                if (item3 != null && item3.appId == dict["ID"])
                                                {
                                                    isFind = true;
                                                    item = item3;
                                                    break;
                                                }
                                            }

                                            if (item != null)
                                                item.forceUpdate = force_update;

                                            if (MainWindowPostfix == "4")
                                            {
                                                List<object> list1 = AppManagement2.self.stackPanel.Children.Cast<object>().ToList();
                                                if (Common.IsTC4)
                                                    list1 = AppManagement2.self.wrapPanel.Children.Cast<object>().ToList();

                                                foreach (AppListItemSmall2 item2 in list1)
                                                {
                                                    if (item2.appId == dict["ID"])
                                                    {
                                                        isFind = true;
                                                        item_small2 = item2;
                                                        break;
                                                    }
                                                }

                                                if (item_small2 != null)
                                                    item_small2.forceUpdate = force_update;
                                            }
                                        }

                                        // No existing item was found anywhere, so new ones are
                                        // built. The status defaults to 12 only when the entry has
                                        // no STATUS.
                                        if (!isFind)
                                        {
                                            string status2 = "12";
                                            if (dict.ContainsKey("STATUS"))
                                                status2 = dict["STATUS"];

                                            // NewAppManager 1 builds the large item only for
                                            // installed apps. It always builds the small item and
                                            // adds it to AppManagement.
                                            if (NewAppManager == "1")
                                            {
                                                if (appIsInstalled)
                                                {
                                                    item_big = new AppListItemBig(dict["ID"], dict["NAME"], dict["VER"], status2, dict["CATE"], force_update);
                                                    list_appListItemBig.Add(item_big);
                                                    if (AppItemOrder.Count == 0)
                                                        AppList2.self.AddAppListItem(item_big);
                                                }

                                                item_small = new AppListItemSmall(dict["ID"], dict["NAME"], dict["VER"], status2, dict["CATE"], force_update, dict.ContainsKey("DES") ? dict["DES"] : "", time, "");
                                                list_appListItemSmall.Add(item_small);

                                                AppManagement.self.AddItem(item_small);

                                                if (MainWindowPostfix == "4")
                                                {
                                                    item_small2 = new AppListItemSmall2(dict["ID"], dict["NAME"], dict["VER"], status2, dict["CATE"], force_update, dict.ContainsKey("DES") ? dict["DES"] : "", time, "");
                                                    this.list_appListItemSmall2.Add(item_small2);
                                                    AppManagement2.self.AddItem(appid);
                                                    AddAppMenuItem(appid, appname);
                                                }
                                            }
                                            else if (NewAppManager == "2" || MainWindowPostfix == "4")
                                            {
                                                // Value 2 or postfix 4 always builds the large item.
                                                // It goes into AppList3 only when there is no saved
                                                // order and AppList3 exists. The small item enters
                                                // AppManagement only when the app is installed.
                                                item_big2 = new AppListItemBig2(dict["ID"], dict["NAME"], dict["VER"], status2, dict["CATE"], force_update, "");
                                                list_appListItemBig2.Add(item_big2);
                                                if (AppItemOrder.Count == 0 && AppList3.self!=null)
                                                    AppList3.self.AddAppListItem(item_big2);

                                                item_small = new AppListItemSmall(dict["ID"], dict["NAME"], dict["VER"], status2, dict["CATE"], force_update, dict.ContainsKey("DES") ? dict["DES"] : "", "", "");
                                                list_appListItemSmall.Add(item_small);

                                                if (MainWindowPostfix == "4")
                                                {
                                                    item_small2 = new AppListItemSmall2(dict["ID"], dict["NAME"], dict["VER"], status2, dict["CATE"], force_update, dict.ContainsKey("DES") ? dict["DES"] : "", "", "");
                                                    this.list_appListItemSmall2.Add(item_small2);
                                                }

                                                if (appIsInstalled)
                                                {
                                                    AppManagement.self.AddItem(item_small);

                                                    if (MainWindowPostfix == "4")
                                                    {
                                                        AppManagement2.self.AddItem(appid);
                                                        AddAppMenuItem(appid, appname);
                                                    }
                                                }
                                            }

                                            if (AppList.self != null)
                                            {
                                                // The AppListItem gets a highlight style chosen by
                                                // status: ItemHighLightBorderStyle2 for 06 or 08,
                                                // ItemHighLightBorderStyle1 otherwise. Its rect is
                                                // hidden when AppCategoryOrder is empty.
                                                item = new AppListItem(dict["ID"], dict["NAME"], dict["VER"], status2, dict["CATE"], force_update);
                                                if (AppCategoryOrder == "")
                                                    item.rect.Visibility = System.Windows.Visibility.Collapsed;

                                                if (status2 == "06" || status2 == "08")
                                                {
                                                    item.border_highlight.Style = Func.GetResource("ItemHighLightBorderStyle2", null) as Style;
                                                }
                                                else
                                                {
                                                    item.border_highlight.Style = Func.GetResource("ItemHighLightBorderStyle1", null) as Style;
                                                }

                                                // An installed item goes right after its category
                                                // header in stackPanel1, and that header becomes
                                                // visible when AppCategoryOrder is set. The return
                                                // leaves only this delegate, not the method. finally
                                                // still sets Done, and the image_beta step below is
                                                // not reached for installed items.
                                                if (appIsInstalled)
                                                {
                                                    foreach (object item2 in AppList.self.stackPanel1.Children)
                                                    {
                                                        AppListCategoryItem item3 = item2 as AppListCategoryItem;
                                                        if (item3 != null && item3.cate == category)
                                                        {
                                                            if (AppCategoryOrder != "")
                                                                item3.Visibility = System.Windows.Visibility.Visible;
                                                            AppList.self.stackPanel1.Children.Insert(AppList.self.stackPanel1.Children.IndexOf(item3) + 1, item);
                                                            break;
                                                        }
                                                    }
                                                    return;
                                                }
                                                else
                                                {
                                                    // A not-installed item goes right after its category
                                                    // header in stackPanel2. With no matching header,
                                                    // the item is not inserted.
                                                    foreach (object item2 in AppList.self.stackPanel2.Children)
                                                    {
                                                        AppListCategoryItem item3 = item2 as AppListCategoryItem;
                                                        if (item3 != null && item3.cate == category)
                                                        {
                                                            if (AppCategoryOrder != "")
                                                                item3.Visibility = System.Windows.Visibility.Visible;
                                                            AppList.self.stackPanel2.Children.Insert(AppList.self.stackPanel2.Children.IndexOf(item3) + 1, item);
                                                            break;
                                                        }
                                                    }
                                                }

                                                // image_beta is shown for status 06 or 08 and
                                                // collapsed for any other status.
                                                if (status2 == "06" || status2 == "08")
                                                {
                                                    item.image_beta.Visibility = System.Windows.Visibility.Visible;
                                                }
                                                else
                                                {
                                                    item.image_beta.Visibility = System.Windows.Visibility.Collapsed;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Existing items take the new name, status and
                                            // version. The status falls back to 12 when the entry
                                            // has no STATUS.
                                            if (NewAppManager == "1")
                                            {
                                                if (item_big != null)
                                                {
                                                    item_big.appName = appname;
                                                    item_big.text.Text = appname;
                                                    string status2 = "12";
                                                    if (dict.ContainsKey("STATUS"))
                                                        status2 = dict["STATUS"];
                                                    item_big.statusCode = status2;
                                                    item_big.appNewVersion = dict["VER"];

                                                    item_small.appName = appname;
                                                    item_small.statusCode = status2;
                                                    item_small.appNewVersion = dict["VER"];
                                                    item_small.description = dict.ContainsKey("DES") ? dict["DES"] : "";
                                                    item_small.text.Text = item_small.appName;
                                                    item_small.text_newVersion.Text = item_small.appNewVersion;
                                                    // Keeps the part of TIME before the first space and
                                                    // turns hyphens into slashes, so YYYY-MM-DD hh:mm
                                                    // shows as YYYY/MM/DD.
                                                    item_small.text_updatedAt.Text = time.Split(' ')[0].Replace("-", "/");
                                                    item_small.SetUpdateInfo("", item_small.description);

                                                    // CheckVersion runs only when the large item was
                                                    // found, because only that lookup sets
                                                    // isAlreadyFind.
                                                    if (isAlreadyFind)
                                                        item_small.CheckVersion(dict["VER"]);
                                                }
                                            }
                                            else if (NewAppManager == "2" || MainWindowPostfix == "4")
                                            {
                                                if (item_big2 != null)
                                                {
                                                    item_big2.appName = appname;
                                                    item_big2.text.Text = appname;
                                                    // The category label needs a hash_cate_des entry for
                                                    // CATE plus culture. A missing one throws, the catch
                                                    // below logs it, and Done is still set.
                                                    item_big2.text_category.Text = hash_cate_des[dict["CATE"] + Prop.AppCulture].ToString();
                                                    string status2 = "12";
                                                    if (dict.ContainsKey("STATUS"))
                                                        status2 = dict["STATUS"];
                                                    item_big2.statusCode = status2;
                                                    item_big2.appNewVersion = dict["VER"];

                                                    if (item_small != null)
                                                    {
                                                        item_small.appName = appname;
                                                        item_small.statusCode = status2;
                                                        item_small.appNewVersion = dict["VER"];
                                                        item_small.description = dict.ContainsKey("DES") ? dict["DES"] : "";
                                                        item_small.text.Text = item_small.appName;
                                                        item_small.text_newVersion.Text = item_small.appNewVersion;
                                                        item_small.text_updatedAt.Text = time.Split(' ')[0].Replace("-", "/");
                                                        item_small.SetUpdateInfo("", item_small.description);

                                                        if (isAlreadyFind)
                                                            item_small.CheckVersion(dict["VER"]);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // In the remaining modes the AppListItem is
                                                // refreshed, and its highlight style and beta image
                                                // both follow the status as above.
                                                string status2 = "12";
                                                if (dict.ContainsKey("STATUS"))
                                                    status2 = dict["STATUS"];

                                                if (item != null)
                                                {
                                                    item.appName = appname;
                                                    item.text.Text = appname;
                                                    item.statusCode = status2;
                                                    item.appNewVersion = dict["VER"];

                                                    if (status2 == "06" || status2 == "08")
                                                    {
                                                        item.border_highlight.Style = Func.GetResource("ItemHighLightBorderStyle2", null) as Style;
                                                        item.image_beta.Visibility = System.Windows.Visibility.Visible;
                                                    }
                                                    else
                                                    {
                                                        item.border_highlight.Style = Func.GetResource("ItemHighLightBorderStyle1", null) as Style;
                                                        item.image_beta.Visibility = System.Windows.Visibility.Collapsed;
                                                    }

                                                    if (isAlreadyFind)
                                                        item.CheckVersion(dict["VER"]);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                    finally
                                    {
                                        Done.Set();
                                    }
                                });
                            }

                            // Waits for the queued work of whichever branch ran. If the entry
                            // threw before Done was reset, control goes straight to the catch and
                            // no wait happens.
                            Done.WaitOne();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                    #endregion

                }
                #endregion

                #region sort app order
                // Sorting is queued without waiting. It runs on the Dispatcher after the per-app
                // work already queued at the same priority.
                if (NewAppManager == "1")
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        (ThreadStart)delegate()
                        {
                            try
                            {
                                if (AppItemOrder.Count > 0)
                                {
                                    // Ordered items are placed by insertion: each goes before the
                                    // first collected item with a larger AppItemOrder index, and
                                    // unordered items wait in other_list. Example: order C, A, B
                                    // with list A, X, B, C gives A; then X is set aside; then B
                                    // goes after A; then C goes before A. The result is C, A, B,
                                    // X.
                                    List<AppListItemBig> tmp_list = new List<AppListItemBig>();
                                    List<AppListItemBig> other_list = new List<AppListItemBig>();
                                    foreach (AppListItemBig item in list_appListItemBig)
                                    {
                                        if (AppItemOrder.IndexOf(item.appId) >= 0)
                                        {
                                            if (tmp_list.Count > 0)
                                            {
                                                bool isInsert = false;
                                                foreach (AppListItemBig a in tmp_list)
                                                {
                                                    int a1 = AppItemOrder.IndexOf(item.appId);
                                                    int a2 = AppItemOrder.IndexOf(a.appId);
                                                    if (a1 < a2)
                                                    {
                                                        tmp_list.Insert(tmp_list.IndexOf(a), item);
                                                        isInsert = true;
                                                        break;
                                                    }
                                                }
                                                if (!isInsert)
                                                    tmp_list.Add(item);
                                            }
                                            else
                                                tmp_list.Add(item);
                                        }
                                        else
                                            other_list.Add(item);
                                    }

                                    // Items whose ids are not in AppItemOrder follow the ordered
                                    // ones and keep their original relative order.
                                    tmp_list.AddRange(other_list);
                                    list_appListItemBig = tmp_list;


                                    // Every item is passed to AppList2.AddAppListItem in the new
                                    // order. When AppItemOrder is empty, items were added as they
                                    // were created instead.
                                    foreach (AppListItemBig item in list_appListItemBig)
                                    {
                                        AppList2.self.AddAppListItem(item);
                                    }
                                }

                                // SaveAppItemOrder runs whether or not a saved order existed.
                                SaveAppItemOrder();
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        });
                }
                else if (NewAppManager == "2" || MainWindowPostfix == "4")
                {
                    // Same ordering for list_appListItemBig2. When AppList3 is absent, only the
                    // list itself is reordered.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        (ThreadStart)delegate()
                        {
                            try
                            {
                                if (AppItemOrder.Count > 0)
                                {
                                    List<AppListItemBig2> tmp_list = new List<AppListItemBig2>();
                                    List<AppListItemBig2> other_list = new List<AppListItemBig2>();
                                    foreach (AppListItemBig2 item in list_appListItemBig2)
                                    {
                                        if (AppItemOrder.IndexOf(item.appId) >= 0)
                                        {
                                            if (tmp_list.Count > 0)
                                            {
                                                bool isInsert = false;
                                                foreach (AppListItemBig2 a in tmp_list)
                                                {
                                                    int a1 = AppItemOrder.IndexOf(item.appId);
                                                    int a2 = AppItemOrder.IndexOf(a.appId);
                                                    if (a1 < a2)
                                                    {
                                                        tmp_list.Insert(tmp_list.IndexOf(a), item);
                                                        isInsert = true;
                                                        break;
                                                    }
                                                }
                                                if (!isInsert)
                                                    tmp_list.Add(item);
                                            }
                                            else
                                                tmp_list.Add(item);
                                        }
                                        else
                                            other_list.Add(item);
                                    }

                                    tmp_list.AddRange(other_list);
                                    list_appListItemBig2 = tmp_list;

                                    if (AppList3.self != null)
                                    {
                                        foreach (AppListItemBig2 item in list_appListItemBig2)
                                        {
                                            AppList3.self.AddAppListItem(item);
                                        }
                                    }
                                }

                                SaveAppItemOrder();
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        });
                }
                #endregion

                #region remove non-exist app
                // Removal is queued after the sorting work, so it runs on the reordered lists.
                // Every item whose id is missing from add_appid loses its place in the views.
                if (NewAppManager == "1")
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        (ThreadStart)delegate()
                        {
                            try
                            {
                                // Works on a snapshot, so removing items during the loop leaves
                                // the sequence being walked unchanged.
                                List<AppListItemBig> remove_list = System.Linq.Enumerable.ToList<AppListItemBig>(System.Linq.Enumerable.Cast<AppListItemBig>(list_appListItemBig));
                                foreach (AppListItemBig item in remove_list)
                                {
                                    if (!add_appid.Contains(item.appId))
                                        AppList2.self.RemoveAppListItem(item.appId);
                                }

                                List<AppListItemSmall> remove_list2 = System.Linq.Enumerable.ToList<AppListItemSmall>(System.Linq.Enumerable.Cast<AppListItemSmall>(AppManagement.self.stackPanel.Children));
                                foreach (AppListItemSmall item in remove_list2)
                                {
                                    if (!add_appid.Contains(item.appId))
                                    {
                                        // A small item whose btn_cancel is visible is kept even
                                        // though its id is not listed.
                                        if (item.btn_cancel.Visibility != System.Windows.Visibility.Visible)
                                            AppManagement.self.RemoveItem(item);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        });
                }
                else if (NewAppManager == "2" || MainWindowPostfix == "4")
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        (ThreadStart)delegate()
                        {
                            try
                            {
                                List<AppListItemBig2> remove_list = System.Linq.Enumerable.ToList<AppListItemBig2>(System.Linq.Enumerable.Cast<AppListItemBig2>(list_appListItemBig2));
                                foreach (AppListItemBig2 item in remove_list)
                                {
                                    if (!add_appid.Contains(item.appId))
                                        AppList3.self.RemoveAppListItem(item.appId);
                                }

                                List<AppListItemSmall> remove_list2 = System.Linq.Enumerable.ToList<AppListItemSmall>(System.Linq.Enumerable.Cast<AppListItemSmall>(AppManagement.self.stackPanel.Children));
                                foreach (AppListItemSmall item in remove_list2)
                                {
                                    if (!add_appid.Contains(item.appId))
                                    {
                                        if (item.btn_cancel.Visibility != System.Windows.Visibility.Visible)
                                            AppManagement.self.RemoveItem(item);
                                    }
                                }
                                // With postfix 4, unlisted AppListItemSmall2 items are removed
                                // from AppManagement2 together with their menu items. They are
                                // read from wrapPanel when Common.IsTC4 holds, under the same
                                // btn_cancel rule.
                                if (MainWindowPostfix == "4")
                                {
                                    List<AppListItemSmall2> remove_list4 = System.Linq.Enumerable.ToList<AppListItemSmall2>(System.Linq.Enumerable.Cast<AppListItemSmall2>(AppManagement2.self.stackPanel.Children));
                                    if (Common.IsTC4)
                                        remove_list4 = System.Linq.Enumerable.ToList<AppListItemSmall2>(System.Linq.Enumerable.Cast<AppListItemSmall2>(AppManagement2.self.wrapPanel.Children));

                                    foreach (AppListItemSmall2 item in remove_list4)
                                    {
                                        if (!add_appid.Contains(item.appId))
                                        {
                                            if (item.btn_cancel.Visibility != System.Windows.Visibility.Visible)
                                            {
                                                Logger.Debug(this, ".......5 AppManagement2.self.RemoveItem " + item.appId);
                                                AppManagement2.self.RemoveItem(item.appId);
                                                RemoveAppMenuItem(item.appId);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        });
                }
                else
                {
                    // The remaining modes remove unlisted AppListItem entries from stackPanel1 and
                    // from stackPanel2 in two separately queued pieces of work. Each piece gathers
                    // its matches before removing them.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        (ThreadStart)delegate()
                        {
                            try
                            {
                                List<AppListItem> remove_list = new List<AppListItem>();

                                #region Category1
                                foreach (object item1 in AppList.self.stackPanel1.Children)
                                {
                                    AppListItem item = item1 as AppListItem;
                                    if (item != null)
                                    {
                                        if (!add_appid.Contains(item.appId))
                                            remove_list.Add(item);
                                    }
                                }

                                foreach (AppListItem item in remove_list)
                                    AppList.self.stackPanel1.Children.Remove(item);
                                #endregion
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        });

                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        (ThreadStart)delegate()
                        {
                            try
                            {
                                List<AppListItem> remove_list = new List<AppListItem>();
                                #region Category2
                                foreach (object item1 in AppList.self.stackPanel2.Children)
                                {
                                    AppListItem item = item1 as AppListItem;
                                    if (item != null)
                                    {
                                        if (!add_appid.Contains(item.appId))
                                            remove_list.Add(item);
                                    }
                                }

                                foreach (AppListItem item in remove_list)
                                    AppList.self.stackPanel2.Children.Remove(item);

                                #endregion
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        });
                }
                #endregion

                // Reached only when no exception escaped the steps above. The sort and removal
                // work may still be waiting on the Dispatcher when these flags change, the
                // notification is sent, and the two refresh methods run.
                this.isFirstLoad = false;
                this.m_hasLoadedAppId = true;
                I4Framework.Func.SendMessage(this, Define.MessageType.NOTIFY, "", "LoadAppsIdFromServerFinished");
                UpdateAppList();
                UpdateControllerList();
            }
            catch (Exception ex)
            {
                // The stored list text is appended to the error log so the input that led to the
                // failure appears next to the stack trace.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace + " app list data = " + json_appIdList);
            }
        }

        /// <summary>
        /// True for a name that is non-empty, is not made only of dots and spaces, and contains no
        /// character from Path.GetInvalidFileNameChars, which on Windows includes both slash kinds.
        /// Examples: app01 passes; .. trims to nothing and fails; a\b fails on the backslash.
        /// </summary>
        private static bool IsSingleFileName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name.Trim('.', ' ').Length > 0
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }
    }
}
