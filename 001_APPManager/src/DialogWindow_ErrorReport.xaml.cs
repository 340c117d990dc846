/*
 * Collects a problem report for an app picked in the embedded ErrorReport control and sends it by
 * one of two routes. Without the quote connection, btn_ok_Click fills a staging folder,
 * Logs\ReportFiles, and packs it into an archive under Logs. The folder holds a summary text file,
 * file lists, a process list, recent core logs, user data, log files and the app's feedback files.
 * The summary and the archive are then sent by UploadFile, and may also be mailed. Both files
 * share the suffix that GenerateErrorReport stores in time_string, so that method must run before
 * packing. The work runs on background threads, and the loading window, IsEnabled and the
 * upload_result fields carry progress and outcome back to the dialog.
 */
using I4Framework;
using static I4Framework.Define;
using I4Framework.Serializable;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Cache;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;

namespace APPManager
{
	public partial class DialogWindow_ErrorReport : Window
	{
		/// <summary>
		/// App id taken from the first comma-separated part of the selected combo item's Tag. It
		/// goes into every report file name and into the APPID query parameter of each upload.
		/// </summary>
		private string m_appid = "";

		/// <summary>
		/// Progress dialog (type 15) shown while a report is built or sent. Each end path closes it
		/// and sets it to null, and UploadFile may recreate it for a resend.
		/// </summary>
		private DialogWindow loading_win;

		/// <summary>
		/// Reset to true just before the two uploads start. Any UploadFile call that fails sets it
		/// to false, so a failed summary upload still shows in the dialog that follows the archive
		/// upload.
		/// </summary>
		private bool upload_result_ok = true;

		/// <summary>
		/// Text of the latest failed upload, shown instead of the success text in the result
		/// dialog.
		/// </summary>
		private string upload_error_msg = "";

		/// <summary>
		/// Attachment path copied from the child control when OK is clicked. GenerateErrorReport
		/// records its name and size, and btn_ok_Click copies the file itself only when it is 3 MB
		/// or smaller.
		/// </summary>
		private string attach_file = "";

		/// <summary>
		/// Suffix of the form "_yyyyMMdd_HHmmss" set by GenerateErrorReport. It is appended to the
		/// summary file and archive names so the two match.
		/// </summary>
		private string time_string = "";

		private List<FileInfo> files = new List<FileInfo>();

		/// <summary>
		/// FullDirList appends each subdirectory it enumerates, including the excluded ones, and
		/// nothing here clears it, so it grows across calls.
		/// </summary>
		private List<DirectoryInfo> folders = new List<DirectoryInfo>();

		/// <summary>
		/// Child control that supplies combobox_app, text_description and attach_file_path. It is
		/// created once in the constructor and placed in row 1, column 0 of the grid.
		/// </summary>
		private ErrorReport errorReport;

		/// <summary>
		/// type 0 hides the info panel and lets the user pick the app; type 1 shows the panel and
		/// locks the picker. Any other value leaves both at their XAML defaults. appid and msg are
		/// handed to ErrorReport.
		/// </summary>
		public DialogWindow_ErrorReport(int type, string appid = "", string msg = "")
		{
			Logger.Debug(this, "[DialogWindow_ErrorReport] type=" + type + " appid=" + appid + " msg=" + msg);
			InitializeComponent();
			Common.SetRenderModeSoftwareOnly(this);
			if (type == 0)
			{
				info_stackPanel.Visibility = Visibility.Collapsed;
			}
			else if (type == 1)
			{
				info_stackPanel.Visibility = Visibility.Visible;
			}
			// The report goes to the cloud helpdesk through the quote connection (btn_ok_Click2);
			// without that connection it is uploaded over HTTP (btn_ok_Click).
			btn_ok.Click += MainContent.QuoteAPI != null && MainContent.quoteAPI_connected ? btn_ok_Click2 : btn_ok_Click;
			btn_no.Click += btn_no_Click;
			text_click.MouseLeftButtonUp += text_click_MouseLeftButtonUp;
			// The field has no initializer, so this is always true in the constructor and the
			// control is built exactly once.
			if (errorReport == null)
			{
				errorReport = new ErrorReport(appid, msg);
				Grid.SetColumn(errorReport, 0);
				Grid.SetRow(errorReport, 1);
			}
			if (type == 0)
			{
				errorReport.combobox_app.IsEnabled = true;
			}
			else if (type == 1)
			{
				errorReport.combobox_app.IsEnabled = false;
			}
			grid.Children.Add(errorReport);
			base.Loaded += DialogWindow_ErrorReport_Loaded;
			// Only the dark theme swaps the border brush as the window gains and loses focus.
			if (MainContent.AppExtendedResources == "Dark")
			{
				base.Activated += DialogWindow_ErrorReport_Activated;
				base.Deactivated += DialogWindow_ErrorReport_Deactivated;
			}
			// Outside the dark theme, and when the stored system name lacks the given prefix, the
			// title bar gets the alternate grid style.
			if (MainContent.AppExtendedResources != "Dark" && !I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false).StartsWith("TORTEZO"))
			{
				PART_Title.Style = (I4Framework.Func.GetResource("DialogWindowGrid_2", null) as Style);
			}
		}

		private void DialogWindow_ErrorReport_Deactivated(object sender, EventArgs e)
		{
			border.BorderBrush = (I4Framework.Func.GetResource("WindowDeactivatedBorderBrush", null) as SolidColorBrush);
		}

		private void DialogWindow_ErrorReport_Activated(object sender, EventArgs e)
		{
			border.BorderBrush = (I4Framework.Func.GetResource("WindowActivatedBorderBrush", null) as SolidColorBrush);
		}

		private void text_click_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Opens the core log folder in the shell. Nothing happens if the folder is absent.
			string text = Prop.AppGlobalRootPath + "TCoreRelease\\Logs";
			if (Directory.Exists(text))
			{
				Process.Start(text);
			}
		}

		private void DialogWindow_ErrorReport_Loaded(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Closes the dialog without building or sending anything.
		/// </summary>
		private void btn_no_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Close();
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.EXCEPTION, this, new string[1]
				{
					ex.Message + Environment.NewLine + ex.StackTrace
				});
			}
		}

		private void btn_ok_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Taken before any check so that GenerateErrorReport, running later on the worker
				// thread, sees the path chosen at click time.
				attach_file = errorReport.attach_file_path;
				// Clears a staging folder left by an earlier report so its files are not packed
				// again.
				if (Directory.Exists(Prop.AppGlobalRootPath + "Logs\\ReportFiles\\"))
				{
					Common.DeleteDirectory(Prop.AppGlobalRootPath + "Logs\\ReportFiles\\", this);
				}
				// Index 0 is treated as a placeholder entry and -1 as no selection. In both cases
				// the click is ignored and the dialog stays enabled.
				if (errorReport.combobox_app.SelectedIndex == -1 || errorReport.combobox_app.SelectedIndex == 0)
				{
					return;
				}
				// The Tag must hold at least three comma-separated parts: app id, app name and a
				// flag. With fewer parts the indexing on the worker thread throws, and its catch
				// shows the failure dialog.
				string ss = ((ComboBoxItem)errorReport.combobox_app.SelectedItem).Tag.ToString();
				string description = errorReport.text_description.Text;
				// A description is required only for the MCTrader version type; focus is sent back
				// to the text box.
				if (Common.version_type == Common.VersionType.MCTrader && description == "")
				{
					errorReport.text_description.Focus();
					return;
				}
				// The dialog is disabled while the loading window is up. A failure to set the
				// loading window's owner is ignored.
				base.IsEnabled = false;
				loading_win = new DialogWindow(15, true);
				try
				{
					loading_win.Owner = this;
				}
				catch (Exception)
				{
				}
				loading_win.Show();
				loading_win.Activate();
				// The rest runs on a new thread so the window keeps repainting while files are
				// gathered.
				new Thread(delegate()
				{
					try
					{
						string[] array = ss.Split(',');
						m_appid = array[0];
						Property<string, string> appInfoMap = null;
						// Apart from "appmanager" in any letter case, the chosen app must have a
						// readable AppInfo.xml. If it does not, the failure dialog is shown and
						// the report stops.
						if (m_appid.ToLower() != "appmanager")
						{
							appInfoMap = APPManager.Download.AppInfo.GetAppInfoMap(MainContent.AppFilesPath + m_appid + "\\AppInfo.xml", this, true);
							if (appInfoMap == null)
							{
								DialogWindow dialogWindow = new DialogWindow(14, true);
								dialogWindow.text3.Text = Func.GetResource("APPM.k706", "Submit fail").ToString();
								try
								{
									dialogWindow.Owner = this;
								}
								catch (Exception)
								{
									dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
									dialogWindow.ShowInTaskbar = true;
									dialogWindow.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false);
								}
								dialogWindow.ShowDialog();
								loading_win.Close();
								loading_win = null;
								base.IsEnabled = true;
								return;
							}
						}
						// Creates the staging folder and sets time_string, which is why it must
						// come before the other steps. It returns "" on failure, which leads to
						// the failure dialog further down.
						string reportFile = GenerateErrorReport(array[1], array[0], description);
						// Any flag other than "0" adds a listing of AppFiles\<appid> as
						// FilesList_<appid>.txt.
						if (array[2] != "0")
						{
							List<string> list_file = new List<string>();
							DirectoryInfo directoryInfo = new DirectoryInfo(Prop.AppGlobalRootPath + "AppFiles\\" + m_appid);
							FullDirList(directoryInfo, 0, list_file);
							GenerateFileList(list_file, m_appid);
						}
						// Relies on the staging folder that GenerateErrorReport has just created.
						GenerateProcessList();
						Logger.Debug(this, "[error_report]...............1");
						// The directory tree is rebuilt first so that every File.Copy below has an
						// existing target folder. Files are copied separately, and a file that
						// fails is logged and skipped.
						if (Directory.Exists(Prop.AppGlobalRootPath + "TCoreRelease\\Logs"))
						{
							DirectoryInfo directoryInfo2 = new DirectoryInfo(Prop.AppGlobalRootPath + "TCoreRelease\\Logs");
							string text = Prop.AppGlobalRootPath + "Logs\\ReportFiles\\TCore\\";
							if (!Directory.Exists(text))
							{
								Directory.CreateDirectory(text);
								Func.SystemLogger(LogStatus.DEBUG, this, new string[1]
								{
									"Create Directory " + text
								});
							}
							string[] directories = Directory.GetDirectories(directoryInfo2.FullName, "*", SearchOption.AllDirectories);
							foreach (string text2 in directories)
							{
								string path = text2.Replace(directoryInfo2.FullName, Prop.AppGlobalRootPath + "Logs\\ReportFiles\\TCore");
								Directory.CreateDirectory(path);
								Func.SystemLogger(LogStatus.DEBUG, this, new string[1]
								{
									"Create Directory " + path
								});
							}
							string[] files = Directory.GetFiles(directoryInfo2.FullName, "*.*", SearchOption.AllDirectories);
							foreach (string text3 in files)
							{
								try
								{
									FileInfo fileInfo = new FileInfo(text3);
									// Only files written within the last 11 days are copied. A
									// file last written 12 days ago is skipped, while one from 10
									// days ago is kept.
									if (fileInfo.LastWriteTime >= DateTime.Now.AddDays(-11.0))
									{
										File.Copy(text3, text3.Replace(directoryInfo2.FullName, text), true);
									}
								}
								catch (Exception ex2)
								{
									Func.SystemLogger(LogStatus.EXCEPTION, this, new string[1]
									{
										ex2.Message + Environment.NewLine + ex2.StackTrace
									});
								}
							}
						}
						Logger.Debug(this, "[error_report]...............2");
						// Lists the whole install root as FilesList_APPManager.txt. FullDirList
						// skips the AppFiles, Logs, TCoreRelease, Users and VC folders.
						List<string> list_file2 = new List<string>();
						DirectoryInfo directoryInfo3 = new DirectoryInfo(Prop.AppGlobalRootPath);
						FullDirList(directoryInfo3, 0, list_file2);
						GenerateFileList(list_file2, "APPManager");
						if (reportFile != "")
						{
							Logger.Debug(this, "[error_report]...............3");
							if (File.Exists(attach_file))
							{
								FileInfo fileInfo2 = new FileInfo(attach_file);
								// 3145728 bytes is 3 × 1024 × 1024. A larger attachment is left
								// out of the package but is still named in the summary's
								// [ATTACHMENT] line.
								if (fileInfo2.Length <= 3145728)
								{
									File.Copy(fileInfo2.FullName, Prop.AppGlobalRootPath + "Logs\\ReportFiles\\" + fileInfo2.Name);
								}
							}
							string feedbackPath = "";
							string feedbackFile = "";
							// appInfoMap stays null for the manager itself, so feedback files are
							// collected only for other apps.
							if (appInfoMap != null)
							{
								if (appInfoMap.ContainsKey("FEEDBACKPATH"))
								{
									feedbackPath = appInfoMap["FEEDBACKPATH"];
								}
								if (appInfoMap.ContainsKey("FEEDBACKFILE"))
								{
									feedbackFile = appInfoMap["FEEDBACKFILE"];
								}
							}
							Logger.Debug(this, "[error_report]...............4");
							if (feedbackFile != "" || feedbackPath != "")
							{
								// Both feedback entries are relative to
								// AppFiles\<appid>\<APPDIR>\. For example, APPDIR "Release" with
								// FEEDBACKPATH "Data" gives root\AppFiles\<appid>\Release\Data.
								// APPDIR must be present whenever either entry is set.
								string text4 = appInfoMap["APPDIR"];
								if (feedbackPath != "")
								{
									feedbackPath = Prop.AppGlobalRootPath + "AppFiles\\" + m_appid + "\\" + text4 + "\\" + feedbackPath;
									Func.SystemLogger(LogStatus.DEBUG, this, new string[1]
									{
										"FEEDBACKPATH=" + feedbackPath
									});
									if (Directory.Exists(feedbackPath))
									{
										DirectoryInfo dir = new DirectoryInfo(feedbackPath);
										CopyTo(new DirectoryInfo(feedbackPath), Prop.AppGlobalRootPath + "Logs\\ReportFiles\\" + dir.Name, true);
									}
								}
								if (feedbackFile != "")
								{
									feedbackFile = Prop.AppGlobalRootPath + "AppFiles\\" + m_appid + "\\" + text4 + "\\" + feedbackFile;
									Func.SystemLogger(LogStatus.DEBUG, this, new string[1]
									{
										"FEEDBACKFILE=" + feedbackFile
									});
									if (File.Exists(feedbackFile))
									{
										FileInfo fileInfo3 = new FileInfo(feedbackFile);
										File.Copy(feedbackFile, Prop.AppGlobalRootPath + "Logs\\ReportFiles\\" + fileInfo3.Name);
									}
								}
							}
							Logger.Debug(this, "[error_report]...............5");
							// The user data goes through CopyTo's filters: non-.txt files over 1
							// MB and CEF_Cache folders are left out.
							CopyTo(new DirectoryInfo(Prop.AppGlobalRootPath + "Users"), Prop.AppGlobalRootPath + "Logs\\ReportFiles\\Users", true);
							// Only the top-level files of Logs are copied, not its subfolders.
							// This includes the summary and ProcessList copies placed there
							// earlier. Copies do not overwrite, so a name clash is logged and that
							// file is skipped.
							string[] files2 = Directory.GetFiles(Prop.AppGlobalRootPath + "Logs");
							string text5 = Prop.AppGlobalRootPath + "Logs\\ReportFiles\\Logs";
							if (!Directory.Exists(text5))
							{
								Directory.CreateDirectory(text5);
								Func.SystemLogger(LogStatus.DEBUG, this, new string[1]
								{
									"Create Directory " + text5
								});
							}
							for (int j = 0; j < files2.Length; j++)
							{
								try
								{
									FileInfo fileInfo4 = new FileInfo(files2[j]);
									File.Copy(files2[j], Prop.AppGlobalRootPath + "Logs\\ReportFiles\\Logs\\" + fileInfo4.Name);
								}
								catch (Exception ex3)
								{
									Func.SystemLogger(LogStatus.EXCEPTION, this, new string[1]
									{
										ex3.Message + Environment.NewLine + ex3.StackTrace
									});
								}
							}
							Logger.Debug(this, "[error_report]...............6");
							// The app's own Release\Logs folder is merged into the same target,
							// overwriting files that have the same name.
							CopyTo(new DirectoryInfo(Prop.AppGlobalRootPath + "AppFiles\\" + m_appid + "\\Release\\Logs"), Prop.AppGlobalRootPath + "Logs\\ReportFiles\\Logs", true);
							string text6 = Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString();
							string dirname = Prop.AppGlobalRootPath + "Logs\\ReportFiles";
							string text7 = Prop.AppGlobalRootPath + "Logs";
							// Archive base name is <system>_<login>_<appid><time_string>. "_SIM_"
							// replaces the first underscore when the session is SIM and the system
							// name does not already end in SIM, e.g. system "ABC", login "u1", app
							// "X" gives "ABC_SIM_u1_X_yyyyMMdd_HHmmss".
							string text8 = text6 + "_" + MainContent.login_id + "_" + m_appid;
							if (Common.SessionType == "SIM" && !text6.EndsWith("SIM"))
							{
								text8 = text6 + "_SIM_" + MainContent.login_id + "_" + m_appid;
							}
							text8 += time_string;
							// Packs the staging folder into Logs under that name, then removes the
							// folder.
							Common.PackFiles(dirname, text7, text8, false);
							Common.DeleteDirectory(dirname, this);
							// Rebuilds the same path GenerateErrorReport used for its copy of the
							// summary in Logs.
							string txtFile = text7 + "\\" + text6 + "_" + MainContent.login_id + "_" + m_appid + time_string + ".txt";
							if (Common.SessionType == "SIM" && !text6.EndsWith("SIM"))
							{
								txtFile = text7 + "\\" + text6 + "_SIM_" + MainContent.login_id + "_" + m_appid + time_string + ".txt";
							}
							// The packer may produce either a .7z or a .zip file, so both are
							// tried. If neither exists, no upload is started.
							string zipFile = text7 + "\\" + text8 + ".7z";
							if (!File.Exists(zipFile))
							{
								zipFile = text7 + "\\" + text8 + ".zip";
							}
							if (File.Exists(zipFile))
							{
								FileInfo fileInfo5 = new FileInfo(zipFile);
								Func.SystemLogger(LogStatus.DEBUG, this, new string[1]
								{
									"start upload log file (size=" + ((float)fileInfo5.Length / 1024f).ToString() + "KB) " + zipFile
								});
								// The upload runs on a further thread. Mail is sent only when the
								// stored mailbox has an "@" after its first character.
								new Thread(delegate()
								{
									try
									{
										string text9 = Func.GetAppGlobalPermanentData("ErrorReportMailBox", "", false);
										if (!string.IsNullOrEmpty(text9) && text9.IndexOf("@") > 0)
										{
											string[] maillist = new string[1]
											{
												text9
											};
											string[] filepath = new string[2]
											{
												txtFile,
												zipFile
											};
											Common.Mail_Send("smtpauth@mailhost.example", maillist, "Error report " + m_appid + " " + MainContent.login_id, description, false, filepath);
										}
										// One token is fetched and shared by both uploads. The
										// summary is sent silently, and only the archive upload
										// (showMsg true) shows the result and closes or re-enables
										// the dialog.
										string token = GetToken();
										string url = MainContent.ServerURL + "ReceiveFile";
										upload_result_ok = true;
										UploadFile(url, txtFile, token);
										UploadFile(url, zipFile, token, true);
									}
									catch (Exception ex4)
									{
										Func.SystemLogger(LogStatus.EXCEPTION, this, new string[1]
										{
											ex4.Message + Environment.NewLine + ex4.StackTrace
										});
									}
								}).Start();
							}
						}
						else
						{
							// Reached when GenerateErrorReport returned "".
							DialogWindow dialogWindow2 = new DialogWindow(14, true);
							dialogWindow2.text3.Text = Func.GetResource("APPM.k706", "Submit fail").ToString();
							try
							{
								dialogWindow2.Owner = this;
							}
							catch (Exception)
							{
								dialogWindow2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
								dialogWindow2.ShowInTaskbar = true;
								dialogWindow2.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false);
							}
							dialogWindow2.ShowDialog();
							loading_win.Close();
							loading_win = null;
							base.IsEnabled = true;
						}
					}
					catch (Exception ex5)
					{
						Func.SystemLogger(LogStatus.EXCEPTION, this, new string[1]
						{
							ex5.Message + Environment.NewLine + ex5.StackTrace
						});
						DialogWindow dialogWindow3 = new DialogWindow(14, true);
						dialogWindow3.text3.Text = Func.GetResource("APPM.k706", "Submit fail").ToString();
						try
						{
							dialogWindow3.Owner = this;
						}
						catch (Exception)
						{
							dialogWindow3.WindowStartupLocation = WindowStartupLocation.CenterScreen;
							dialogWindow3.ShowInTaskbar = true;
							dialogWindow3.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false);
						}
						dialogWindow3.ShowDialog();
						loading_win.Close();
						loading_win = null;
						base.IsEnabled = true;
					}
				}).Start();
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.EXCEPTION, this, new string[1]
				{
					ex.Message + Environment.NewLine + ex.StackTrace
				});
				DialogWindow dialogWindow = new DialogWindow(14, true);
				dialogWindow.text3.Text = Func.GetResource("APPM.k706", "Submit fail").ToString();
				try
				{
					dialogWindow.Owner = this;
				}
				catch (Exception)
				{
					dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
					dialogWindow.ShowInTaskbar = true;
					dialogWindow.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false);
				}
				dialogWindow.ShowDialog();
				loading_win.Close();
				loading_win = null;
				base.IsEnabled = true;
			}
		}

		/// <summary>
		/// OK runs this while the quote connection is up. It packs the Upload log folder and registers it through
		/// SetUserConfig with type 6 instead of uploading it over HTTP.
		/// </summary>
		private void btn_ok_Click2(object sender, RoutedEventArgs e)
		{
			try
			{
				attach_file = errorReport.attach_file_path;
				if (Directory.Exists(Prop.AppGlobalRootPath + "Logs\\ReportFiles\\"))
				{
					Common.DeleteDirectory(Prop.AppGlobalRootPath + "Logs\\ReportFiles\\", this);
				}
				if (errorReport.combobox_app.SelectedIndex == -1 || errorReport.combobox_app.SelectedIndex == 0)
				{
					return;
				}
				string ss = ((ComboBoxItem)errorReport.combobox_app.SelectedItem).Tag.ToString();
				string description = errorReport.text_description.Text;
				base.IsEnabled = false;
				loading_win = new DialogWindow(15, true);
				// The default text is used when the resource key is missing.
				loading_win.text3.Text = Func.GetResource("APPM.PackingLog", "导出日志中，请稍候...").ToString();
				try
				{
					loading_win.Owner = this;
				}
				catch (Exception)
				{
				}
				loading_win.Show();
				loading_win.Activate();
				new Thread(delegate()
				{
					try
					{
						string[] array = ss.Split(',');
						m_appid = array[0];
						string appName = array[1];
						// Packs the Logs\Upload folder and returns the path of the package. The
						// path and the description are both passed through Common.Base64Encrypt
						// before going into the JSON.
						string logPackPath = Common.PackLog(Prop.AppGlobalRootPath + "Logs\\Upload", false);
						JObject jObject = new JObject();
						jObject["log_path"] = Common.Base64Encrypt(logPackPath);
						jObject["ap"] = MainContent.TCSystemName;
						jObject["app_id"] = m_appid;
						jObject["desc"] = Common.Base64Encrypt(description);
						new FileInfo(logPackPath);
						// Key format: "<system> <appid> <appName>", with appName dropped when it
						// equals appid. The login id is appended unless IsTW is set or no one is
						// logged in. For example, system "S", app "A1", name "Chart" and login "u"
						// give "S A1 Chart u".
						string configKey = MainContent.TCSystemName + " " + m_appid + " " + appName;
						if (m_appid == appName)
						{
							configKey = MainContent.TCSystemName + " " + m_appid;
						}
						try
						{
							if (!Common.IsTW && !string.IsNullOrEmpty(MainContent.login_id))
							{
								configKey = configKey + " " + MainContent.login_id;
							}
						}
						catch
						{
						}
						string jsonData = jObject.ToString(Newtonsoft.Json.Formatting.None);
						// The JSON is sent compact, with type 6.
						MainContent.QuoteAPI.SetUserConfig(configKey, 6, jsonData);
						Func.SystemLogger(LogStatus.DEBUG, this, new string[1]
						{
							"SetUserConfig " + configKey + " 6 " + jsonData
						});
						// Window changes are made through the Dispatcher because this code runs on
						// the worker thread. On success the dialog closes with no confirmation.
						base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
						{
							loading_win.Close();
							loading_win = null;
							base.IsEnabled = true;
							Close();
						}));
					}
					catch (Exception ex6)
					{
						Func.SystemLogger(LogStatus.EXCEPTION, this, new string[1]
						{
							ex6.Message + Environment.NewLine + ex6.StackTrace
						});
						base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
						{
							DialogWindow dialogWindow2 = new DialogWindow(14, true);
							dialogWindow2.text3.Text = Func.GetResource("APPM.k706", "Submit fail").ToString();
							try
							{
								dialogWindow2.Owner = this;
							}
							catch (Exception)
							{
								dialogWindow2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
								dialogWindow2.ShowInTaskbar = true;
								dialogWindow2.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false);
							}
							dialogWindow2.ShowDialog();
							loading_win.Close();
							loading_win = null;
							base.IsEnabled = true;
						}));
					}
				}).Start();
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.EXCEPTION, this, new string[1]
				{
					ex.Message + Environment.NewLine + ex.StackTrace
				});
				DialogWindow dialogWindow = new DialogWindow(14, true);
				dialogWindow.text3.Text = Func.GetResource("APPM.k706", "Submit fail").ToString();
				try
				{
					dialogWindow.Owner = this;
				}
				catch (Exception)
				{
					dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
					dialogWindow.ShowInTaskbar = true;
					dialogWindow.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false);
				}
				dialogWindow.ShowDialog();
				// Only this outer catch checks for null, because the failure may occur before
				// loading_win is created.
				if (loading_win != null)
				{
					loading_win.Close();
				}
				loading_win = null;
				base.IsEnabled = true;
			}
		}

		/// <summary>
		/// Sends a GET to ServerURL + "GetAccessToken" and returns the whole response body read as
		/// UTF-8. Any exception is logged at DEBUG level and "" is returned, and the caller uploads
		/// with that empty token.
		/// </summary>
		private string GetToken()
		{
			string result = "";
			try
			{
				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(MainContent.ServerURL + "GetAccessToken");
				if (MainContent.m_proxy != null)
				{
					httpWebRequest.Proxy = MainContent.m_proxy;
				}
				httpWebRequest.Method = "GET";
				httpWebRequest.KeepAlive = false;
				httpWebRequest.ServicePoint.Expect100Continue = false;
				httpWebRequest.ContentType = "text/plain";
				using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
				{
					using (Stream stream = httpWebResponse.GetResponseStream())
					{
						if (stream == null)
						{
							stream.Close();
						}
						else
						{
							Encoding encoding = Encoding.GetEncoding("utf-8");
							StreamReader streamReader = new StreamReader(stream, encoding);
							string text = streamReader.ReadToEnd();
							streamReader.Close();
							stream.Close();
							if (text != null)
							{
								result = text;
							}
						}
					}
					if (httpWebResponse != null)
					{
						httpWebResponse.Close();
					}
				}
				if (httpWebRequest != null)
				{
					httpWebRequest.Abort();
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.DEBUG, this, new string[1]
				{
					ex.Message + Environment.NewLine + ex.StackTrace
				});
			}
			return result;
		}

		/// <summary>
		/// Writes the executable path of each running process to ProcessList.txt in the staging
		/// folder, which must already exist. It first joins Process.GetProcesses with the WMI
		/// Win32_Process rows by id. WMI's ProcessId is a uint, so it is unboxed as uint before the
		/// int conversion. Returns the staging path.
		/// </summary>
		private string GenerateProcessList()
		{
			string text = Prop.AppGlobalRootPath + "Logs\\ReportFiles\\ProcessList.txt";
			StreamWriter streamWriter = new StreamWriter(text);
			try
			{
				using (ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
				{
					using (ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get())
					{
						foreach (var item in from p in Process.GetProcesses()
						join mo in managementObjectCollection.Cast<ManagementObject>() on p.Id equals (int)(uint)mo["ProcessId"]
						select new
						{
							Process = p,
							Path = (string)mo["ExecutablePath"],
							CommandLine = (string)mo["CommandLine"]
						})
						{
							try
							{
								// ExecutablePath can be null for protected processes; the writer
								// then writes an empty line.
								streamWriter.WriteLine(item.Path);
							}
							catch (Exception)
							{
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.EXCEPTION, this, new string[1]
				{
					ex.Message + Environment.NewLine + ex.StackTrace
				});
				// If the WMI query fails, MainModule is used instead. Processes whose module
				// cannot be read throw and are skipped.
				Process[] processes = Process.GetProcesses();
				foreach (Process process in processes)
				{
					try
					{
						streamWriter.WriteLine(process.MainModule.FileName);
					}
					catch (Exception)
					{
					}
				}
			}
			streamWriter.Close();
			// The copy in Logs replaces any older one, so it is later picked up again by the Logs
			// copy step.
			string text2 = Prop.AppGlobalRootPath + "Logs\\ProcessList.txt";
			if (File.Exists(text2))
			{
				File.Delete(text2);
			}
			File.Copy(text, Prop.AppGlobalRootPath + "Logs\\ProcessList.txt");
			return text;
		}

		/// <summary>
		/// Writes the summary file: one "[TAG] value" line per item, then the free-text description
		/// after "[DESCRIPTION]". It sets time_string, writes into the staging folder, and puts a
		/// copy in Logs that replaces any same-named file. Returns the staging path, or "" if any
		/// step throws.
		/// </summary>
		private string GenerateErrorReport(string appname, string appid, string description)
		{
			try
			{
				time_string = "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
				string text = Prop.AppGlobalRootPath + "Logs\\ReportFiles";
				if (!Directory.Exists(text))
				{
					Directory.CreateDirectory(text);
					Func.SystemLogger(LogStatus.DEBUG, this, new string[1]
					{
						"[GenerateFileList] Create Directory " + text
					});
				}
				string text2 = Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString();
				string text3 = Prop.AppGlobalRootPath + "Logs\\ReportFiles\\" + text2 + "_" + MainContent.login_id + "_" + appid + time_string + ".txt";
				if (Common.SessionType == "SIM" && !text2.EndsWith("SIM"))
				{
					text3 = Prop.AppGlobalRootPath + "Logs\\ReportFiles\\" + text2 + "_SIM_" + MainContent.login_id + "_" + appid + time_string + ".txt";
				}
				StreamWriter streamWriter = new StreamWriter(text3);
				string value = "[APPID] " + appid;
				streamWriter.WriteLine(value);
				value = "[APP NAME] " + appname;
				streamWriter.WriteLine(value);
				string appVersion = "";
				// The version source depends on the app name, not the id. "APPManager" reads
				// AppManagerCurrVer from the update XML; other apps read APPVER from their
				// AppInfo.xml when it exists, and otherwise leave it blank.
				if (appname == "APPManager")
				{
					var updateXml = Common.ReadUpdateXml();
					appVersion = updateXml["AppManagerCurrVer"];
				}
				else if (File.Exists(Prop.AppGlobalRootPath + "AppFiles\\" + appid + "\\AppInfo.xml"))
				{
					Property<string, string> appInfoMap = APPManager.Download.AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appid + "\\AppInfo.xml", this, true);
					if (appInfoMap != null)
					{
						appVersion = appInfoMap["APPVER"];
					}
				}
				value = "[APP VERSION] " + appVersion;
				streamWriter.WriteLine(value);
				value = "[AppCulture] " + Func.GetAppGlobalPermanentData("AppCulture", "", false).ToString();
				streamWriter.WriteLine(value);
				value = "[TCHostAddress] " + Func.GetAppGlobalPermanentData("TCHostAddress", "", false).ToString();
				streamWriter.WriteLine(value);
				value = "[TCSystemName] " + text2;
				// Marks a SIM session the same way the file name does.
				if (Common.SessionType == "SIM" && !text2.EndsWith("SIM"))
				{
					value = "[TCSystemName] " + text2 + "_SIM";
				}
				streamWriter.WriteLine(value);
				value = "[REGIONS] " + Func.GetAppGlobalPermanentData("REGIONS", "", false).ToString();
				streamWriter.WriteLine(value);
				value = "[AppManagerServer] " + Func.GetAppGlobalPermanentData("AppManagerServer", "", false).ToString();
				streamWriter.WriteLine(value);
				value = "[UpdateReview] " + Func.GetAppGlobalPermanentData("UpdateReview", "0", false).ToString();
				streamWriter.WriteLine(value);
				value = "[OS] " + GetOS();
				streamWriter.WriteLine(value);
				IPHostEntry hostByName = Dns.GetHostByName(Dns.GetHostName());
				int num = 1;
				// Addresses are numbered from 1, one line each, in the order DNS resolution
				// returns them.
				foreach (IPAddress iPAddress in hostByName.AddressList)
				{
					streamWriter.WriteLine("[IP #" + num + "] " + iPAddress);
					num++;
				}
				value = "[MAC] " + GetMAC();
				streamWriter.WriteLine(value);
				string text4 = "";
				if (File.Exists(attach_file))
				{
					FileInfo fileInfo = new FileInfo(attach_file);
					text4 = fileInfo.Name + "," + fileInfo.Length.ToString();
				}
				value = "[ATTACHMENT] " + text4;
				streamWriter.WriteLine(value);
				value = "[DESCRIPTION] ";
				streamWriter.WriteLine(value);
				value = description;
				streamWriter.WriteLine(value);
				streamWriter.Close();
				string text5 = Prop.AppGlobalRootPath + "Logs\\" + text2 + "_" + MainContent.login_id + "_" + appid + time_string + ".txt";
				if (Common.SessionType == "SIM" && !text2.EndsWith("SIM"))
				{
					text5 = Prop.AppGlobalRootPath + "Logs\\" + text2 + "_SIM_" + MainContent.login_id + "_" + appid + time_string + ".txt";
				}
				if (File.Exists(text5))
				{
					File.Delete(text5);
				}
				File.Copy(text3, text5);
				return text3;
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.EXCEPTION, this, new string[1]
				{
					ex.Message + Environment.NewLine + ex.StackTrace
				});
				return "";
			}
		}

		/// <summary>
		/// Combines Environment.OSVersion with the ProductName and CurrentMajorVersionNumber
		/// registry values, e.g. "&lt;VersionString&gt; ProductName:&lt;name&gt;
		/// CurrentMajorVersionNumber:&lt;n&gt;". A missing value becomes "", and an exception gives
		/// "".
		/// </summary>
		private string GetOS()
		{
			string result = "";
			try
			{
				string text = "";
				object value = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentMajorVersionNumber", "");
				if (value != null)
				{
					text = value.ToString();
				}
				string text2 = "";
				object value2 = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "ProductName", "");
				if (value2 != null)
				{
					text2 = value2.ToString();
				}
				OperatingSystem oSVersion = Environment.OSVersion;
				result = oSVersion.VersionString + " ProductName:" + text2 + " CurrentMajorVersionNumber:" + text;
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.EXCEPTION, this, new string[1]
				{
					ex.Message + Environment.NewLine + ex.StackTrace
				});
			}
			return result;
		}

		/// <summary>
		/// Returns the physical address of the interface with the highest reported Speed, among
		/// those whose address string has at least 12 characters. PhysicalAddress.ToString gives
		/// hex digits without separators, so a 6-byte address is 12 characters. On equal speeds the
		/// first interface wins, and "" is returned if none qualifies.
		/// </summary>
		private string GetMAC()
		{
			string result = string.Empty;
			// Starts at -1 so that an interface reporting speed 0 can still be chosen.
			long num = -1L;
			NetworkInterface[] allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
			foreach (NetworkInterface networkInterface in allNetworkInterfaces)
			{
				string text = networkInterface.GetPhysicalAddress().ToString();
				if (networkInterface.Speed > num && !string.IsNullOrEmpty(text) && text.Length >= 12)
				{
					num = networkInterface.Speed;
					result = text;
				}
			}
			return result;
		}

		/// <summary>
		/// Writes each entry on its own line to FilesList_&lt;postfix&gt;.txt in the staging
		/// folder, replacing any earlier file. Returns that path, or "" on error.
		/// </summary>
		private string GenerateFileList(List<string> list_file, string postfix)
		{
			try
			{
				string text = Prop.AppGlobalRootPath + "Logs\\ReportFiles";
				if (!Directory.Exists(text))
				{
					Directory.CreateDirectory(text);
					Func.SystemLogger(LogStatus.DEBUG, this, new string[1]
					{
						"[GenerateFileList] Create Directory " + text
					});
				}
				string text2 = Prop.AppGlobalRootPath + "Logs\\ReportFiles\\FilesList_" + postfix + ".txt";
				StreamWriter streamWriter = new StreamWriter(text2);
				foreach (string item in list_file)
				{
					streamWriter.WriteLine(item);
				}
				streamWriter.Close();
				return text2;
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.EXCEPTION, this, new string[1]
				{
					ex.Message + Environment.NewLine + ex.StackTrace
				});
				return "";
			}
		}

		/// <summary>
		/// Depth-first listing. Each file becomes tabs for its depth, then the name, a tab and its
		/// FileVersion, which is blank when the file has none. Each included folder becomes tabs
		/// plus "[name]" and is followed by its own contents one tab deeper. For example, a root
		/// holding a.dll and folder Bin with b.dll gives "a.dll&lt;TAB&gt;&lt;ver&gt;", "[Bin]",
		/// "&lt;TAB&gt;b.dll&lt;TAB&gt;&lt;ver&gt;".
		/// </summary>
		private void FullDirList(DirectoryInfo dir, int tab, List<string> list_file)
		{
			try
			{
				FileInfo[] files = dir.GetFiles();
				foreach (FileInfo fileInfo in files)
				{
					FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(fileInfo.FullName);
					string text = "";
					for (int j = 0; j < tab; j++)
					{
						text += "\t";
					}
					list_file.Add(text + fileInfo.Name + "\t" + versionInfo.FileVersion);
				}
			}
			catch
			{
				// If reading the files or their version info fails, lines already added stay, and
				// this folder's subfolders are not listed.
				return;
			}
			// This call is outside the try, so an error here reaches the caller.
			DirectoryInfo[] directories = dir.GetDirectories();
			foreach (DirectoryInfo directoryInfo in directories)
			{
				folders.Add(directoryInfo);
				// These folder names are excluded at every depth, not just at the root.
				if (!(directoryInfo.Name == "AppFiles") && !(directoryInfo.Name == "Logs") && !(directoryInfo.Name == "TCoreRelease") && !(directoryInfo.Name == "Users") && !(directoryInfo.Name == "VC"))
				{
					string text2 = "";
					for (int j = 0; j < tab; j++)
					{
						text2 += "\t";
					}
					list_file.Add(text2 + "[" + directoryInfo.Name + "]");
					FullDirList(directoryInfo, tab + 1, list_file);
				}
			}
		}

		/// <summary>
		/// Copies source into destDirectory, creating the target if needed and overwriting files
		/// that exist. A missing source does nothing. Failures are logged per file and per
		/// subfolder so one bad entry does not stop the rest.
		/// </summary>
		public void CopyTo(DirectoryInfo source, string destDirectory, bool recursive)
		{
			try
			{
				Logger.Debug(this, "[CopyTo] source=" + source.FullName + " destDirectory=" + destDirectory);
				if (!source.Exists)
				{
					return;
				}
				DirectoryInfo directoryInfo = new DirectoryInfo(destDirectory);
				if (!directoryInfo.Exists)
				{
					directoryInfo.Create();
				}
				FileInfo[] files = source.GetFiles();
				foreach (FileInfo fileInfo in files)
				{
					try
					{
						// 1048576 bytes is 1 MB. Non-.txt files above that size are skipped, while
						// .txt files are copied at any size. The extension check is
						// case-sensitive, so a large ".TXT" file is skipped.
						if (fileInfo.Extension != ".txt" && fileInfo.Length > 1048576)
						{
							continue;
						}
						fileInfo.CopyTo(directoryInfo.FullName + "\\" + fileInfo.Name, true);
					}
					catch (Exception ex)
					{
						Func.SystemLogger(LogStatus.EXCEPTION, this, new string[1]
						{
							ex.Message + Environment.NewLine + ex.StackTrace
						});
					}
				}
				if (!recursive)
				{
					return;
				}
				DirectoryInfo[] directories = source.GetDirectories();
				foreach (DirectoryInfo directoryInfo2 in directories)
				{
					try
					{
						// CEF_Cache folders are not copied, at any depth.
						if (!(directoryInfo2.Name == "CEF_Cache"))
						{
							CopyTo(directoryInfo2, directoryInfo.FullName + "\\" + directoryInfo2.Name, recursive);
						}
					}
					catch (Exception ex2)
					{
						Func.SystemLogger(LogStatus.EXCEPTION, this, new string[1]
						{
							ex2.Message + Environment.NewLine + ex2.StackTrace
						});
					}
				}
			}
			catch (Exception ex3)
			{
				Func.SystemLogger(LogStatus.EXCEPTION, this, new string[1]
				{
					ex3.Message + Environment.NewLine + ex3.StackTrace
				});
			}
		}

		/// <summary>
		/// Sends one file to url with APPID, TK (the escaped token) and r (the system name) in the
		/// query. Only a response body of exactly "OK" counts as success. With showMsg it shows the
		/// result and lets the user resend. Otherwise, and whenever no resend is chosen, the local
		/// file is deleted whether or not the upload succeeded.
		/// </summary>
		public void UploadFile(string url, string file, string token, bool showMsg = false)
		{
			bool needResend = false;
			bool cancelSend = false;
			try
			{
				NameValueCollection nameValueCollection = new NameValueCollection();
				nameValueCollection["APPID"] = m_appid;
				token = Uri.EscapeDataString(token);
				nameValueCollection["TK"] = token;
				string text = Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString();
				nameValueCollection["r"] = text;
				string text2 = UploadFileEx(file, url, "file", null, nameValueCollection, null);
				if (text2 == "OK")
				{
					text2 = Func.GetResource("APPM.k705", "Submit success").ToString();
				}
				else
				{
					Func.SystemLogger(LogStatus.DEBUG, this, new string[1]
					{
						"[UploadFile] upload failed msg=" + text2
					});
					text2 = Func.GetResource("APPM.k706", "Submit fail").ToString() + Environment.NewLine + text2;
					upload_result_ok = false;
					upload_error_msg = text2;
				}
				if (showMsg)
				{
					// Wait blocks this worker thread until the result dialog on the UI thread is
					// closed, so needResend and cancelSend are set before they are read below.
					base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
					{
						try
						{
							if (loading_win != null)
							{
								loading_win.Close();
								loading_win = null;
							}
							DialogWindow dialogWindow = new DialogWindow(14, true);
							if (upload_result_ok)
							{
								dialogWindow.text3.Text = text2;
								// On success only the cancel-side button remains, restyled and
								// relabelled as the OK button.
								dialogWindow.btn_ok.Visibility = Visibility.Collapsed;
								dialogWindow.btn_cancel.Style = (Style)Func.GetResource("RedButtonSquare", null);
								dialogWindow.btn_cancel.Content = Func.GetResource("APPM.k933", "OK").ToString();
							}
							else
							{
								dialogWindow.text3.Text = upload_error_msg;
							}
							try
							{
								dialogWindow.Owner = this;
							}
							catch (Exception)
							{
								dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
								dialogWindow.ShowInTaskbar = true;
								dialogWindow.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false);
							}
							dialogWindow.ShowDialog();
							// DialogResult true asks for a resend; false marks the send as
							// cancelled; null leaves both flags unset.
							bool? dialogResult = dialogWindow.DialogResult;
							if (dialogResult.HasValue)
							{
								bool? dialogResult2 = dialogWindow.DialogResult;
								if (dialogResult2.GetValueOrDefault())
								{
									needResend = true;
								}
								else
								{
									bool? dialogResult3 = dialogWindow.DialogResult;
									bool flag = false;
									if (dialogResult3.GetValueOrDefault() == flag && dialogResult3.HasValue)
									{
										cancelSend = true;
									}
								}
							}
						}
						catch (Exception ex)
						{
							Func.SystemLogger(LogStatus.EXCEPTION, this, new string[1]
							{
								ex.Message + Environment.NewLine + ex.StackTrace
							});
						}
					})).Wait();
				}
				if (needResend)
				{
					// The first result dialog closed the loading window, so it is shown again
					// before retrying.
					if (loading_win == null || !loading_win.IsLoaded)
					{
						base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
						{
							loading_win = new DialogWindow(15, true);
							try
							{
								loading_win.Owner = this;
							}
							catch (Exception)
							{
							}
							loading_win.Show();
							loading_win.Activate();
						}));
					}
					// The retry calls this method again on a new thread with the same arguments,
					// so each retry can show its own result dialog.
					new Thread(delegate()
					{
						try
						{
							UploadFile(url, file, token, showMsg);
						}
						catch (Exception ex)
						{
							Func.SystemLogger(LogStatus.EXCEPTION, this, new string[1]
							{
								ex.Message + Environment.NewLine + ex.StackTrace
							});
						}
					}).Start();
				}
				else if (File.Exists(file))
				{
					File.Delete(file);
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.EXCEPTION, this, new string[1]
				{
					ex.Message + Environment.NewLine + ex.StackTrace
				});
			}
			finally
			{
				// While a resend is pending, the window is left as it is for the retry to finish.
				// Otherwise the last upload closes the window on success or re-enables it on
				// failure.
				if (!needResend)
				{
					if (showMsg)
					{
						base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
						{
							try
							{
								if (upload_result_ok)
								{
									Close();
								}
								else
								{
									base.IsEnabled = true;
								}
							}
							catch (Exception ex)
							{
								Func.SystemLogger(LogStatus.EXCEPTION, this, new string[1]
								{
									ex.Message + Environment.NewLine + ex.StackTrace
								});
							}
						}));
					}
					if (cancelSend)
					{
						base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
						{
							Close();
						}));
					}
				}
			}
		}

		/// <summary>
		/// Posts one file as multipart/form-data and returns the server's response body. A
		/// WebException becomes "(&lt;Status&gt;) &lt;message&gt;", and any other exception becomes
		/// its message, so callers treat anything other than "OK" as a failure.
		/// </summary>
		public string UploadFileEx(string uploadfile, string url, string fileFormName, string contenttype, NameValueCollection querystring, CookieContainer cookies)
		{
			try
			{
				if (fileFormName == null || fileFormName.Length == 0)
				{
					fileFormName = "file";
				}
				if (contenttype == null || contenttype.Length == 0)
				{
					contenttype = "application/octet-stream";
				}
				string text = "";
				if (querystring != null)
				{
					// Query values are joined exactly as given, with no escaping here, so callers
					// must escape them beforehand.
					foreach (string item in querystring.Keys)
					{
						if (text != "")
						{
							text += "&";
						}
						text = text + item + "=" + querystring.Get(item);
					}
				}
				Uri requestUri = new Uri(url + "?" + text);
				// The boundary is built from the current tick count in hex, so each request gets
				// its own boundary.
				string text2 = "----------" + DateTime.Now.Ticks.ToString("x");
				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(requestUri);
				if (MainContent.m_proxy != null)
				{
					httpWebRequest.Proxy = MainContent.m_proxy;
				}
				RequestCachePolicy cachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
				httpWebRequest.CachePolicy = cachePolicy;
				httpWebRequest.ContentType = "multipart/form-data; boundary=" + text2;
				httpWebRequest.Method = "POST";
				httpWebRequest.KeepAlive = false;
				// HTTP/1.0 without keep-alive or 100-continue. The 60-second timeout covers
				// connecting and getting the response, and the 300-second read/write timeout
				// covers streaming the body.
				httpWebRequest.ProtocolVersion = HttpVersion.Version10;
				httpWebRequest.ServicePoint.Expect100Continue = false;
				httpWebRequest.ServicePoint.MaxIdleTime = 60000;
				httpWebRequest.Timeout = 60000;
				httpWebRequest.ReadWriteTimeout = 300000;
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append("--");
				stringBuilder.Append(text2);
				stringBuilder.Append("\r\n");
				stringBuilder.Append("Content-Disposition: form-data; name=\"");
				stringBuilder.Append(fileFormName);
				stringBuilder.Append("\"; filename=\"");
				stringBuilder.Append(Path.GetFileName(uploadfile));
				stringBuilder.Append("\"");
				stringBuilder.Append("\r\n");
				stringBuilder.Append("Content-Type: ");
				stringBuilder.Append(contenttype);
				stringBuilder.Append("\r\n");
				stringBuilder.Append("\r\n");
				string text3 = stringBuilder.ToString();
				byte[] bytes = Encoding.UTF8.GetBytes(text3);
				Func.SystemLogger(LogStatus.DEBUG, this, new string[1]
				{
					"[UploadFileEx] postHeader=" + text3
				});
				byte[] bytes2 = Encoding.ASCII.GetBytes("\r\n--" + text2 + "\r\n");
				FileStream fileStream = new FileStream(uploadfile, FileMode.Open, FileAccess.Read);
				// ContentLength must equal the exact byte count written below: the part header,
				// the file bytes and the trailing boundary.
				long num = bytes.Length + fileStream.Length + bytes2.Length;
				httpWebRequest.ContentLength = num;
				Stream requestStream = httpWebRequest.GetRequestStream();
				requestStream.Write(bytes, 0, bytes.Length);
				// The buffer is 4096 bytes, or the file length if smaller. For an empty file the
				// first Read returns 0 and only the header and trailer are sent.
				byte[] array = new byte[(int)checked((uint)Math.Min(4096, (int)fileStream.Length))];
				int count;
				while ((count = fileStream.Read(array, 0, array.Length)) != 0)
				{
					requestStream.Write(array, 0, count);
				}
				requestStream.Write(bytes2, 0, bytes2.Length);
				requestStream.Close();
				fileStream.Close();
				StreamReader streamReader = new StreamReader(httpWebRequest.GetResponse().GetResponseStream());
				string result = streamReader.ReadToEnd();
				streamReader.Close();
				return result;
			}
			catch (WebException ex)
			{
				return "(" + ex.Status.ToString() + ") " + ex.Message;
			}
			catch (Exception ex2)
			{
				return ex2.Message;
			}
		}
	}
}
