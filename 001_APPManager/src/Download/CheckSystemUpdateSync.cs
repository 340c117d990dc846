/*
 * Checks the server for newer versions of five components (an update manager, TCore, the
 * AppManager itself, PermanentData and Files) and drives their download and installation.
 * CheckAvailableUpdate reads or seeds update.xml, queries the server on a background thread,
 * stores local and server versions in fields, and sets static do_update flags before raising
 * MainContent.flag_CheckUpdate_0. ShowUpdateDialog then consumes those fields and flags on the
 * calling thread: it runs forced updates, queues changed app binaries, asks for confirmation and
 * opens one modal DownloadWindow per component. UpdateManager runs only when the update-manager
 * package download completes; it unzips that package over the application root and records the new
 * version.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Xml;
using System.Xml.Linq;

using I4Framework;
using static I4Framework.Define;
using I4Framework.Serializable;

using TCoreAPI;

namespace APPManager.Download
{
	/// <summary>
	/// Key and version fields are per instance, but server versions and the do_update flags are
	/// static. A second instance therefore sees the flags and server versions from the last check,
	/// paired with its own empty keys and versions.
	/// </summary>
	class CheckSystemUpdateSync
	{
		/// <summary>
		/// For each component, the fields hold three values: the server lookup key, the installed
		/// version ("CurrVer" in update.xml) and the version recorded as downloaded ("NewVer").
		/// </summary>
		public string uptm_id = "";
		public string uptm_ver = "";
		public string uptm_new_ver = "";
		/// <summary>
		/// Set by the background check only when the server reply contains all four required keys;
		/// otherwise the value from any earlier check is kept.
		/// </summary>
		public static string uptm_server_ver = "";
		public string tcore_id = "";
		public string tcore_ver = "";
		public string tcore_new_ver = "";
		public static string tcore_server_ver = "";
		public string appm_id = "";
		public string appm_ver = "";
		public string appm_new_ver = "";
		public static string appm_server_ver = "";
		public string PermanentDataKey = "";
		public string PermanentDataCurrVer = "";
		public string PermanentDataNewVer = "";
		public static string PermanentDataServerVer = "";
		public string FilesKey = "";
		public string FilesCurrVer = "";
		public string FilesNewVer = "";
		public static string FilesServerVer = "";
		/// <summary>
		/// Cleared on the first call; nothing else in this class reads it.
		/// </summary>
		public static bool firstCheck = true;
		/// <summary>
		/// Reset to false in both places ShowUpdateDialog reads it. When it is true after the
		/// regular downloads, the update is skipped and the main window opens instead.
		/// </summary>
		public static bool downloadError = false;
		/// <summary>
		/// Reset to false just before the forced-update dialogs open, then read after they close to
		/// choose between DoSystemUpdate and the fallback path.
		/// </summary>
		public static bool force_downloadSuccess = false;

		/// <summary>
		/// Returns as soon as the worker thread starts. Callers must wait for
		/// MainContent.flag_CheckUpdate_0 before relying on the fields or flags. On the paths
		/// shown, the thread raises that flag after filling the instance fields.
		/// </summary>
		public void CheckAvailableUpdate()
		{
			Func.SystemLogger(LogStatus.Debug, this, "CheckTCoreUpdateSync.CheckAvailableTC");
			XmlTextReader reader = null;
			if (firstCheck)
			{
				firstCheck = false;
			}
			try
			{
				// With no update.xml there is nothing to compare, so a fresh file is created and
				// the check is reported done without contacting the server.
				if (!File.Exists(Prop.AppRootPath + "update.xml"))
				{
					Common.CreateUpdateXml();
					Logger.Debug(this, "[CheckAvailableUpdate] set flag_CheckUpdate_0 to true...1");
					MainContent.flag_CheckUpdate_0 = true;
					return;
				}

				// The flags are cleared synchronously so that stale results from an earlier check
				// cannot be read while the new thread is still running.
				do_update0 = false;
				do_update1 = false;
				do_update2 = false;
				do_update3 = false;
				do_update4 = false;

				// The outer try/catch only sees exceptions raised while the thread is created or
				// started. Anything thrown inside this delegate happens on the new thread and does
				// not reach that catch.
				System.Threading.Thread myThread = new System.Threading.Thread(delegate ()
				{
					Func.SystemLogger(LogStatus.Debug, this, "CheckTCoreUpdateSync start thread");

					//讀 update.xml 設定檔
					Property<string, string> updatexml = Common.ReadUpdateXml();
					string TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "", false);

					Func.SystemLogger(LogStatus.Debug, this, "================start================");
					bool write_reader = false;

					if (updatexml.ContainsKey("UpdateManagerKey")) { uptm_id = updatexml["UpdateManagerKey"] as string; } else { uptm_id = "UpdateManager2"; updatexml["UpdateManagerKey"] = uptm_id; write_reader = true; }
					if (updatexml.ContainsKey("UpdateManagerCurrVer")) { uptm_ver = updatexml["UpdateManagerCurrVer"] as string; } else { uptm_ver = "0.0.0.0"; updatexml["UpdateManagerCurrVer"] = uptm_ver; write_reader = true; }
					if (updatexml.ContainsKey("UpdateManagerNewVer")) { uptm_new_ver = updatexml["UpdateManagerNewVer"] as string; } else { uptm_new_ver = "0.0.0.0"; updatexml["UpdateManagerNewVer"] = uptm_new_ver; write_reader = true; }


					// The default key is built from the TCSystemName global setting. For example,
					// a TCSystemName of "ABC" gives "ABC.TCoreRelease", and the AppManager key
					// defaults to "ABC".
					if (updatexml.ContainsKey("TCoreKey")) { tcore_id = updatexml["TCoreKey"] as string; } else { tcore_id = TCSystemName + ".TCoreRelease"; updatexml["TCoreKey"] = tcore_id; write_reader = true; }
					if (updatexml.ContainsKey("TCoreCurrVer")) { tcore_ver = updatexml["TCoreCurrVer"] as string; } else { tcore_ver = "0.0.0.0"; updatexml["TCoreCurrVer"] = tcore_ver; write_reader = true; }
					if (updatexml.ContainsKey("TCoreNewVer")) { tcore_new_ver = updatexml["TCoreNewVer"] as string; } else { tcore_new_ver = "0.0.0.0"; updatexml["TCoreNewVer"] = tcore_new_ver; write_reader = true; }

					Func.SystemLogger(LogStatus.Debug, this, "tcore_ver=" + tcore_ver); // ##### log #####

					if (updatexml.ContainsKey("AppManagerKey")) { appm_id = updatexml["AppManagerKey"] as string; } else { appm_id = TCSystemName; updatexml["AppManagerKey"] = appm_id; write_reader = true; }
					if (updatexml.ContainsKey("AppManagerCurrVer")) { appm_ver = updatexml["AppManagerCurrVer"] as string; } else { appm_ver = "0.0.0.0"; updatexml["AppManagerCurrVer"] = appm_ver; write_reader = true; }
					if (updatexml.ContainsKey("AppManagerNewVer")) { appm_new_ver = updatexml["AppManagerNewVer"] as string; } else { appm_new_ver = "0.0.0.0"; updatexml["AppManagerNewVer"] = appm_new_ver; write_reader = true; }

					Func.SystemLogger(LogStatus.Debug, this, "appm_ver=" + appm_ver); // ##### log #####

					// These two keys are derived from the AppManager key and never written to
					// update.xml. With an AppManager key of "ABC", they become "ABC.PermanentData"
					// and "ABC.Files".
					if (updatexml.ContainsKey("AppManagerKey")) { PermanentDataKey = updatexml["AppManagerKey"] as string + ".PermanentData"; } else { PermanentDataKey = TCSystemName + ".PermanentData"; }
					if (updatexml.ContainsKey("PermanentDataCurrVer")) { PermanentDataCurrVer = updatexml["PermanentDataCurrVer"] as string; } else { PermanentDataCurrVer = "0.0.0.0"; updatexml["PermanentDataCurrVer"] = PermanentDataCurrVer; write_reader = true; }
					if (updatexml.ContainsKey("PermanentDataNewVer")) { PermanentDataNewVer = updatexml["PermanentDataNewVer"] as string; } else { PermanentDataNewVer = "0.0.0.0"; updatexml["PermanentDataNewVer"] = PermanentDataNewVer; write_reader = true; }

					Func.SystemLogger(LogStatus.Debug, this, "PermanentDataCurrVer=" + PermanentDataCurrVer); // ##### log #####

					if (updatexml.ContainsKey("AppManagerKey")) { FilesKey = updatexml["AppManagerKey"] as string + ".Files"; } else { FilesKey = TCSystemName + ".Files"; }
					// The Files versions are taken only as a pair. If either entry is missing,
					// both are reset to empty strings and rewritten, so a partial pair is never
					// kept.
					if (updatexml.ContainsKey("FilesCurrVer") && updatexml.ContainsKey("FilesNewVer")) { FilesCurrVer = updatexml["FilesCurrVer"] as string; FilesNewVer = updatexml["FilesNewVer"] as string; } else { FilesCurrVer = ""; FilesNewVer = ""; updatexml["FilesCurrVer"] = ""; updatexml["FilesNewVer"] = ""; write_reader = true; }

					// update.xml is written back only when at least one default was added above.
					if (write_reader)
					{
						Common.WriteUpdateXml(updatexml);
					}


					Func.SystemLogger(LogStatus.Debug, this, "FilesCurrVer=" + FilesCurrVer); // ##### log #####

					string checkDataStr = "";
					// All five keys are sent in one comma-joined request, for example
					// "UpdateManager2,ABC.TCoreRelease,ABC,ABC.PermanentData,ABC.Files". The reply
					// is a dictionary keyed by those same strings.
					checkDataStr = uptm_id + "," + tcore_id + "," + appm_id + "," + PermanentDataKey + "," + FilesKey;
					AppManagerInfoSync sync = new AppManagerInfoSync();
					Dictionary<string, string> update_res = sync.CheckAndDownload(checkDataStr, Common.AppStoreServletMethod);
					// The first four keys are required. If any is missing, the check ends with
					// every do_update flag still false (from the synchronous reset) and the static
					// server versions unchanged. The Files key is optional.
					if (!update_res.ContainsKey(uptm_id) || !update_res.ContainsKey(tcore_id) || !update_res.ContainsKey(appm_id) || !update_res.ContainsKey(PermanentDataKey))
					{
						if (!update_res.ContainsKey(uptm_id)) { Func.SystemLogger(LogStatus.Debug, this, "[CheckAvailableTC] update key not found: " + uptm_id); }
						if (!update_res.ContainsKey(tcore_id)) { Func.SystemLogger(LogStatus.Debug, this, "[CheckAvailableTC] update key not found: " + tcore_id); }
						if (!update_res.ContainsKey(appm_id)) { Func.SystemLogger(LogStatus.Debug, this, "[CheckAvailableTC] update key not found: " + appm_id); }
						if (!update_res.ContainsKey(PermanentDataKey)) { Func.SystemLogger(LogStatus.Debug, this, "[CheckAvailableTC] update key not found: " + PermanentDataKey); }
						Logger.Debug(this, "[CheckAvailableUpdate] set flag_CheckUpdate_0 to true...2");
						MainContent.flag_CheckUpdate_0 = true;
						return;
					}

					// These are static, so ShowUpdateDialog and the Check*Update methods can read
					// them from any instance.
					uptm_server_ver = update_res[uptm_id] as string;
					tcore_server_ver = update_res[tcore_id] as string;
					appm_server_ver = update_res[appm_id] as string;
					PermanentDataServerVer = update_res[PermanentDataKey] as string;

					Func.SystemLogger(LogStatus.Debug, this, "uptm_id=" + uptm_id);
					Func.SystemLogger(LogStatus.Debug, this, "uptm_ver=" + uptm_ver);
					Func.SystemLogger(LogStatus.Debug, this, "uptm_new_ver=" + uptm_new_ver);
					Func.SystemLogger(LogStatus.Debug, this, "uptm_server_ver=" + uptm_server_ver);

					Func.SystemLogger(LogStatus.Debug, this, "tcore_id=" + tcore_id);
					Func.SystemLogger(LogStatus.Debug, this, "tcore_ver=" + tcore_ver);
					Func.SystemLogger(LogStatus.Debug, this, "tcore_new_ver=" + tcore_new_ver);
					Func.SystemLogger(LogStatus.Debug, this, "tcore_server_ver=" + tcore_server_ver);

					Func.SystemLogger(LogStatus.Debug, this, "appm_id=" + appm_id);
					Func.SystemLogger(LogStatus.Debug, this, "appm_ver=" + appm_ver);
					Func.SystemLogger(LogStatus.Debug, this, "appm_new_ver=" + appm_new_ver);
					Func.SystemLogger(LogStatus.Debug, this, "appm_server_ver=" + appm_server_ver);

					Func.SystemLogger(LogStatus.Debug, this, "PermanentDataKey=" + PermanentDataKey);
					Func.SystemLogger(LogStatus.Debug, this, "PermanentDataCurrVer=" + PermanentDataCurrVer);
					Func.SystemLogger(LogStatus.Debug, this, "PermanentDataNewVer=" + PermanentDataNewVer);
					Func.SystemLogger(LogStatus.Debug, this, "PermanentDataServerVer=" + PermanentDataServerVer);

					//寫回 ini，讓用戶像各系統提供目前安裝版本資訊
					try
					{
						// Records the installed (not server) version and key of each component in
						// the AppManager section of UserSetting.ini. A failure here is swallowed
						// so it cannot stop the version comparison below.
						Func.SystemLogger(LogStatus.Debug, this, "start... write update version to UserSetting.ini");
						string inifilepath = Prop.AppRootPath + "UserSetting.ini";
						Util.WriteString("AppManager", "AppManagerKey", appm_id, inifilepath, "utf-8");
						Util.WriteString("AppManager", "AppManagerVer", appm_ver, inifilepath, "utf-8");
						Util.WriteString("AppManager", "TCoreKey", tcore_id, inifilepath, "utf-8");
						Util.WriteString("AppManager", "TCoreVer", tcore_ver, inifilepath, "utf-8");
						Util.WriteString("AppManager", "PermanentDataKey", PermanentDataKey, inifilepath, "utf-8");
						Util.WriteString("AppManager", "PermanentDataVer", PermanentDataCurrVer, inifilepath, "utf-8");
						Util.WriteString("AppManager", "FilesKey", FilesKey, inifilepath, "utf-8");
						Util.WriteString("AppManager", "FilesVer", FilesCurrVer, inifilepath, "utf-8");
						Util.WriteString("AppManager", "UpdateManagerKey", uptm_id, inifilepath, "utf-8");
						Util.WriteString("AppManager", "UpdateManagerVer", uptm_ver, inifilepath, "utf-8");
						Func.SystemLogger(LogStatus.Debug, this, "end... write update version to UserSetting.ini");
					}
					catch (Exception) { }

					// When the reply lacks the Files key, FilesServerVer keeps whatever an earlier
					// check stored, initially "".
					if (update_res.ContainsKey(FilesKey))
					{
						FilesServerVer = update_res[FilesKey] as string;
					}

					Func.SystemLogger(LogStatus.Debug, this, "FilesKey=" + FilesKey);
					Func.SystemLogger(LogStatus.Debug, this, "FilesCurrVer=" + FilesCurrVer);
					Func.SystemLogger(LogStatus.Debug, this, "FilesNewVer=" + FilesNewVer);
					Func.SystemLogger(LogStatus.Debug, this, "FilesServerVer=" + FilesServerVer);

					// A flag takes MainContent.CompareVersion's result for the server and local
					// version, and is compared only when the server returned a non-empty version.
					// An empty server version therefore always leaves its flag false.
					do_update0 = false;
					if (uptm_server_ver != "")
					{
						do_update0 = MainContent.CompareVersion(uptm_server_ver, uptm_ver);
					}
					do_update1 = false;
					if (tcore_server_ver != "")
					{
						do_update1 = MainContent.CompareVersion(tcore_server_ver, tcore_ver);
					}
					do_update2 = false;
					if (appm_server_ver != "")
					{
						do_update2 = MainContent.CompareVersion(appm_server_ver, appm_ver);
					}
					do_update3 = false;
					if (PermanentDataServerVer != "")
					{
						do_update3 = MainContent.CompareVersion(PermanentDataServerVer, PermanentDataCurrVer);
					}
					do_update4 = false;
					if (FilesServerVer != "")
					{
						do_update4 = MainContent.CompareVersion(FilesServerVer, FilesCurrVer);
					}

					Func.SystemLogger(LogStatus.Debug, this, "do_update0=" + do_update0);
					Func.SystemLogger(LogStatus.Debug, this, "do_update1=" + do_update1);
					Func.SystemLogger(LogStatus.Debug, this, "do_update2=" + do_update2);
					Func.SystemLogger(LogStatus.Debug, this, "do_update3=" + do_update3);
					Func.SystemLogger(LogStatus.Debug, this, "do_update4=" + do_update4);

					// check update
					Logger.Debug(this, "[CheckAvailableUpdate] set flag_CheckUpdate_0 to true...3");
					// Raised before the update-manager download below, so waiting code can proceed
					// while that download runs.
					MainContent.flag_CheckUpdate_0 = true;

					//start:download the newest version
					if (do_update0)
					{
						AppManagerBinary cms = new AppManagerBinary();
						cms.OnDownloadCompletedEvent += new AppManagerBinary.DownloadCompletedDelegate(updateManagerBinary_OnCompletedEvent);
						cms.OnFailedEvent += new AppManagerBinary.DownloadFailedDelegate(updateManagerBinary_OnFailedEvent);
						cms.Download(uptm_id, uptm_server_ver, "UpdateManagerNewVer", uptm_ver);
					}
				});
				// The worker runs in the multithreaded apartment; it creates no windows itself.
				myThread.SetApartmentState(System.Threading.ApartmentState.MTA);
				myThread.Start();
			}
			catch (Exception ex)
			{
				// The local reader is never assigned in this method, so the Close call has no
				// effect. Recreating update.xml resets it to its initial content after a setup
				// failure.
				Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
				if (reader != null) reader.Close();


				Common.CreateUpdateXml();
			}
		}

		public static CheckSystemUpdateSync self = null;
		/// <summary>
		/// Indexes 0 to 4 stand for the update manager, TCore, AppManager, PermanentData and Files,
		/// in that order.
		/// </summary>
		static bool do_update0 = false;
		static bool do_update1 = false;
		static bool do_update2 = false;
		static bool do_update3 = false;
		static bool do_update4 = false;

		/// <summary>
		/// Set just before each regular download dialog opens and cleared once the regular update
		/// flow finishes. The forced and batch paths do not change it.
		/// </summary>
		public static bool isDownloadingSystemUpdate = false;
		/// <summary>
		/// Opens modal windows, so it must run on a thread that can own WPF windows. It reads
		/// instance fields filled by CheckAvailableUpdate's worker, so it needs that same instance
		/// after the check has finished. The method works in three stages: forced updates, batch
		/// app-binary updates, then regular updates.
		/// </summary>
		public void ShowUpdateDialog()
		{
				try
				{
					//強制更新
					if (Func.GetAppGlobalPermanentData("EnableForceUpdate", "1", false) == "1")
					{
						// Forced versions come from MainContent.manager_update_fver, keyed by the
						// same component keys. A component with no entry keeps "", which disables
						// its forced update below.
						string tcore_server_fver = "";
						string appm_server_fver = "";
						string PermanentDataServerFVer = "";
						string FilesServerFVer = "";
						if (MainContent.manager_update_fver.ContainsKey(tcore_id)) { tcore_server_fver = MainContent.manager_update_fver[tcore_id]; }
						if (MainContent.manager_update_fver.ContainsKey(appm_id)) { appm_server_fver = MainContent.manager_update_fver[appm_id]; }
						if (MainContent.manager_update_fver.ContainsKey(PermanentDataKey)) { PermanentDataServerFVer = MainContent.manager_update_fver[PermanentDataKey]; }
						if (MainContent.manager_update_fver.ContainsKey(FilesKey)) { FilesServerFVer = MainContent.manager_update_fver[FilesKey]; }
						Func.SystemLogger(LogStatus.Debug, this, "============ force update version ============");
						Func.SystemLogger(LogStatus.Debug, this, "tcore_server_fver=" + tcore_server_fver);
						Func.SystemLogger(LogStatus.Debug, this, "appm_server_fver=" + appm_server_fver);
						Func.SystemLogger(LogStatus.Debug, this, "PermanentDataServerFVer=" + PermanentDataServerFVer);
						Func.SystemLogger(LogStatus.Debug, this, "FilesServerFVer=" + FilesServerFVer);
						Func.SystemLogger(LogStatus.Debug, this, "==============================================");
						//tcore
						bool isUpdateTCore = false;
						// The forced version is compared with MainContent.CompareVersion2 only
						// when both versions are non-empty. Because of this, an empty Files
						// current version (a fresh or repaired update.xml) never triggers a forced
						// Files update.
						if (!string.IsNullOrEmpty(tcore_server_fver) && !string.IsNullOrEmpty(tcore_ver))
						{
							isUpdateTCore = MainContent.CompareVersion2(tcore_server_fver, tcore_ver);
						}
						//appm
						bool isUpdateAppm = false;
						if (!string.IsNullOrEmpty(appm_server_fver) && !string.IsNullOrEmpty(appm_ver))
						{
							isUpdateAppm = MainContent.CompareVersion2(appm_server_fver, appm_ver);
						}
						//PermanentData
						bool isUpdatePermanentData = false;
						if (!string.IsNullOrEmpty(PermanentDataServerFVer) && !string.IsNullOrEmpty(PermanentDataCurrVer))
						{
							isUpdatePermanentData = MainContent.CompareVersion2(PermanentDataServerFVer, PermanentDataCurrVer);
						}
						//Files
						bool isUpdateFiles = false;
						if (!string.IsNullOrEmpty(FilesServerFVer) && !string.IsNullOrEmpty(FilesCurrVer))
						{
							isUpdateFiles = MainContent.CompareVersion2(FilesServerFVer, FilesCurrVer);
						}

						// Each needed forced update closes the start window and splash screen and
						// blocks on its own download dialog. The dialogs run in a fixed order:
						// TCore, AppManager, PermanentData, Files.
						if (isUpdateTCore || isUpdateAppm || isUpdatePermanentData || isUpdateFiles)
						{
							force_downloadSuccess = false;
							if (isUpdateTCore)
							{
								if (MainContent.startWin != null) { MainContent.startWin.Close(); }
								Func.CloseSplashScreen();
								CheckTCoreUpdate(tcore_server_fver);
							}
							if (isUpdateAppm)
							{
								if (MainContent.startWin != null) { MainContent.startWin.Close(); }
								Func.CloseSplashScreen();
								CheckAppManagerUpdate(appm_server_fver);
							}
							if (isUpdatePermanentData)
							{
								if (MainContent.startWin != null) { MainContent.startWin.Close(); }
								Func.CloseSplashScreen();
								CheckPermanentDataUpdate(PermanentDataServerFVer);
							}
							if (isUpdateFiles)
							{
								if (MainContent.startWin != null) { MainContent.startWin.Close(); }
								Func.CloseSplashScreen();
								CheckFilesUpdate(FilesServerFVer);
							}

							// On success, the update is applied and the method returns, skipping
							// the batch and regular stages entirely.
							if (force_downloadSuccess) //強制更新successful
							{
								//執行更新動作
								MainContent.DoSystemUpdate();
								return;
							}
							else //強制更新Failed
							{
								downloadError = false;
								Func.SystemLogger(LogStatus.Debug, this, "[CheckAvailableUpdate] 下載更新發生 error，不執行強制更新");
								if (tcore_server_fver == tcore_server_ver) { do_update1 = false; } //force_downloadSuccess for TCore, set do_update1 to false
								if (appm_server_fver == appm_server_ver) { do_update2 = false; } //force_downloadSuccess for AppManager, set do_update2 to false
								if (PermanentDataServerFVer == PermanentDataServerVer) { do_update3 = false; } //force_downloadSuccess for PermanentData, set do_update3 to false
								if (FilesServerFVer == FilesServerVer) { do_update4 = false; } //force_downloadSuccess for Files, set do_update4 to false
							}
						}
					}
				}
				catch (Exception ee)
				{
					// A failure in the forced stage is only logged, and the batch and regular
					// stages still run.
					Func.SystemLogger(LogStatus.Error, this, "" + ee.Message + Environment.NewLine + ee.StackTrace);
				}

				//檢查 AppBinary 批次更新
				if (Common.IsM2 || Common.IsTW)
				{
					// In these two modes, every app whose installed and server versions are both
					// non-empty and differ is queued once. Plain inequality is used, so a server
					// version older than the installed one also queues the app.
					foreach (string kk in MainContent.dict_appid_server_ver.Keys)
					{
						string server_ver = MainContent.dict_appid_server_ver[kk];
						if (MainContent.dict_appid_install_ver.ContainsKey(kk))
						{
							string install_ver = MainContent.dict_appid_install_ver[kk];
							if (!string.IsNullOrEmpty(install_ver) && !string.IsNullOrEmpty(server_ver) && install_ver != server_ver && !MainContent.update_queue.Contains(kk))
							{
								MainContent.update_queue.Add(kk);
							}
						}
					}
				}


				// The update manager (do_update0) is excluded here; it is handled by the
				// background check.
				if (do_update1 || do_update2 || do_update3 || do_update4 || MainContent.update_queue.Count > 0)
				{
					if (do_update1)
					{
						// Records the target version of each pending component under a fixed name.
						// DoSystemUpdate may read these, since they are set before it is called.
						MainContent.hash_update_system2["TCore"] = tcore_server_ver;
					}
					if (do_update2)
					{
						MainContent.hash_update_system2["AppManager"] = appm_server_ver;
					}
					if (do_update3)
					{
						MainContent.hash_update_system2["PermanentData"] = PermanentDataServerVer;
					}
					if (do_update4)
					{
						MainContent.hash_update_system2["SettingFile"] = FilesServerVer;
					}


					#region update TCore without Dialog
					// Confirmation is asked only when VersionType is not "TW" and AutoSystemUpdate
					// is "0" (its default). Any other value proceeds without asking.
					string VersionType = Func.GetAppGlobalPermanentData("VersionType", "", false);
					string autoSystemUpdate = Func.GetAppGlobalPermanentData("AutoSystemUpdate", "0", false);
					if (VersionType != "TW" && autoSystemUpdate == "0")
					{
						DialogWindow confirm = new DialogWindow(910/*System upgrade check, it needs to update system. Do you want to update now?*/, true, "", "", true);
						if (MainContent.startWin != null && MainContent.startWin.IsLoaded)
						{
							confirm.Owner = MainContent.startWin;
							confirm.WindowStartupLocation = WindowStartupLocation.CenterOwner;
						}
						else
						{
							confirm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
						}
						confirm.ShowInTaskbar = true;
						confirm.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();

						confirm.Topmost = true;
						confirm.ShowDialog();
						// Only an explicit non-true result cancels. That also clears the batch
						// queue, so neither batch nor regular updates run. A null DialogResult
						// continues as if confirmed.
						if (confirm.DialogResult != null && confirm.DialogResult != true)
						{
							MainContent.update_queue.Clear();
							return;
						}
					}
					#endregion

					// The download dialogs are modal and run one after another: TCore, AppManager,
					// PermanentData, Files. Each uses the regular server version, because no
					// downloadVersion is passed.
					if (do_update1)
					{
						if (MainContent.startWin != null) { MainContent.startWin.Close(); }
						Func.CloseSplashScreen();
						isDownloadingSystemUpdate = true;
						CheckTCoreUpdate();
					}
					if (do_update2)
					{
						if (MainContent.startWin != null) { MainContent.startWin.Close(); }
						Func.CloseSplashScreen();
						isDownloadingSystemUpdate = true;
						CheckAppManagerUpdate();
					}
					if (do_update3)
					{
						if (MainContent.startWin != null) { MainContent.startWin.Close(); }
						Func.CloseSplashScreen();
						isDownloadingSystemUpdate = true;
						CheckPermanentDataUpdate();
					}
					if (do_update4)
					{
						if (MainContent.startWin != null) { MainContent.startWin.Close(); }
						Func.CloseSplashScreen();
						isDownloadingSystemUpdate = true;
						CheckFilesUpdate();
					}


					//update other appbinary after TCore update complete
					if (Common.IsM2 || Common.IsTW)
					{
						if (MainContent.update_queue.Count > 0)
						{
							if (MainContent.startWin != null) { MainContent.startWin.Close(); }
							Func.CloseSplashScreen();
							Logger.Debug(this, "CheckUpdateQueue2.............1");
							// Starts processing of the queued app binaries after the system
							// components have downloaded.
							MainContent.self.CheckUpdateQueue2();
						}
						// The helper thread polls once a second until MainContent.update_queue is
						// empty, and Join blocks this thread until then. The method therefore does
						// not continue until other code drains the queue. If the queue never
						// empties, the method waits indefinitely.
						Thread thr = new Thread(delegate ()
						{
							while (MainContent.update_queue.Count > 0)
							{
								Thread.Sleep(1000);
							}
						});
						thr.SetApartmentState(ApartmentState.STA);
						thr.Start();
						thr.Join();
					}

					// Apply or skip is decided only after every download dialog has closed, so one
					// download error anywhere cancels the whole system update.
					if (do_update1 || do_update2 || do_update3 || do_update4)
					{
						//執行更新動作
						if (CheckSystemUpdateSync.downloadError)
						{
							// After a download error, the pending update is abandoned and the
							// login/main window is shown instead.
							isDownloadingSystemUpdate = false;
							downloadError = false;
							Func.SystemLogger(LogStatus.Debug, this, "[CheckAvailableUpdate] 下載更新發生 error，直接進入登入畫面");

							MainContent.self.ShowMainWindow(true, -1d, -1d, -1, false, false);
						}
						else
						{
							isDownloadingSystemUpdate = false;
							MainContent.DoSystemUpdate();
						}
					}
					else
					{
						// This branch runs when only queued app binaries were updated; no system
						// update is applied.
						isDownloadingSystemUpdate = false;
					}
				}
		}

		/// <summary>
		/// A failed update-manager download is only logged; update.xml keeps its previous versions,
		/// so the next check can try again.
		/// </summary>
		private void updateManagerBinary_OnFailedEvent(object sender, EventArgs e)
		{
			Func.SystemLogger(LogStatus.Debug, this, "updateManagerBinary_OnFailedEvent");
		}

		/// <summary>
		/// Installation runs on whichever thread raises the download-completed event.
		/// </summary>
		private void updateManagerBinary_OnCompletedEvent(object sender, EventArgs e)
		{
			UpdateManager();
		}

		/// <summary>
		/// Installs an already-downloaded update-manager package and advances UpdateManagerCurrVer
		/// in update.xml. It holds the update.xml writer lock for the whole operation and releases
		/// it on both the normal and the exception path.
		/// </summary>
		private void UpdateManager()
		{
			try
			{
				string CurrVerKey = "";
				string CurrVer = "";
				string NewVer = "";

				//read tcupdate.xml info
				string path_xml = Prop.AppRootPath + @"update.xml";
				string path_xml_decrypt = Prop.AppRootPath + @"update_decrypt.xml";
				
				if (!File.Exists(path_xml)) return;
				// A timeout of -1 waits without limit, so this blocks while any other holder of
				// the update.xml lock is active.
				Common._readerWriterLock_updateXml.AcquireWriterLock(-1);
				XmlDocument XmlDoc = new XmlDocument();
				// The file counts as plain XML only if its first line contains "<root>". Otherwise
				// it is decrypted to update_decrypt.xml with Common.cryptoKey, after
				// Common.SetInit is given the entry assembly's folder.
				if (File.ReadLines(path_xml).ToList()[0].Trim().ToLower().Contains("<root>"))
				{
					Func.SystemLogger(LogStatus.Debug, null, "[UpdateManager] update.xml is decrypt file");
					XmlDoc.Load(path_xml);
				}
				else
				{
					FileInfo currentFile = new FileInfo(Assembly.GetEntryAssembly().Location);
					Common.SetInit(currentFile.Directory.FullName + "\\");
					Func.SystemLogger(LogStatus.Debug, null, "[UpdateManager] update.xml is encrypt file");
					Common.AesDecryptFile(path_xml, path_xml_decrypt, Common.cryptoKey);
					XmlDoc.Load(path_xml_decrypt);
				}

				// Each property node is read by attribute position, not by name: the first
				// attribute is taken as the key and the second as the value. A node with fewer
				// than two attributes throws, which ends the method through the outer catch.
				XmlNodeList updateitems = XmlDoc.SelectNodes("//property");
				foreach (var item in updateitems)
				{
					XmlAttributeCollection attributeCollection = (item as XmlNode).Attributes;
					switch (attributeCollection[0].Value)
					{
						case "UpdateManagerKey":
							CurrVerKey = attributeCollection[1].Value;
							break;
						case "UpdateManagerCurrVer":
							CurrVer = attributeCollection[1].Value;
							break;
						case "UpdateManagerNewVer":
							NewVer = attributeCollection[1].Value;
							break;
					}
				}

				bool update_xml = false;
				//decide to copy update file or not
				if (CurrVerKey != "" && NewVer != "" && CurrVer != NewVer)
				{
					string rootDir = Prop.AppRootPath;
					string updateDir = Prop.AppRootPath + @"Update";
					string unzipDir = Prop.AppRootPath + @"Update\Unzip";
					string fileName = updateDir + "\\" + CurrVerKey + "." + NewVer + ".zip";
					FileInfo fInfo = new FileInfo(fileName);
					if (File.Exists(fileName))
					{
						if (fInfo.Length > 0)
						{
							if (Directory.Exists(unzipDir))
							{
								// Any leftover Unzip folder is removed first, so files from an
								// older package cannot be copied along with the new one.
								Common.DeleteDirectory(unzipDir, null);
							}
							Directory.CreateDirectory(unzipDir);
							// The encoding for entry names inside the zip comes from the
							// AppBinaryEncoding property, defaulting to "UTF-8".
							Encoding ec = Encoding.GetEncoding(Func.GetAppProperty("AppBinaryEncoding", "UTF-8").ToString());
							if (MainContent.UnZip(fileName, unzipDir, ec))
							{
								try
								{
									if (!Directory.Exists(unzipDir))
									{
										Func.SystemLogger(LogStatus.Debug, this, "unzipDir not exist   " + unzipDir);
									}
									if (!Directory.Exists(rootDir))
									{
										Func.SystemLogger(LogStatus.Debug, this, "rootDir not exist   " + rootDir);
									}
									// The unzipped tree is copied into the application root. The
									// two existence checks above only log and do not stop this
									// copy.
									MainContent.CopyTo(new DirectoryInfo(unzipDir), rootDir, true);

									if (File.Exists(fileName))
									{
										File.Delete(fileName);
									}
									if (Directory.Exists(unzipDir))
									{
										Common.DeleteDirectory(unzipDir, null);
									}

									// The version is advanced in memory only after the copy
									// succeeded. A failed copy jumps to the catch, leaves
									// update_xml false, and keeps the old version recorded.
									foreach (var item in updateitems)
									{
										XmlAttributeCollection attributeCollection = (item as XmlNode).Attributes;
										if (attributeCollection[0].Value == "UpdateManagerCurrVer")
										{
											attributeCollection[1].Value = NewVer;
											update_xml = true;
										}
									}

									// The AppVersion setting is updated in whichever config file
									// exists, with the "Upt" name checked before the "Update"
									// name. A failure here is logged and does not undo the
									// install.
									string uptI4FrameworkFilePath_temp_path = rootDir + "UptI4Framework.exe.config";
									if (!File.Exists(uptI4FrameworkFilePath_temp_path))
									{
										uptI4FrameworkFilePath_temp_path = rootDir + "UpdateI4Framework.exe.config";
									}
									if (File.Exists(uptI4FrameworkFilePath_temp_path))
									{
										try
										{
											XDocument uptI4FrameworkFile = XDocument.Load(uptI4FrameworkFilePath_temp_path);
											XElement uptI4FrameworkSetting = uptI4FrameworkFile.Descendants("setting")
													.Where(element => (string) element.Attribute("name") == "AppVersion")
													.FirstOrDefault();
											if (uptI4FrameworkSetting != null)
											{
												uptI4FrameworkSetting.Element("value").Value = NewVer;
												uptI4FrameworkFile.Save(uptI4FrameworkFilePath_temp_path);
											}
										}
										catch(Exception uptI4FrameworkEx)
										{
											Func.SystemLogger(LogStatus.Error, this, "" + uptI4FrameworkEx.Message + Environment.NewLine + uptI4FrameworkEx.StackTrace);
										}
									}

									// Same update as above, for the second updater's config file.
									string uptI4Framework2FilePath = rootDir + "UptI4Framework2.exe.config";
									if (!File.Exists(uptI4Framework2FilePath))
									{
										uptI4Framework2FilePath = rootDir + "UpdateI4Framework2.exe.config";
									}
									if (File.Exists(uptI4Framework2FilePath))
									{
										try
										{
											XDocument uptI4Framework2File = XDocument.Load(uptI4Framework2FilePath);
											XElement uptI4Framework2Setting = uptI4Framework2File.Descendants("setting")
													.Where(element => (string) element.Attribute("name") == "AppVersion")
													.FirstOrDefault();
											if (uptI4Framework2Setting != null)
											{
												uptI4Framework2Setting.Element("value").Value = NewVer;
												uptI4Framework2File.Save(uptI4Framework2FilePath);
											}
										}
										catch(Exception uptI4Framework2Ex)
										{
											Func.SystemLogger(LogStatus.Error, this, "" + uptI4Framework2Ex.Message + Environment.NewLine + uptI4Framework2Ex.StackTrace);
										}
									}
								}
								catch (Exception ee)
								{
									// After a failure, the package and unzip folder are deleted so
									// that the next check downloads afresh instead of reusing
									// them.
									Func.SystemLogger(LogStatus.Error, this, "" + ee.Message + Environment.NewLine + ee.StackTrace);

									if (File.Exists(fileName))
									{
										File.Delete(fileName);
									}
									if (Directory.Exists(unzipDir))
									{
										Common.DeleteDirectory(unzipDir, null);
									}
								}
							}
							else
							{
								// An archive that fails to unzip is removed the same way.
								if (File.Exists(fileName))
								{
									File.Delete(fileName);
								}
								if (Directory.Exists(unzipDir))
								{
									Common.DeleteDirectory(unzipDir, null);
								}
							}
						}
						else
						{
							// A zero-length package is deleted without trying to unzip it.
							File.Delete(fileName);
						}
					}
				}

				try
				{
					if (update_xml)
					{
						//更新 update xml 版本
						if (File.Exists(path_xml_decrypt))
						{
							// If the decrypted copy exists, the file was encrypted. The document
							// is saved to that copy, encrypted back over update.xml, and the copy
							// is deleted so no plain version stays on disk. A save failure is
							// ignored.
							FileInfo currentFile = new FileInfo(Assembly.GetEntryAssembly().Location);
							Common.SetInit(currentFile.Directory.FullName + "\\");
							XmlDoc.Save(path_xml_decrypt);
							Common.AesEncryptFile(path_xml_decrypt, path_xml, Common.cryptoKey);
							File.Delete(path_xml_decrypt);
						}
						else
						{
							XmlDoc.Save(path_xml);
						}
					}
				}
				catch (Exception) { }

				// Released here on success; the outer catch releases it only if it is still held.
				Common._readerWriterLock_updateXml.ReleaseWriterLock();
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
				if (Common._readerWriterLock_updateXml.IsWriterLockHeld) Common._readerWriterLock_updateXml.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Shows a modal download window for TCore. With no downloadVersion it targets the regular
		/// server version; otherwise it targets the given forced version. The installed version is
		/// passed in both cases.
		/// </summary>
		void CheckTCoreUpdate(string downloadVersion = null)
		{
			string TCoreName = Func.GetAppGlobalPermanentData("TCoreName", "TCore", false);
			if (string.IsNullOrEmpty(downloadVersion))
			{
				DownloadWindow myDia_1 = new DownloadWindow(TCoreName, tcore_server_ver, Func.GetResource("APPM.k908", "is downloading...").ToString(), false);
				myDia_1.tcore_id = tcore_id;
				myDia_1.tcore_server_ver = tcore_server_ver;
				myDia_1.tcore_curr_ver = tcore_ver;
				myDia_1.ShowInTaskbar = true;
				myDia_1.ShowDialog();
			}
			else
			{
				DownloadWindow myDia_1 = new DownloadWindow(TCoreName, downloadVersion, Func.GetResource("APPM.k908", "is downloading...").ToString(), false);
				myDia_1.tcore_id = tcore_id;
				myDia_1.tcore_server_ver = downloadVersion;
				myDia_1.tcore_curr_ver = tcore_ver;
				myDia_1.ShowInTaskbar = true;
				myDia_1.ShowDialog();
			}
		}

		/// <summary>
		/// Same as the TCore helper, for the AppManager, titled with Common.login_window_title.
		/// </summary>
		void CheckAppManagerUpdate(string downloadVersion = null)
		{
			if (string.IsNullOrEmpty(downloadVersion))
			{
				DownloadWindow myDia_1 = new DownloadWindow(Common.login_window_title, appm_server_ver, Func.GetResource("APPM.k908", "is downloading...").ToString(), false);
				myDia_1.appm_id = appm_id;
				myDia_1.appm_server_ver = appm_server_ver;
				myDia_1.appm_curr_ver = appm_ver;
				myDia_1.ShowInTaskbar = true;
				myDia_1.ShowDialog();
			}
			else
			{
				DownloadWindow myDia_1 = new DownloadWindow(Common.login_window_title, downloadVersion, Func.GetResource("APPM.k908", "is downloading...").ToString(), false);
				myDia_1.appm_id = appm_id;
				myDia_1.appm_server_ver = downloadVersion;
				myDia_1.appm_curr_ver = appm_ver;
				myDia_1.ShowInTaskbar = true;
				myDia_1.ShowDialog();
			}
		}

		/// <summary>
		/// Same pattern for PermanentData, titled with the "Setting File" resource text.
		/// </summary>
		void CheckPermanentDataUpdate(string downloadVersion = null)
		{
			if (string.IsNullOrEmpty(downloadVersion))
			{
				DownloadWindow myDia_1 = new DownloadWindow(Func.GetResource("APPM.k942", "Setting File").ToString(), PermanentDataServerVer, Func.GetResource("APPM.k908", "is downloading...").ToString(), false);
				myDia_1.ShowInTaskbar = true;
				myDia_1.pdata_id = PermanentDataKey;
				myDia_1.pdata_server_ver = PermanentDataServerVer;
				myDia_1.pdata_curr_ver = PermanentDataCurrVer;
				myDia_1.ShowInTaskbar = true;
				myDia_1.ShowDialog();
			}
			else
			{
				DownloadWindow myDia_1 = new DownloadWindow(Func.GetResource("APPM.k942", "Setting File").ToString(), downloadVersion, Func.GetResource("APPM.k908", "is downloading...").ToString(), false);
				myDia_1.ShowInTaskbar = true;
				myDia_1.pdata_id = PermanentDataKey;
				myDia_1.pdata_server_ver = downloadVersion;
				myDia_1.pdata_curr_ver = PermanentDataCurrVer;
				myDia_1.ShowInTaskbar = true;
				myDia_1.ShowDialog();
			}
		}

		/// <summary>
		/// Same pattern for Files, titled with the "Parameter Files" resource text. Here the
		/// current version may be "" after update.xml was repaired.
		/// </summary>
		void CheckFilesUpdate(string downloadVersion = null)
		{
			if (string.IsNullOrEmpty(downloadVersion))
			{
				DownloadWindow myDia_1 = new DownloadWindow(Func.GetResource("APPM.k946", "Parameter Files").ToString(), FilesServerVer, Func.GetResource("APPM.k908", "is downloading...").ToString(), false);
				myDia_1.ShowInTaskbar = true;
				myDia_1.files_id = FilesKey;
				myDia_1.files_server_ver = FilesServerVer;
				myDia_1.files_curr_ver = FilesCurrVer;
				myDia_1.ShowInTaskbar = true;
				myDia_1.ShowDialog();
			}
			else
			{
				DownloadWindow myDia_1 = new DownloadWindow(Func.GetResource("APPM.k946", "Parameter Files").ToString(), downloadVersion, Func.GetResource("APPM.k908", "is downloading...").ToString(), false);
				myDia_1.ShowInTaskbar = true;
				myDia_1.files_id = FilesKey;
				myDia_1.files_server_ver = downloadVersion;
				myDia_1.files_curr_ver = FilesCurrVer;
				myDia_1.ShowInTaskbar = true;
				myDia_1.ShowDialog();
			}
		}
	}
}
