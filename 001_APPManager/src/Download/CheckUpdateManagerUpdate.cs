/*
 * Checks for and installs a newer build of the update-manager component on background threads,
 * using the key and version entries in update.xml in the application root.
 * CheckAvailableUpdateManager reads those entries into the public fields and requests the server's
 * version through AppManagerInfo. The completion handler then chooses one of three paths: fetch a
 * newer archive through AppManagerBinary, install an archive already in the Update folder, or
 * fetch the recorded new version. UpdateManager does the install while holding Common's update.xml
 * writer lock. It unzips the archive over the application root, moves UpdateManagerCurrVer and the
 * AppVersion config setting to the new version, and writes update.xml back in its original plain
 * or encrypted form.
 */
using I4Framework;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace APPManager.Download
{
    class CheckUpdateManagerUpdate
    {
        public static CheckUpdateManagerUpdate self = null;

        public void CheckAvailableUpdateManager()
        {
            // The check runs on its own MTA thread so the caller returns at once. Every exception
            // is caught and logged inside the lambda, because an unhandled exception on a worker
            // thread would end the process.
            Thread th = new Thread(() =>
            {
                try
                {
                    // With no update.xml there is nothing to compare against, so the thread ends
                    // without contacting the server.
                    if (File.Exists(Prop.AppRootPath + "update.xml") == false)
                        return;

                    // UpdateManagerKey identifies the component on the server.
                    // UpdateManagerCurrVer is the installed version and UpdateManagerNewVer is the
                    // version last recorded as available.
                    I4Framework.Serializable.Property<string, string> p = Common.ReadUpdateXml();
                    update_manager_id = p["UpdateManagerKey"];
                    update_manager_ver = p["UpdateManagerCurrVer"];
                    update_manager_new_ver = p["UpdateManagerNewVer"];

                    var downloadInfo = new AppManagerInfo();
                    // Both handlers are attached before Download is called, so a result raised at
                    // any point during or after the request reaches them.
                    downloadInfo.OnCompletedEvent += new AppManagerInfo.DownloadCompletedDelegate(updateManagerInfo_OnCompletedEvent);
                    downloadInfo.OnFailedEvent += new AppManagerInfo.DownloadFailedDelegate(updateManagerInfo_OnFailedEvent);
                    downloadInfo.Download(update_manager_id);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            });
            th.SetApartmentState(ApartmentState.MTA);
            th.Start();
        }

        /// <summary>
        /// These fields are shared state between the check thread, the event handlers and
        /// DownloadBinary. Each step overwrites them, and no lock guards them.
        /// </summary>
        public string update_manager_id = "";
        public string update_manager_ver = "";
        public string update_manager_new_ver = "";
        public string update_manager_server_ver = "";

        /// <summary>
        /// A failed version query is only logged, and nothing is retried here.
        /// </summary>
        void updateManagerInfo_OnFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(Define.LogStatus.ERROR, this, "updateManagerInfo_OnFailedEvent");
        }

        /// <summary>
        /// Stores both versions in the shared fields before starting the thread, because the
        /// download lambda reads the fields rather than the parameters.
        /// </summary>
        public void DownloadBinary(string id, string version, string curr_version)
        {
            update_manager_server_ver = version;
            update_manager_new_ver = curr_version;

            Thread th = new Thread(() =>
            {
                try
                {
                    var downloadBinary = new AppManagerBinary();
                    downloadBinary.OnDownloadCompletedEvent += new AppManagerBinary.DownloadCompletedDelegate(updateManagerBinary_OnCompletedEvent);
                    downloadBinary.OnFailedEvent += new AppManagerBinary.DownloadFailedDelegate(updateManagerBinary_OnFailedEvent);
                    // Asks for the server version of the archive, passing the literal key name
                    // UpdateManagerNewVer and the recorded new version. Completion leads to
                    // UpdateManager.
                    downloadBinary.Download(id, update_manager_server_ver, "UpdateManagerNewVer", update_manager_new_ver);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            });
            th.SetApartmentState(ApartmentState.MTA);
            th.Start();
        }

        void updateManagerInfo_OnCompletedEvent(object sender, EventArgs e)
        {
            AppManagerInfo downloadInfo = sender as AppManagerInfo;
            // The sender is the AppManagerInfo created in CheckAvailableUpdateManager, and its
            // version field holds what the server reported.
            update_manager_server_ver = downloadInfo.version;

            // Example: curr 1.0, new 1.1, server 1.2. If CompareVersion("1.2", "1.1") is true, the
            // 1.2 archive is fetched. Otherwise, if Update\K.1.1.zip is already present, it is
            // installed. Otherwise, because 1.1 differs from 1.0, the 1.1 archive is fetched.
            if (MainContent.CompareVersion(update_manager_server_ver, update_manager_new_ver))
            {
                DownloadBinary(update_manager_id, update_manager_server_ver, update_manager_new_ver);
            }
            else if (File.Exists(Prop.AppRootPath + "Update\\" + update_manager_id + "." + update_manager_new_ver + ".zip"))
            {
                UpdateManager();
            }
            else
            {
                // When curr and new versions match and no archive is waiting, the component is up
                // to date and nothing happens.
                if (update_manager_new_ver != update_manager_ver)
                {
                    Thread th = new Thread(() =>
                    {
                        try
                        {
                            var downloadBinary = new AppManagerBinary();
                            downloadBinary.OnDownloadCompletedEvent += new AppManagerBinary.DownloadCompletedDelegate(updateManagerBinary_OnCompletedEvent);
                            downloadBinary.OnFailedEvent += new AppManagerBinary.DownloadFailedDelegate(updateManagerBinary_OnFailedEvent);
                            // Unlike DownloadBinary, this call passes the recorded new version in
                            // the version slot and the current version as the last argument.
                            downloadBinary.Download(update_manager_id, update_manager_new_ver, "UpdateManagerNewVer", update_manager_ver);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    });
                    th.SetApartmentState(ApartmentState.MTA);
                    th.Start();
                }
            }
        }

        /// <summary>
        /// A failed binary download is only logged. Any partial archive is left for UpdateManager's
        /// size check on a later run.
        /// </summary>
        void updateManagerBinary_OnFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(Define.LogStatus.ERROR, this, "updateManagerBinary_OnFailedEvent");
        }

        /// <summary>
        /// Runs UpdateManager on whichever thread raises the event, so the install happens off the
        /// caller's thread.
        /// </summary>
        void updateManagerBinary_OnCompletedEvent(object sender, EventArgs e)
        {
            UpdateManager();
        }

        private void UpdateManager()
        {
            // The finally block releases the writer lock only if this call actually took it. The
            // early return before acquisition, and any exception before it, must not release a
            // lock that is not held.
            bool locked = false;
            try
            {
                string id = "", ver = "", upd = "";
                string updateFile = Prop.AppRootPath + "update.xml";
                string updateDecfile = Prop.AppRootPath + "update_decrypt.xml";

                if (File.Exists(updateFile) == false)
                    return;

                // A timeout of -1 waits without limit. Other readers and writers of update.xml
                // through Common's lock are blocked until finally runs.
                Common._readerWriterLock_updateXml.AcquireWriterLock(-1);
                locked = true;

                XmlDocument document = new XmlDocument();
                // A first line containing <root> (case-insensitive) means plain XML, which is
                // loaded directly. Anything else is treated as AES-encrypted and decrypted to
                // update_decrypt.xml first. An empty file throws here, and the outer catch logs
                // it.
                if (File.ReadLines(updateFile).ToList()[0].Trim().ToLower().Contains("<root>"))
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, null, "[UpdateManager] update.xml is decrypt file");
                    document.Load(updateFile);
                }
                else
                {
                    FileInfo binFileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                    // Common.SetInit is given the entry assembly's directory before
                    // Common.cryptoKey is used for decryption.
                    Common.SetInit(binFileInfo.Directory.FullName + "\\");

                    Func.SystemLogger(Define.LogStatus.ERROR, null, "[UpdateManager] update.xml is encrypt file");
                    Common.AesDecryptFile(updateFile, updateDecfile, Common.cryptoKey);
                    document.Load(updateDecfile);
                }

                XmlNodeList list = document.SelectNodes("//property");
                foreach (XmlNode node in list)
                {
                    XmlAttributeCollection attributes = node.Attributes;
                    // Each property node is read positionally: the first attribute is the name and
                    // the second is the value. A node with fewer than two attributes throws into
                    // the outer catch. Unknown names are ignored, and for duplicates the last one
                    // wins.
                    switch (attributes[0].Value)
                    {
                        case "UpdateManagerKey":
                            id = attributes[1].Value;
                            break;
                        case "UpdateManagerCurrVer":
                            ver = attributes[1].Value;
                            break;
                        case "UpdateManagerNewVer":
                            upd = attributes[1].Value;
                            break;
                    }
                }

                bool isChange = false;
                // An install happens only when the key and new version are both present and the
                // new version differs from the installed one.
                if (id != "" && upd != "" && ver != upd)
                {
                    string curPath = Prop.AppRootPath;
                    string curPathUpdate = Prop.AppRootPath + "Update";
                    string curPathUpdateUnzip = Prop.AppRootPath + "Update\\Unzip";
                    // For key K and new version 2.0, this path is Update\K.2.0.zip, the same name
                    // the completion handler tests for.
                    string curPathFileName = curPathUpdate + "\\" + id + "." + upd + ".zip";
                    FileInfo updateFileInfo = new FileInfo(curPathFileName);

                    if (File.Exists(curPathFileName))
                    {
                        // A zero-length archive is deleted without extraction, so the next check
                        // does not take the archive-exists branch and downloads it again.
                        if (updateFileInfo.Length > 0)
                        {
                            if (Directory.Exists(curPathUpdateUnzip))
                            {
                                // Any leftover extraction folder is removed first, so only this
                                // archive's files are copied.
                                Common.DeleteDirectory(curPathUpdateUnzip, null);
                            }

                            Directory.CreateDirectory(curPathUpdateUnzip);
                            // The AppBinaryEncoding app property, defaulting to UTF-8, selects the
                            // encoding passed to UnZip.
                            var encoding = Encoding.GetEncoding(Func.GetAppProperty("AppBinaryEncoding", "UTF-8").ToString());
                            if (MainContent.UnZip(curPathFileName, curPathUpdateUnzip, encoding))
                            {
                                try
                                {
                                    // Copies the extracted tree over the application root, with
                                    // CopyTo's third argument set to true. If this throws, the
                                    // catch below leaves isChange false, so update.xml keeps the
                                    // old current version and a later check retries.
                                    MainContent.CopyTo(new DirectoryInfo(curPathUpdateUnzip), curPath, true);

                                    if (File.Exists(curPathFileName))
                                    {
                                        File.Delete(curPathFileName);
                                    }

                                    if (Directory.Exists(curPathUpdateUnzip))
                                    {
                                        Common.DeleteDirectory(curPathUpdateUnzip, null);
                                    }

                                    // The installed version is raised to the new version only
                                    // after the copy and cleanup have succeeded.
                                    foreach (XmlNode node in list)
                                    {
                                        XmlAttributeCollection attributes = node.Attributes;
                                        if (attributes[0].Value == "UpdateManagerCurrVer")
                                        {
                                            attributes[1].Value = upd;
                                            isChange = true;
                                        }
                                    }

                                    {
                                        /**
                                         ** UpdateI4Framework.exe.config AppVersion 을 패치 버전으로 변경
                                         **/
                                        string filePath = Prop.AppRootPath + "UptI4Framework.exe.config";
                                        // The Upt-prefixed config is preferred and the
                                        // Update-prefixed one is the fallback, so at most one file
                                        // is edited. Errors in this block are logged without
                                        // undoing the install.
                                        if (File.Exists(filePath) == false)
                                        {
                                            filePath = Prop.AppRootPath + "UpdateI4Framework.exe.config";
                                        }

                                        if (File.Exists(filePath))
                                        {
                                            try
                                            {
                                                XDocument xml = XDocument.Load(filePath);
                                                var item = (from setting in xml.Descendants("setting")
                                                                where (string)setting.Attribute("name") == "AppVersion"
                                                                select setting).FirstOrDefault();

                                                if (item != null)
                                                {
                                                    item.Element("value").Value = upd;
                                                    xml.Save(filePath);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                        }
                                    }

                                    {
                                        /**
                                         ** UpdateI4Framework2.exe.config AppVersion 을 패치 버전으로 변경
                                         **/
                                        string filePath = Prop.AppRootPath + "UptI4Framework2.exe.config";
                                        // Same preference and fallback as above, applied to the
                                        // second framework config.
                                        if (File.Exists(filePath) == false)
                                        {
                                            filePath = Prop.AppRootPath + "UpdateI4Framework2.exe.config";
                                        }
                                        
                                        if (File.Exists(filePath))
                                        {
                                            try
                                            {
                                                XDocument xml = XDocument.Load(filePath);
                                                var item = (from setting in xml.Descendants("setting")
                                                                where (string)setting.Attribute("name") == "AppVersion"
                                                                select setting).FirstOrDefault();

                                                if (item != null)
                                                {
                                                    item.Element("value").Value = upd;
                                                    xml.Save(filePath);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // On a failed copy, both the archive and the extraction folder
                                    // are removed, so the next attempt needs a fresh download.
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);

                                    if (File.Exists(curPathFileName))
                                    {
                                        File.Delete(curPathFileName);
                                    }

                                    if (Directory.Exists(curPathUpdateUnzip))
                                    {
                                        Common.DeleteDirectory(curPathUpdateUnzip, null);
                                    }
                                }
                            }
                            else
                            {
                                // When UnZip returns false, the same cleanup applies and
                                // update.xml is left unchanged.
                                if (File.Exists(curPathFileName))
                                {
                                    File.Delete(curPathFileName);
                                }

                                if (Directory.Exists(curPathUpdateUnzip))
                                {
                                    Common.DeleteDirectory(curPathUpdateUnzip, null);
                                }
                            }
                        }
                        else
                        {
                            File.Delete(curPathFileName);
                        }
                    }
                }

                try
                {
                    // update.xml is rewritten only after a successful install. The presence of
                    // update_decrypt.xml decides the format: if it exists, the document is saved
                    // there, encrypted back into update.xml, and the decrypted copy is deleted;
                    // otherwise it is saved as plain XML. Exceptions here are ignored, and the
                    // lock is still released.
                    if (isChange)
                    {
                        if (File.Exists(updateDecfile) == true)
                        {
                            FileInfo binFileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                            // SetInit is repeated before Common.cryptoKey is used for encryption,
                            // matching the decryption path.
                            Common.SetInit(binFileInfo.Directory.FullName + "\\");

                            document.Save(updateDecfile);
                            Common.AesEncryptFile(updateDecfile, updateFile, Common.cryptoKey);
                            File.Delete(updateDecfile);
                        }
                        else
                        {
                            document.Save(updateFile);
                        }
                    }
                }
                catch (Exception)
                {
                }

            }
            catch (Exception ex)
            {
                // Any exception from parsing through the install is logged at DEBUG level, and
                // finally still releases the lock.
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            finally
            {
                if (locked)
                {
                    Common._readerWriterLock_updateXml.ReleaseWriterLock();
                }
            }
        }
    }
}
