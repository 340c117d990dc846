/*
 * Shows the notice for one trade alert, chosen by the UserKey of the entry that alertID finds in
 * dict_tradeAlertID or, failing that, in dict_orderSecurityID. Trade-count and block alerts reuse
 * an open dialog for the same account, updating its text and count, or otherwise open a new modal
 * dialog. Max-quantity and open-limit alerts open a modal dialog. Interval, frequency, open-close
 * interval, place-count and cancel-count alerts become system tray messages. In the TW version
 * some alerts appear only when the page's matching ShowSetting value is "1", and three are never
 * shown.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using static I4Framework.Define;

namespace APPManager.SystemManager
{
	/// <summary>
	/// TradeAccount.xaml 的互動邏輯
	/// </summary>
	public partial class TradeAccount : UserControl
	{
		sealed partial class TradeAlertNotice
		{
			// What the alert handler captures: the alert id and the page that got it.
			internal string alertID;
			internal TradeAccount page;

			/// <summary>
			/// Needs alertID and page set first. page is read only for its ShowSetting values and
			/// as the logging source.
			/// </summary>
			internal void Show()
			{
				try
				{
					// An id present in both dictionaries is handled only as a trade alert, because
					// the order-security lookup sits in the else branch.
					if (dict_tradeAlertID.ContainsKey(alertID))
					{
						// UserKey values not listed below produce no notice.
						switch (dict_tradeAlertID[alertID].UserKey)
						{
							case "TradeAlert_TradesAlert":
								// Outside the TW version this alert is always shown; in TW it is
								// shown only when the page setting equals "1".
								if (Common.version_type == Common.VersionType.TW && page.ShowSetting_TradeAlertTradesAlert != "1")
								{
									break;
								}
								string strAccAlert = dict_tradeAlertID[alertID].Account;
								// Every "ALL" in the account is removed, so "ALL1234" becomes
								// "1234". The stripped value is both displayed and compared with
								// broker_acc below.
								strAccAlert = strAccAlert.Replace("ALL", "");
								foreach (Window win in DialogWindow.list_all_dialogWindow)
								{
									// When a loaded type-46 dialog already exists for this
									// account, that dialog is updated instead of opening a new
									// one. count is incremented and [COUNT] gets count + 1, so a
									// dialog whose count was 0 shows 2. Topmost is cleared and
									// then set again so the window comes back to the front before
									// Activate.
									if (win is DialogWindow && win.IsLoaded && ((DialogWindow)win).m_type == 46 && ((DialogWindow)win).broker_acc == strAccAlert)
									{
										((DialogWindow)win).count++;
										((DialogWindow)win).text3.Text = I4Framework.Func.GetResource("APPM.k991.1", "").ToString().Replace("[ACCOUNT]", strAccAlert).Replace("[VALUE]", dict_tradeAlertID[alertID].Trades.ToString()).Replace("[COUNT]", (((DialogWindow)win).count + 1).ToString());
										((DialogWindow)win).Topmost = false;
										((DialogWindow)win).Topmost = true;
										((DialogWindow)win).Activate();
										// This return leaves Show entirely, so no new dialog is
										// created for a repeated alert.
										return;
									}
								}
								DialogWindow dialogAlert = new DialogWindow(46, true, "", strAccAlert);
								try
								{
									// Owner is set only while the main window is loaded. With
									// postfix "4" the dialog is centred on the screen.
									if (Application.Current.MainWindow.IsLoaded)
									{
										dialogAlert.Owner = Application.Current.MainWindow;
									}
									if (MainContent.MainWindowPostfix == "4")
									{
										dialogAlert.WindowStartupLocation = WindowStartupLocation.CenterScreen;
									}
								}
								catch (Exception ex1)
								{
									// If owner setup throws, the dialog stands alone: it is
									// centred, shown in the taskbar and titled from the
									// login-window-title resource plus the postfix stored for the
									// current culture.
									dialogAlert.WindowStartupLocation = WindowStartupLocation.CenterScreen;
									dialogAlert.ShowInTaskbar = true;
									dialogAlert.Title = I4Framework.Func.GetResource("App.LoginWindowTitle", I4Framework.Func.GetResource("App.Name", "").ToString()).ToString() + I4Framework.Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture).ToString();
								}
								// A new dialog fills the placeholders in its existing text3 text
								// and has no [COUNT]. The repeat path instead rebuilds the text
								// from the APPM.k991.1 resource.
								dialogAlert.text3.Text = dialogAlert.text3.Text.Replace("[ACCOUNT]", strAccAlert).Replace("[VALUE]", dict_tradeAlertID[alertID].Trades.ToString());
								// With postfix "4" the dialog itself is kept on top. Otherwise the
								// main window is shown and activated before the modal dialog
								// opens.
								if (MainContent.MainWindowPostfix == "4")
								{
									dialogAlert.Topmost = true;
								}
								else
								{
									Prop.MainWindow.Show();
									Prop.MainWindow.Activate();
								}
								// ShowDialog blocks, so Show does not return until the user closes
								// the dialog.
								dialogAlert.ShowDialog();
								break;
							// Follows the same flow as TradeAlert_TradesAlert, but uses dialog
							// type 47, the page's block setting and the APPM.k992.1 resource for
							// repeats.
							case "TradeAlert_TradesBlock":
								if (Common.version_type == Common.VersionType.TW && page.ShowSetting_TradeAlertTradesBlock != "1")
								{
									break;
								}
								string strAccBlock = dict_tradeAlertID[alertID].Account;
								strAccBlock = strAccBlock.Replace("ALL", "");
								foreach (Window win in DialogWindow.list_all_dialogWindow)
								{
									if (win is DialogWindow && win.IsLoaded && ((DialogWindow)win).m_type == 47 && ((DialogWindow)win).broker_acc == strAccBlock)
									{
										((DialogWindow)win).count++;
										((DialogWindow)win).text3.Text = I4Framework.Func.GetResource("APPM.k992.1", "").ToString().Replace("[ACCOUNT]", strAccBlock).Replace("[VALUE]", dict_tradeAlertID[alertID].Trades.ToString()).Replace("[COUNT]", (((DialogWindow)win).count + 1).ToString());
										((DialogWindow)win).Topmost = false;
										((DialogWindow)win).Topmost = true;
										((DialogWindow)win).Activate();
										return;
									}
								}
								DialogWindow dialogBlock = new DialogWindow(47, true, "", strAccBlock);
								try
								{
									if (Application.Current.MainWindow.IsLoaded)
									{
										dialogBlock.Owner = Application.Current.MainWindow;
									}
									if (MainContent.MainWindowPostfix == "4")
									{
										dialogBlock.WindowStartupLocation = WindowStartupLocation.CenterScreen;
									}
								}
								catch (Exception ex1)
								{
									dialogBlock.WindowStartupLocation = WindowStartupLocation.CenterScreen;
									dialogBlock.ShowInTaskbar = true;
									dialogBlock.Title = I4Framework.Func.GetResource("App.LoginWindowTitle", I4Framework.Func.GetResource("App.Name", "").ToString()).ToString() + I4Framework.Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture).ToString();
								}
								dialogBlock.text3.Text = dialogBlock.text3.Text.Replace("[ACCOUNT]", strAccBlock).Replace("[VALUE]", dict_tradeAlertID[alertID].Trades.ToString());
								if (MainContent.MainWindowPostfix == "4")
								{
									dialogBlock.Topmost = true;
								}
								else
								{
									Prop.MainWindow.Show();
									Prop.MainWindow.Activate();
								}
								dialogBlock.ShowDialog();
								break;
							// Goes to the system tray with no version check. [VALUE] is the
							// entry's Interval.
							case "TradeAlert_Interval":
								string strAccInterval = dict_tradeAlertID[alertID].Account;
								strAccInterval = strAccInterval.Replace("ALL", "");
								string strMessageInterval = I4Framework.Func.GetResource("APPM.k990", "").ToString();
								strMessageInterval = strMessageInterval.Replace("[ACCOUNT]", strAccInterval).Replace("[VALUE]", dict_tradeAlertID[alertID].Interval.ToString());
								MainContent.self.ShowSystemTrayMessage(Common.login_window_title, strMessageInterval, "");
								break;
							case "TradeAlert_Frequency":
								string strFrequency = dict_tradeAlertID[alertID].Frequency;
								// Only the part before the first '/' is shown, so "5/1" gives "5".
								// A value with no '/' is used whole.
								strFrequency = strFrequency.Split('/')[0];
								string strAccFrequency = dict_tradeAlertID[alertID].Account;
								strAccFrequency = strAccFrequency.Replace("ALL", "");
								string strMessage = I4Framework.Func.GetResource("APPM.k996", "").ToString();
								strMessage = strMessage.Replace("[ACCOUNT]", strAccFrequency).Replace("[ACCOUNT]", strAccFrequency).Replace("[VALUE]", strFrequency); ;
								MainContent.self.ShowSystemTrayMessage(Common.login_window_title, strMessage, "");
								break;
							// Always opens a new type-71 dialog, without reusing an open one, and
							// fills only [ACCOUNT].
							case "TradeAlert_MaxQty":
								if (Common.version_type == Common.VersionType.TW && page.ShowSetting_TradeAlertMaxQty != "1")
								{
									break;
								}
								DialogWindow dialogMaxQty = new DialogWindow(71, true, "", "");
								try
								{
									if (Application.Current.MainWindow.IsLoaded)
									{
										dialogMaxQty.Owner = Application.Current.MainWindow;
									}
									if (MainContent.MainWindowPostfix == "4")
									{
										dialogMaxQty.WindowStartupLocation = WindowStartupLocation.CenterScreen;
									}
								}
								catch (Exception ex1)
								{
									dialogMaxQty.WindowStartupLocation = WindowStartupLocation.CenterScreen;
									dialogMaxQty.ShowInTaskbar = true;
									dialogMaxQty.Title = I4Framework.Func.GetResource("App.LoginWindowTitle", I4Framework.Func.GetResource("App.Name", "").ToString()).ToString() + I4Framework.Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture).ToString();
								}
								string strAccMaxQty = dict_tradeAlertID[alertID].Account;
								strAccMaxQty = strAccMaxQty.Replace("ALL", "");
								dialogMaxQty.text3.Text = dialogMaxQty.text3.Text.Replace("[ACCOUNT]", strAccMaxQty);
								if (MainContent.MainWindowPostfix == "4")
								{
									dialogMaxQty.Topmost = true;
								}
								else
								{
									Prop.MainWindow.Show();
									Prop.MainWindow.Activate();
								}
								dialogMaxQty.ShowDialog();
								break;
							case "TradeAlert_OCInterval":
								// Never shown in the TW version.
								if (Common.version_type == Common.VersionType.TW)
								{
									break;
								}
								string strAccOCInterval = dict_tradeAlertID[alertID].Account;
								strAccOCInterval = strAccOCInterval.Replace("ALL", "");
								string strOCInterval = "";
								// OCInterval comes from the optional JSON in Extend. A missing
								// key, unparsable JSON or JSON that is not an object leaves it
								// empty, because the exception is swallowed and the message is
								// still sent.
								if (dict_tradeAlertID[alertID].Extend != null && dict_tradeAlertID[alertID].Extend != "")
								{
									try
									{
										JObject jobj = JsonConvert.DeserializeObject(dict_tradeAlertID[alertID].Extend) as JObject;
										if (jobj["OCInterval"] != null)
										{
											strOCInterval = jobj["OCInterval"].ToString();
										}
									}
									catch (Exception ex1)
									{

									}
								}
								string strOCIntervalMessage = I4Framework.Func.GetResource("APPM.k99039", "").ToString();
								strOCIntervalMessage = strOCIntervalMessage.Replace("[ACCOUNT]", strAccOCInterval);
								strOCIntervalMessage = strOCIntervalMessage.Replace("[VALUE]", strOCInterval);
								MainContent.self.ShowSystemTrayMessage(Common.login_window_title, strOCIntervalMessage, "");
								break;
							case "TradeAlert_PlaceCount":
								if (Common.version_type == Common.VersionType.TW)
								{
									break;
								}
								string strAccPlaceCount = dict_tradeAlertID[alertID].Account;
								strAccPlaceCount = strAccPlaceCount.Replace("ALL", "");
								string strPlaceCount = "";
								// Stays "1" when Extend or its PlaceInterval key is absent.
								string strPlaceInterval = "1";
								if (dict_tradeAlertID[alertID].Extend != null && dict_tradeAlertID[alertID].Extend != "")
								{
									try
									{
										JObject jobj = JsonConvert.DeserializeObject(dict_tradeAlertID[alertID].Extend) as JObject;
										if (jobj["PlaceCount"] != null)
										{
											strPlaceCount = jobj["PlaceCount"].ToString();
										}
										if (jobj["PlaceInterval"] != null)
										{
											strPlaceInterval = jobj["PlaceInterval"].ToString();
											int nPlaceInterval = 0;
											int.TryParse(strPlaceInterval, out nPlaceInterval);
											// The value is integer-divided by 1000 with a floor of
											// 1: "2500" gives 2, and "999" gives 0, which becomes
											// 1. Non-numeric text parses to 0 and also becomes 1.
											nPlaceInterval /= 1000;
											if (nPlaceInterval <= 0)
											{
												nPlaceInterval = 1;
											}
											strPlaceInterval = nPlaceInterval.ToString();
										}
									}
									catch (Exception ex1)
									{

									}
								}
								string strPlaceCountMessage = I4Framework.Func.GetResource("APPM.k99038", "").ToString();
								strPlaceCountMessage = strPlaceCountMessage.Replace("[ACCOUNT]", strAccPlaceCount);
								// [VALUE] is replaced before [VALUE2]. This order works because
								// "[VALUE2]" does not contain "[VALUE]", so the second placeholder
								// survives the first Replace.
								strPlaceCountMessage = strPlaceCountMessage.Replace("[VALUE]", strPlaceCount).Replace("[VALUE2]", strPlaceInterval);
								MainContent.self.ShowSystemTrayMessage(Common.login_window_title, strPlaceCountMessage, "");
								break;
							// Uses the same parsing and floor as TradeAlert_PlaceCount, with the
							// CancelCount and CancelInterval keys and the APPM.k99062 resource.
							case "TradeAlert_CancelCount":
								if (Common.version_type == Common.VersionType.TW)
								{
									break;
								}
								string strAccCancelCount = dict_tradeAlertID[alertID].Account;
								strAccCancelCount = strAccCancelCount.Replace("ALL", "");
								string strCancelCount = "";
								string strCancelInterval = "1";
								if (dict_tradeAlertID[alertID].Extend != null && dict_tradeAlertID[alertID].Extend != "")
								{
									try
									{
										JObject jobj = JsonConvert.DeserializeObject(dict_tradeAlertID[alertID].Extend) as JObject;
										if (jobj["CancelCount"] != null)
										{
											strCancelCount = jobj["CancelCount"].ToString();
										}
										if (jobj["CancelInterval"] != null)
										{
											strCancelInterval = jobj["CancelInterval"].ToString();
											int nCancelInterval = 0;
											int.TryParse(strCancelInterval, out nCancelInterval);
											nCancelInterval /= 1000;
											if (nCancelInterval <= 0)
											{
												nCancelInterval = 1;
											}
											strCancelInterval = nCancelInterval.ToString();
										}
									}
									catch (Exception ex1)
									{

									}
								}
								string strCancelCountMessage = I4Framework.Func.GetResource("APPM.k99062", "").ToString();
								strCancelCountMessage = strCancelCountMessage.Replace("[ACCOUNT]", strAccCancelCount);
								strCancelCountMessage = strCancelCountMessage.Replace("[VALUE]", strCancelCount).Replace("[VALUE2]", strCancelInterval);
								MainContent.self.ShowSystemTrayMessage(Common.login_window_title, strCancelCountMessage, "");
								break;
						}
					}
					else if (dict_orderSecurityID.ContainsKey(alertID))
					{
						switch (dict_orderSecurityID[alertID].UserKey)
						{
							case "TradeAlert_OpenLimit":
								if (Common.version_type == Common.VersionType.TW && page.ShowSetting_TradeAlertOpenLimit != "1")
								{
									break;
								}
								// Always opens a new type-44 dialog with [VALUE] set to OpenLimit,
								// using the same owner, placement and topmost handling as the
								// trade alerts.
								DialogWindow dialogAlert = new DialogWindow(44, true, "", "");
								try
								{
									if (Application.Current.MainWindow.IsLoaded)
									{
										dialogAlert.Owner = Application.Current.MainWindow;
									}
									if (MainContent.MainWindowPostfix == "4")
									{
										dialogAlert.WindowStartupLocation = WindowStartupLocation.CenterScreen;
									}
								}
								catch (Exception ex1)
								{
									dialogAlert.WindowStartupLocation = WindowStartupLocation.CenterScreen;
									dialogAlert.ShowInTaskbar = true;
									dialogAlert.Title = I4Framework.Func.GetResource("App.LoginWindowTitle", I4Framework.Func.GetResource("App.Name", "").ToString()).ToString() + I4Framework.Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture).ToString();
								}
								string strAccAlert = dict_orderSecurityID[alertID].Account;
								strAccAlert = strAccAlert.Replace("ALL", "");
								dialogAlert.text3.Text = dialogAlert.text3.Text.Replace("[ACCOUNT]", strAccAlert).Replace("[VALUE]", dict_orderSecurityID[alertID].OpenLimit.ToString());
								if (MainContent.MainWindowPostfix == "4")
								{
									dialogAlert.Topmost = true;
								}
								else
								{
									Prop.MainWindow.Show();
									Prop.MainWindow.Activate();
								}
								dialogAlert.ShowDialog();
								break;
							case "TradeAlert_OcDelayTime":
								// This key is recognised but produces no notice.
								break;
						}
					}
				}
				catch (Exception ex)
				{
					// Any failure not caught inside a case ends Show without a notice and is
					// logged, with its message and stack trace, under the page.
					I4Framework.Func.SystemLogger(LogStatus.error, page, ex.Message + System.Environment.NewLine + ex.StackTrace);
				}
			}
		}
	}
}
