/*
 * Runs a quote window's category picker: a combo box of top-level symbol classifications and a
 * tree whose deeper levels are loaded on demand from QuoteAPI.GetSymbolClassifications. Each
 * node's Tag is the comma-joined path of codes that is passed back as the query arguments, and
 * each reply is a '|'-separated list of "code,name" entries. When a level answers with
 * "TC."-prefixed symbols, the list goes to UserControl1.SubList; a Call/Put answer is forwarded as
 * a QuoteMoniterMessage. The last chosen path is kept in the DefaultClassID app property and in
 * dict_classID, and after each rebuild it is restored level by level: selecting a node raises
 * treeView_SelectedItemChanged, which loads that node's children and queues the next selection.
 * Trade-API position updates for permitted accounts are summed per symbol into static dictionaries
 * and announced with a TradeAPI_Update message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Windows;
using System.Threading;
using TCoreAPI;
using I4Framework;
using static I4Framework.Define;
using System.Diagnostics;
using CommonControl;

namespace Quote
{
	public partial class GroupList : INotifyPropertyChanged
	{
		/// <summary>
		/// Only GetGroupList and GetNoDefaultShow test this for null; in the other methods a null
		/// value throws, and that method's catch logs the exception.
		/// </summary>
		GarviRex.LormeLinAPIEx QuoteAPI;
		TCTradeWrapperAPILib.CTCTradeAPIEx TradeAPI;

		/// <summary>
		/// Stays true until the first combo-box selection that starts a rebuild; while it is true,
		/// a classification update calls GetSymbolClassification without re-reading
		/// DefaultSymbolClassType.
		/// </summary>
		bool isFirst = true;
		bool isFirstTime = true;
		Stopwatch sw = new Stopwatch();
		/// <summary>
		/// While this is true, combo selections are not written back to the DefaultSymbolClassType
		/// and DefaultClassID app properties. Each later classification update sets it again, so
		/// the selection made while the combo box is refilled does not overwrite the saved choice.
		/// </summary>
		bool IsFirstDC = true;

		string defaultClassID = "";
		string targetSymbol = "";
		List<string> list_class = new List<string>();
		/// <summary>
		/// Maps the combo box's displayed text (m_classID) to the path last opened under that
		/// category in GetChildItem, so that path can be reselected when the category is shown
		/// again.
		/// </summary>
		Dictionary<string, string> dict_classID = new Dictionary<string, string>();

		string DefaultSymbolClassType = "";

		string m_classification = "";
		/// <summary>
		/// Empty on first entry, which makes SelectLastSymbol fall back to the saved
		/// DefaultClassID. The TryGetValue calls on dict_classID overwrite it and leave it null
		/// when the category has no entry.
		/// </summary>
		string m_key = "";
		string m_classID = "";
		List<TreeViewItem> treeViewItemList = new List<TreeViewItem>();
		/// <summary>
		/// Scratch totals rebuilt on every Calculate_Pos call before being copied into the static
		/// dictionaries below.
		/// </summary>
		Dictionary<String, Int32> positionqty = new Dictionary<string, int>();

		List<string> AccountList = new List<string>(); //允許勾選的account

		/// <summary>
		/// Static per-symbol totals that other controls can read. Calculate_Pos swaps in a new
		/// dictionary rather than editing the existing one.
		/// </summary>
		public static Dictionary<String, Int32> PQty = new Dictionary<String, Int32>();
		public static Dictionary<String, Int32> rQtyBuy = new Dictionary<String, Int32>();//買
		public static Dictionary<String, Int32> rQtySell = new Dictionary<String, Int32>();//賣

		/// <summary>
		/// Entries are matched by their Account string, which for a new entry is filled in only
		/// when its first position row is read.
		/// </summary>
		List<PositionData> pdlist = new List<PositionData>(); //每個account 一個 data

		string SymbolClassificationsSetting = "";

		Dictionary<string, int> ReportLeavesQtyBuy = new Dictionary<string, int>();
		Dictionary<string, int> ReportLeavesQtySell = new Dictionary<string, int>();
		/// <summary>
		/// Holds the most recently constructed instance.
		/// </summary>
		public static GroupList self = null;

		DataView _rootNodes;
		Grid borderGrid;

		public DataView RootNodes
		{
			get
			{
				return _rootNodes;
			}
		}

		/// <summary>
		/// Reads the classification filter and the saved default path. The first comma part of
		/// DefaultClassID becomes the initial combo-box choice.
		/// </summary>
		public GroupList()
		{
			InitializeComponent();
			self = this;

			this.AllowDrop = false;
			// 合約類別
			SymbolClassificationsSetting = Func.GetAppCommonDefaultProperty("SymbolClassifications", "").ToString();
			defaultClassID = Func.GetAppProperty("DefaultClassID", "").ToString();
			if (defaultClassID != "")
			{
				string[] sary = defaultClassID.Split(',');
				// For example, a saved path "A,b,c" makes "A" the preferred top-level code.
				DefaultSymbolClassType = sary[0];
			}

			comboBox.SelectionChanged += comboBox_SelectionChanged;
			// Both groups are handled in OnFrameworkMessageEx.
			Func.RegisterMessage(this, "QuoteCustomChangeSymbol", false);
			Func.RegisterMessage(this, "SearchedSymbol", false);
		}

		/// <summary>
		/// Handles a classification update. On the first update it keeps the constructor's
		/// DefaultSymbolClassType and clears m_key, so SelectLastSymbol restores from
		/// DefaultClassID. On later updates it re-reads the type and sets IsFirstDC again.
		/// </summary>
		private void QuoteAPI_OnSymbolClassificationsUpdate()
		{
			Func.SystemLogger(LogStatus.INFO, this, "[QuoteAPI_OnSymbolClassificationsUpdate]");
				
			if (isFirst == true)
			{
				GetSymbolClassification(null, false);
				m_key = "";
			}
			else
			{
				GetSymbolClassification(null);
				IsFirstDC = true;
			}
		}

		/// <summary>
		/// Records the chosen category, rebuilds the tree on a worker thread and switches which
		/// quote panel is visible.
		/// </summary>
		private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				ComboBoxItem item = comboBox.SelectedItem as ComboBoxItem;
				if (item == null)
				{
					return;
				}
				// Content is the visible name and the dict_classID key; Tag is the code used as
				// the first query argument.
				m_classID = item.Content.ToString();
				m_classification = item.Tag.ToString();
				if (!IsFirstDC)
				{
					Func.SetAppProperty("DefaultSymbolClassType", item.Tag.ToString(), false, null);
					Func.SetAppProperty("DefaultClassID", item.Tag.ToString(), false, null);
				}
			
				// 此不能省, 會遺漏更新的state
				if (!(isFirst == true && IsFirstDC == false))
				{
					isFirst = false;
					IsFirstDC = false;

					Thread t = new Thread(new ThreadStart(() =>
						{
							GetGroupList();
						}));
					t.SetApartmentState(ApartmentState.MTA);
					t.Start();
				}

				// For a classification containing "OPT", the "u1" panel is hidden and emptied
				// through SubList, and the "tq" panel is shown instead; otherwise the reverse.
				if (m_classification.Contains("OPT"))
				{
					(Prop.MainPage.FindName("u1") as UserControl).Visibility = System.Windows.Visibility.Hidden;
					UserControl1.self.SubList(new List<string>(), "", true, "");
					(Prop.MainPage.FindName("tq") as UserControl).Visibility = System.Windows.Visibility.Visible;
				}
				else
				{
					(Prop.MainPage.FindName("u1") as UserControl).Visibility = System.Windows.Visibility.Visible;
					(Prop.MainPage.FindName("tq") as UserControl).Visibility = System.Windows.Visibility.Hidden;
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// The control is its own binding source, which exposes the color properties.
			this.DataContext = this;
			// The Dark theme writes the static color fields directly, which raises no
			// PropertyChanged.
			if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
			{
				textcolor = "White";
				selectfcolor = "#FF0044BB";
				cornerfcolor = "FF646464";
				selectbcolor = "#FF0044BB";
				cornerbcolor = "FF646464";
			}
			Func.SendMessage(this, MessageType.CONTROL_CALL, "", "QuoteMoniterMessage");

			// TradeAPIInit starts only while TradeAPI is unset, so loading the control again does
			// not start it twice.
			new Thread(new ThreadStart(TradeService)).Start();
			if(TradeAPI == null)
				new Thread(new ThreadStart(TradeAPIInit)).Start();
		}

		/// <summary>
		/// Handles account-data pushes from the trade API. Type 1 rebuilds the permitted account
		/// list and type 7 refreshes one account's positions; every other type is ignored.
		/// </summary>
		void TradeAPI_OnAccountUpdate(int dataType, string AccMask, int itemCount)
		{
			try
			{
				switch (dataType)
				{
					case 1: //TC_ACCOUNT_DATA_TYPE_ACCOUNT_TOKEN_SUMMARY 帳戶
						lock (AccountList)
						{
							AccountList.Clear();
							for (int i = 0; i < itemCount; i++)
							{
								TCTradeWrapperAPILib.ADIAccount tAccount = new TCTradeWrapperAPILib.ADIAccount();
								TradeAPI.GetAccountData(dataType, i, "", tAccount);
								// Uses the "BrokerID-Account" form that PositionData.Account also
								// uses, so Calculate_Pos can match the two.
								AccountList.Add(tAccount.BrokerID + "-" + tAccount.Account);
							}
						}
						break;

					case 7: // POSITION
						bool finded = false;
						Func.SystemLogger(LogStatus.INFO, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " +
							".............ACCOUNT_DATA_TYPE_REALTIME_POSITION " +
							"itemCount=" + itemCount +
							" AccMash=" + AccMask);

						// An empty mask cannot be matched to an account, so the push is dropped.
						if (AccMask == "")
							return;
						try
						{
							// Starts at Count so that, when no entry matches, it equals the index
							// of the entry appended below. For example, with two entries and an
							// unknown mask, pdidx is 2 and the new entry lands at index 2.
							int pdidx = pdlist.Count;

							lock (pdlist)
							{
								for (int i = 0; i < pdlist.Count; i++)
								{
									if (pdlist[i].Account == AccMask)
									{
										pdidx = i;
										finded = true;
										// Clears the net quantities before reloading, so symbols
										// missing from this push drop out of the totals.
										pdlist[pdidx].dic_symbolqty.Clear();
										break;
									}
								}
							}
							

							if (finded == false)
							{
								PositionData pd = new PositionData();

								lock (pdlist)
								{
									pdlist.Add(pd);
								}

							}

							for (int i = 0; i < itemCount; i++)
							{
								TCTradeWrapperAPILib.ADIPosition tAccountPosition = new TCTradeWrapperAPILib.ADIPosition();

								TradeAPI.GetAccountData(dataType, i, AccMask, tAccountPosition);

								lock (pdlist)
								{ 
									pdlist[pdidx].Account = tAccountPosition.BrokerID + "-" + tAccountPosition.Account;
									// Stores the net filled position; for example, long 5 and
									// short 2 store 3. The working long and short quantities go
									// into the two dictionaries below.
									pdlist[pdidx].dic_symbolqty[tAccountPosition.Symbol] = (tAccountPosition.SumLongQty - tAccountPosition.SumShortQty);// 成交部位數量
									pdlist[pdidx].dic_symbolbuy[tAccountPosition.Symbol] = tAccountPosition.WorkingLong;
									pdlist[pdidx].dic_symbolsell[tAccountPosition.Symbol] = tAccountPosition.WorkingShort;
								}
							}

							Calculate_Pos();

						}
						catch (Exception ex)
						{
							Func.SystemLogger(LogStatus.ERROR, this, "(" + Thread.CurrentThread.ManagedThreadId + ") "
								+ ex.Message + Environment.NewLine + ex.StackTrace);
						}
						break;
					default:
						break;
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Sums net, working-buy and working-sell quantities per symbol over accounts listed in
		/// AccountList, then publishes copies. For example, if account A holds 3 of X and account B
		/// holds -1 of X, PQty[X] is 2.
		/// </summary>
		private void Calculate_Pos()
		{
			try
			{
				ReportLeavesQtyBuy.Clear();
				ReportLeavesQtySell.Clear();
				positionqty.Clear();

				for (int i = 0; i < pdlist.Count; i++)
				{
					// Accounts absent from AccountList are skipped, so no totals appear before a
					// type-1 account push has arrived.
					if (AccountList.Contains(pdlist[i].Account))
					{
						lock (pdlist)
						{

							foreach (var item in pdlist[i].dic_symbolqty)
							{
								if (positionqty.ContainsKey(item.Key))
								{
									positionqty[item.Key] = positionqty[item.Key] + item.Value;
								}
								else
								{
									positionqty[item.Key] = item.Value;
								}
							}

							foreach (var item in pdlist[i].dic_symbolbuy)
							{
								if (ReportLeavesQtyBuy.ContainsKey(item.Key))
								{
									ReportLeavesQtyBuy[item.Key] = ReportLeavesQtyBuy[item.Key] + item.Value;
								}
								else
								{
									ReportLeavesQtyBuy[item.Key] = item.Value;
								}
							}

							foreach (var item in pdlist[i].dic_symbolsell)
							{
								if (ReportLeavesQtySell.ContainsKey(item.Key))
								{
									ReportLeavesQtySell[item.Key] = ReportLeavesQtySell[item.Key] + item.Value;
								}
								else
								{
									ReportLeavesQtySell[item.Key] = item.Value;
								}
							}
						}
					}
				}

				lock (PQty)
				{
					PQty = new Dictionary<String, Int32>(positionqty);
				}

				lock (rQtyBuy)
				{
					rQtyBuy = new Dictionary<String, Int32>(ReportLeavesQtyBuy);
				}

				lock (rQtySell)
				{
					rQtySell = new Dictionary<String, Int32>(ReportLeavesQtySell);
				}

				// Announces the new totals to listeners of TradeAPI_Update.
				Func.SendMessage(this, MessageType.CONTROL_CALL, null, "TradeAPI_Update");
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}
		/// <summary>
		/// Double-clicking the border toggles the main window between normal and maximized.
		/// </summary>
		private void borderGrid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.ClickCount == 2)
			{
				if (Application.Current.MainWindow.WindowState == WindowState.Normal)
				{
					Application.Current.MainWindow.WindowState = WindowState.Maximized;
				}
				else if (Application.Current.MainWindow.WindowState == WindowState.Maximized)
				{
					Application.Current.MainWindow.WindowState = WindowState.Normal;
				}
			}
		}

		/// <summary>
		/// Loads the children of a tree node from its Tag path and returns false when the query
		/// comes back empty or throws. A node whose first child has an empty Tag holds only a
		/// placeholder, which is cleared before loading. A first child with a non-empty Tag means
		/// the children are already loaded, so nothing is fetched again.
		/// </summary>
		private bool GetChildItem(TreeViewItem tvItem)
		{
			bool ret = true;
			try
			{
				if ((tvItem != null) && (tvItem.Tag != null))
				{
					string itemID = tvItem.Tag.ToString();
					// Every node the user reaches is saved as the default path, even before its
					// children load.
					Func.SetAppProperty("DefaultClassID", itemID, false, null);
					// sub의 sub의 data나 child를 load했을 경우 다시 load하지 않기 위해
					bool canLoad = true;
					if (tvItem.Items.Count > 0)
					{
						if ((tvItem.Items[0] as TreeViewItem).Tag.ToString() != "")
						{
							canLoad = false;
						}
						else
						{
							tvItem.Items.Clear();
						}
					}

					if (itemID != null && itemID != "")
					{
						if (canLoad)
						{
							// Each comma part of the path fills one query level, up to five.
							string[] itemIDs = itemID.Split(',');
							string s = "";
							string s2 = "";
							string s3 = "";
							string s4 = "";
							string s5 = "";
							if (itemIDs.Length <= 1)
							{
								s = itemIDs[0];
							}
							else if (itemIDs.Length <= 2)
							{
								s = itemIDs[0];
								s2 = itemIDs[1];
							}
							else if (itemIDs.Length <= 3)
							{
								s = itemIDs[0];
								s2 = itemIDs[1];
								s3 = itemIDs[2];
							}
							else if (itemIDs.Length <= 4)
							{
								s = itemIDs[0];
								s2 = itemIDs[1];
								s3 = itemIDs[2];
								s4 = itemIDs[3];
							}
							else if (itemIDs.Length <= 5)
							{
								s = itemIDs[0];
								s2 = itemIDs[1];
								s3 = itemIDs[2];
								s4 = itemIDs[3];
								s5 = itemIDs[4];
								// A five-part path is final: it is saved as m_key and
								// DefaultClassID, and no child nodes are built for it.
								m_key = itemID;
								Func.SetAppProperty("DefaultClassID", itemID, false, null);
								string[] sary = QuoteAPI.GetSymbolClassifications(s, s2, s3, s4, s5).Split('|');
								List<string> useless = new List<string>();
								for (int i = 0; i < sary.Length; i++)
								{
									useless.Add(sary[i]);
								}
								return ret;
							}
							string str = QuoteAPI.GetSymbolClassifications(s, s2, s3, s4, s5);
							// Returning false here stops treeView_SelectedItemChanged from calling
							// SelectLastSymbol.
							if (str == "")
							{
								Func.SystemLogger(LogStatus.INFO, this, "[GetChildItem] 取得的分類表為空 GetSymbolClassifications(" + s + "," + s2 + "," + s3 + "," + s4 + "," + s5 + ") -> " + str + ",id=" + itemID);
								return false;
							}
							else
							{
								#region 判斷是否為個股or期貨or選擇權
								// @"TC.F.TWF.TXO/202106-2020-07-06.W3|
								// TC.F.TWF.TXO/202106-2020-07-13.W4|
								// TC.F.TWF.TXO/202106-2020-07-20.W5|
								// TC.F.TWF.TXO/202106-2020-07-27.W2";
								if (str.StartsWith("TC."))
								{
									// Records this path as the category's last opened one. When
									// the key is missing, TryGetValue sets m_key to null and the
									// path is added instead.
									if (dict_classID.TryGetValue(m_classID, out m_key) == true)
									{
										m_key = itemID;
										dict_classID[m_classID] = m_key;
									}
									else
									{
										dict_classID.Add(m_classID, itemID);
									}

									Func.SetAppProperty("DefaultClassID", itemID, false, null);
									string[] sary = str.Split('|');
									List<string> useless = new List<string>();
									for (int i = 0; i < sary.Length; i++)
									{
										useless.Add(sary[i]);
									}
									// targetSymbol is used once: it is passed to SubList with this
									// list and then cleared.
									if (targetSymbol != "")
									{
										if (UserControl1.self != null)
										{
											Category = s3;
											UserControl1.self.SubList(useless, s3, true, targetSymbol);
										}
										targetSymbol = "";
									}
									else
									{
										if (UserControl1.self != null)
										{
											Category = s3;
											UserControl1.self.SubList(useless, s3, true, "");
										}
									}
									return ret;
								}
								else if (str == "Call,C|Put,P" || str == "Call,Call|Put,Put")
								{
									//選擇權PUT,CALL各自不同的comboboxItem下的ID皆是Call or Put
									if (dict_classID.TryGetValue(m_classID, out m_key) == true)
									{
										m_key = itemID;
										dict_classID[m_classID] = m_key;
									}
									else
									{
										dict_classID.Add(m_classID, itemID);
									}
									// Both sides of a Call/Put level map to the same IDs, so the
									// saved path always ends in "Call", and that path is sent as a
									// QuoteMoniterMessage.
									string newstring = s + "," + s2 + "," + s3 + "," + s4 + "," + "Call";
									Func.SetAppProperty("DefaultClassID", newstring, false, null);
									Func.SendMessage(this, MessageType.CONTROL_CALL, newstring, "QuoteMoniterMessage");
									string[] sary = QuoteAPI.GetSymbolClassifications(s, s2, s3, s4, s5).Split('|');
									List<string> useless = new List<string>();
									for (int i = 0; i < sary.Length; i++)
									{
										useless.Add(sary[i]);
									}
									return ret;
								}
								#endregion

								#region 正常載入treeview層,並將產生的tag值傳到下一層判別
								// Builds one child per entry. For example, the path "X,Y" with the
								// reply "a,Name A|b,Name B" yields the children "X,Y,a" and
								// "X,Y,b", headed "Name A" and "Name B".
								string[] s6ary = str.Split('|');
								for (int i = 0; i < s6ary.Length; i++)
								{
									try
									{
										string[] ss = s6ary[i].Split(',');
										string ss2 = ss[0];
										string ss3 = ss[1];
										TreeViewItem j = new TreeViewItem();
										string str6 = "";
										if(s != "")
										{
											str6 += s;
										}
										if(s2 != "")
										{
											str6 += "," + s2;
										}
										if(s3 != "")
										{
											str6 += "," + s3;
										}
										if(s4 != "")
										{
											str6 += "," + s4;
										}
										if(s5 != "")
										{
											str6 += "," + s5;
										}
										str6 += "," + ss2;
										
										j.Tag = str6;
										j.Header = ss3;

										//selectionChanged時的展開條件
										//期貨選擇權ComboBoxItem下的treeitem搜尋的tag格式
										//OP:TC.*.TWO.OP,200611,TX8,*,"Call"/"Put"
										//一層
										//產品別
										//二層
										//期貨選擇權類別
										//三層
										//契約月份到期別
										//四層
										//履約價格
										//五層
										//PUT / CALL
										//FU:
										//TC.*.TWF.FT,200611,MTX,*
										//一層
										//產品別
										//二層
										//期貨now/next/quarter
										//三層
										//期貨類別
										//四層
										//月份
										int t = 0;
										// Under a path containing "option", a child whose code is
										// not an integer gets an empty placeholder, so it shows an
										// expander and loads later through this method.
										if(str6.ToLower().Contains("option"))
										{
											if(int.TryParse(ss2, out t) == false)
											{
												TreeViewItem newitem = new TreeViewItem();
												newitem.Tag = "";
												newitem.Header = "";
												j.Items.Add(newitem);
											}
										}
										tvItem.Items.Add(j);
									}
									catch(Exception e)
									{
										Func.SystemLogger(LogStatus.ERROR, this, s6ary[i]);
										Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
									}
								}
								#endregion
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
				ret = false;
			}
			return ret;
		}

		/// <summary>
		/// Reselects, among the children of tvItem, the one matching a prefix of the saved path. It
		/// is queued at ContextIdle, so it runs after pending Normal-priority dispatcher work. The
		/// new selection raises treeView_SelectedItemChanged, which loads the next level and calls
		/// this again, walking down the path.
		/// </summary>
		private void SelectLastSymbol(TreeViewItem tvItem)
		{
			treeView.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
			{
				try
				{
					//第一次進入時讀取
					if (defaultClassID != "" && m_key == "")
					{
						// On first entry, a child tag equal to the first three, four or five parts
						// of DefaultClassID is selected, tested in that order.
						string[] idary = defaultClassID.Split(',');
						foreach (TreeViewItem item in tvItem.Items)
						{
							if (idary.Length > 2 && idary[0] + "," + idary[1] + "," + idary[2] == item.Tag.ToString())
							{
								item.IsSelected = true;
								item.BringIntoView();
								break;
							}
							else if (idary.Length > 3 && idary[0] + "," + idary[1] + "," + idary[2] + "," + idary[3] == item.Tag.ToString())
							{
								item.IsSelected = true;
								item.BringIntoView();
								break;
							}
							else if (idary.Length > 4 && idary[0] + "," + idary[1] + "," + idary[2] + "," + idary[3] + "," + idary[4] == item.Tag.ToString())
							{
								item.IsSelected = true;
								item.BringIntoView();
								break;
							}
						}
					}
					else
					{
						// Later visits use the path stored for the current category in
						// dict_classID.
						if (dict_classID.TryGetValue(m_classID, out m_key) == true)
						{
							string[] idary = m_key.Split(',');
							foreach (TreeViewItem item in tvItem.Items)
							{
								if (idary.Length > 2 && idary[0] + "," + idary[1] + "," + idary[2] == item.Tag.ToString())
								{
									// Clearing isGetLastSymbol ends the walk after this level. A
									// three-part match keeps walking only when the first code
									// contains "OPT"; a four-part match always stops.
									if (!idary[0].Contains("OPT"))
										isGetLastSymbol = false;
									item.IsSelected = true;
									item.BringIntoView();
									break;
								}
								else if (idary.Length > 3 && idary[0] + "," + idary[1] + "," + idary[2] +"," + idary[3] == item.Tag.ToString())
								{
									isGetLastSymbol = false;
									item.IsSelected = true;
									item.BringIntoView();
									break;
								}
								else if (idary.Length > 4 && idary[0] + "," + idary[1] + "," + idary[2] + "," + idary[3] + "," + idary[4] == item.Tag.ToString())
								{
									item.IsSelected = true;
									item.BringIntoView();
									break;
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					Func.SetAppProperty("SelectClassID", "", false, null);
					Func.SystemLogger(LogStatus.INFO, this, "SelectClassID = " + m_key);
					Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
				}
			}));
		}
 
		/// <summary>
		/// Reset to true at the start of each GetGroupList restore, and cleared by SelectLastSymbol
		/// to stop descending.
		/// </summary>
		private bool isGetLastSymbol = true;
		public static string Category;
		int m_index = 0;
		/// <summary>
		/// A user or programmatic selection loads the node's children, then continues restoring the
		/// saved path while isGetLastSymbol allows it.
		/// </summary>
		private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			try
			{
				TreeViewItem tvItem = treeView.SelectedItem as TreeViewItem;
				if (GetChildItem(tvItem) && isGetLastSymbol == true)
					SelectLastSymbol(tvItem);
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		string lastgetsymbolclassification="";

		/// <summary>
		/// 取得合約類別
		/// </summary>
		private void GetSymbolClassification(object state, bool IsReset = true)
		{
			// Runs on the UI thread at ContextIdle. It refills the combo box from the top-level
			// reply, filtered by SymbolClassificationsSetting, selects the preferred entry and
			// then starts a tree rebuild.
			this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
			{
				try
				{
					string RetClassification = QuoteAPI.GetSymbolClassifications("", "", "", "", "");
					if (IsReset)
					{
						DefaultSymbolClassType = Func.GetAppProperty("DefaultSymbolClassType", "").ToString();
						Func.SystemLogger(LogStatus.INFO, this, "reserdefault");
					}

					Func.SystemLogger(LogStatus.INFO, this, "GetSymbolClassifications return = " + RetClassification);

					bool HasDefault = false;

					if (RetClassification == "")
					{
						return;
					}

					// When the reply is unchanged, the selection handler is detached during the
					// refill, so clearing and reselecting items does not start a second rebuild;
					// it is reattached at the end.
					if (RetClassification == lastgetsymbolclassification)
					{
						comboBox.SelectionChanged -= comboBox_SelectionChanged;
						HasDefault = true;
					}
					lastgetsymbolclassification = RetClassification;

					string[] arys = RetClassification.Split('|');
					int selectSymbol = 0;
					defaultClassID = Func.GetAppProperty("DefaultClassID", "").ToString();
					comboBox.Items.Clear();

					// The setting is a comma list matched against either the code or the name. An
					// empty setting lets every entry through.
					string[] classificationSettingArray = SymbolClassificationsSetting.Split(',');
					List<string> SettingArray = new List<string>();
					for (int i = 0; i < classificationSettingArray.Length; i++)
					{
						SettingArray.Add(classificationSettingArray[i]);
					}
					List<string> EnableArray_forDebug = new List<string>();
					int count_idx = 0;
					for (int anIdx = 0; anIdx < arys.Length; anIdx++)
					{
						string s = arys[anIdx];
						string[] ss = s.Split(',');
						//TC.S.Equity,美股
						//TC.S.HK.HK,港股
						if (s == "")
							continue;
						string item1 = "";
						string item2 = "";
						if (ss.Length > 1)
						{
							//TC.S.HK.HK
							item1 = ss[0];
							//港股
							item2 = ss[1];
						}
						else
						{
							item1 = s;
							item2 = s;
						}

						// For example, with the reply "A1,N1|A2,N2" and the setting "A2", only A2
						// is added, and A1 is recorded as excluded.
						if (!(SettingArray.Contains(item1) || SettingArray.Contains(item2))
							&& SymbolClassificationsSetting != "")
						{
							EnableArray_forDebug.Add(item1);
						}
						else
						{
							bool containItem = false;
							foreach (ComboBoxItem comboBoxItem in comboBox.Items)
							{
								if (comboBoxItem.Name == s)
								{
									containItem = true;
								}
							}

							if (!containItem)
							{
								// The index counts only the items actually added, so it matches
								// the combo box position.
								if (DefaultSymbolClassType == item1 ||
									DefaultSymbolClassType == item2)
								{
									selectSymbol = count_idx;
									m_classification = item1;
								}
								count_idx++;

								ComboBoxItem item = new ComboBoxItem();
								item.Tag = item1;
								item.Content = item2;

								comboBox.Items.Add(item);
							}
						}
					}

					//修正第一次進入時讀config選取類型
					string DefaultSymbolClassType_ = Func.GetAppProperty("DefaultSymbolClassType", "").ToString();
					string DefaultClassID_ = Func.GetAppProperty("DefaultClassID", "").ToString();
					// When the saved type or path names an excluded category, the first item is
					// selected, and its code replaces both saved properties.
					if ((EnableArray_forDebug.Contains(DefaultSymbolClassType_) && DefaultSymbolClassType_ != "") ||
						(EnableArray_forDebug.Contains(DefaultClassID_) && DefaultClassID_ != ""))
					{
						selectSymbol = 0;
						comboBox.SelectedIndex = selectSymbol;
						ComboBoxItem item = comboBox.SelectedItem as ComboBoxItem;

						Func.SetAppProperty("DefaultSymbolClassType", item.Tag.ToString(), false, null);
						Func.SetAppProperty("DefaultClassID", item.Tag.ToString(), false, null);
					}
					else
						comboBox.SelectedIndex = selectSymbol;
					if (HasDefault == true)
					{
						IsFirstDC = false;
						comboBox.SelectionChanged += comboBox_SelectionChanged;
					}

					// A rebuild is started here regardless of what the combo selection did.
					new Thread(new ThreadStart(() =>
                    {
						GetGroupList();
					})).Start();
				}
				catch (Exception ex)
				{
					Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
				}
			}));
		}

		/// <summary>
		/// Tracks the connection status reported with MsgType 2: code 0 marks it disconnected and
		/// code 1 marks it connected.
		/// </summary>
		private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
		{
			if (MsgType == 2)
			{
				if (MsgCode == 0)
				{
					tcoreIsConnected = false;
				}
				else if (MsgCode == 1)
				{
					Func.SystemLogger(LogStatus.INFO, this, "[CONNECT_STATUS_CONNECTED]");
					tcoreIsConnected = true;

					if (isFirstTime == true)
					{
						isFirstTime = false;
					}
				}
			}
		}

		GifImage LoadingIndicator;
		System.Threading.Timer groupListTimer;
		bool tcoreIsConnected = false;
		const int GetGroupListTimeInterval = 3000;

		/// <summary>
		/// Called off the UI thread. It queues Normal-priority work that shows a loading animation,
		/// locks the combo box and rebuilds the first tree level for m_classification, then queues
		/// a ContextIdle restore of the saved selection, which runs after that rebuild.
		/// </summary>
		private void GetGroupList()
		{
			try
			{
				this.Dispatcher.BeginInvoke(
					System.Windows.Threading.DispatcherPriority.Normal,
					new ThreadStart(() =>
					{
						LoadingIndicator = GenerateGif();
						LoadingIndicator.Visibility = System.Windows.Visibility.Visible;
						comboBox.IsEnabled = false;
					})
				);
				list_class.Clear();
				treeViewItemList = new List<TreeViewItem>();
				m_index = 0;
				string firstitem = "";

				this.Dispatcher.BeginInvoke(
					System.Windows.Threading.DispatcherPriority.Normal,
					new ThreadStart(() =>
					{
						try
						{
							// Detached while items are cleared and added, so the rebuild does not
							// trigger child loading; it is reattached below.
							treeView.SelectedItemChanged -= treeView_SelectedItemChanged;
							treeView.Items.Clear();
							if (QuoteAPI != null)
							{
								string s = QuoteAPI.GetSymbolClassifications(m_classification, "", "", "", "");
								Func.SystemLogger(LogStatus.INFO, this, "s = " + s);

								string[] ss = s.Split('|');
								for (int i = 0; i < ss.Length; i++)
								{
									try
									{
										string[] sss1 = ss[i].Split(',');
										string sss1_string = sss1[0];
										string sss2 = sss1[1];
										TreeViewItem j = new TreeViewItem();
										j.Tag = m_classification + "," + sss1_string;
										j.Header = sss2;
										if (string.IsNullOrWhiteSpace(firstitem))
										{
											firstitem = sss1_string;
										}
										TreeViewItem newitem = new TreeViewItem();
										newitem.Tag = "";
										newitem.Header = "";
										// The empty placeholder child makes each top-level node
										// expandable; GetChildItem replaces it on first use.
										j.Items.Add(newitem);
										treeView.Items.Add(j);
									}
									catch (Exception ex)
									{
										Func.SystemLogger(LogStatus.ERROR, this, ss[i]);
										Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
									}
								}
							}

							treeView.SelectedItemChanged += treeView_SelectedItemChanged;

							// Removing the animation also re-enables the combo box.
							if (LoadingIndicator != null)
							{
								LoadingIndicator.Visibility = System.Windows.Visibility.Hidden;
								LoadingIndicator.GifSource = "";
								myGrid.Children.Remove(LoadingIndicator);
								LoadingIndicator = null;
								comboBox.IsEnabled = true;
							}
						}
						catch (Exception ex)
						{
							Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
						}
					})
				);

				defaultClassID = Func.GetAppProperty("DefaultClassID", "").ToString();
				Func.SystemLogger(LogStatus.INFO, this, "DefaultClassID = " + defaultClassID);
				treeView.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
				{
					isGetLastSymbol = true;
					// With no saved path, the current combo code is saved as both the type and the
					// path before restoring.
					if (defaultClassID == "")
					{
						ComboBoxItem comboboxItem = comboBox.SelectedItem as ComboBoxItem;
						if (comboboxItem != null)
						{
							Func.SetAppProperty("DefaultSymbolClassType", comboboxItem.Tag.ToString(), false, null);
							Func.SetAppProperty("DefaultClassID", comboboxItem.Tag.ToString(), false, null);
						}
						defaultClassID = Func.GetAppProperty("DefaultClassID", "").ToString();
					}

					if (defaultClassID != "")
					{
						try
						{
							string[] defaultclassAry = defaultClassID.Split(',');
							// A single-part path is walked down by GetDefaultDetail. A longer one
							// selects the top node matching its first two parts, which starts the
							// SelectLastSymbol cascade.
							if (defaultclassAry.Count() == 1)
							{
								GetDefaultDetail(defaultClassID);
							}
							else
							{
								foreach (TreeViewItem item in treeView.Items)
								{
									if (defaultclassAry.Length > 1 && defaultclassAry[0] + "," + defaultclassAry[1] == item.Tag.ToString())
									{
										item.IsSelected = true;
										item.BringIntoView();
										break;
									}
								}
							}
						}
						catch (Exception ex)
						{
							Func.SystemLogger(LogStatus.ERROR, this, "defaultClassID = " + defaultClassID);
							Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
						}
					}
					else if (dict_classID.TryGetValue(m_classID, out m_key) == true)
					{
						try
						{
							// Uses the category's remembered path when there is no saved default.
							string[] idary = m_key.Split(',');
							foreach (TreeViewItem item in treeView.Items)
							{
								if (idary[0] + "," + idary[1] == item.Tag.ToString())
								{
									item.IsSelected = true;
									item.BringIntoView();
									break;
								}
							}
						}
						catch (Exception ex)
						{
							Func.SystemLogger(LogStatus.ERROR, this, "SelectClassID = " + m_key);
							Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
						}
					}
					else
					{
						GetDefaultDetail(m_classID);
					}
				}));
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}
 

		/// <summary>
		/// Follows the first entry at each level, recursively, until a level answers with symbols
		/// or with Call/Put, then hands the result to TransToQuote. For example, id "A" with the
		/// reply "b,B|c,C" recurses on "A,b". If that returns "Call,C|Put,P", a QuoteMoniterMessage
		/// carrying "A,b,Call" is sent.
		/// </summary>
		private void GetDefaultDetail(string id)
		{
			try
			{
				string[] ary = id.Split(',');
				string s = "";
				string s2 = "";
				string s3 = "";
				string s4 = "";
				string s5 = "";
				string str = "";

				// Paths longer than five parts leave str empty, so the method logs and returns,
				// which bounds the recursion.
				if (ary.Length <= 1)
				{
					s = ary[0];
					str = QuoteAPI.GetSymbolClassifications(s, "", "", "", "");
				}
				else if (ary.Length <= 2)
				{
					s = ary[0];
					s2 = ary[1];
					str = QuoteAPI.GetSymbolClassifications(s, s2, "", "", "");
				}
				else if (ary.Length <= 3)
				{
					s = ary[0];
					s2 = ary[1];
					s3 = ary[2];
					str = QuoteAPI.GetSymbolClassifications(s, s2, s3, "", "");
				}
				else if (ary.Length <= 4)
				{
					s = ary[0];
					s2 = ary[1];
					s3 = ary[2];
					s4 = ary[3];
					str = QuoteAPI.GetSymbolClassifications(s, s2, s3, s4, "");
				}
				else if (ary.Length <= 5)
				{
					s = ary[0];
					s2 = ary[1];
					s3 = ary[2];
					s4 = ary[3];
					s5 = ary[4];
					str = QuoteAPI.GetSymbolClassifications(s, s2, s3, s4, s5);
				}
				if (str == "")
				{
					Func.SystemLogger(LogStatus.INFO, this, "[GetChildItem] 取得的分類表為空 GetSymbolClassifications(" + s + "," + s2 + "," + s3 + "," + s4 + "," + s5 + ") -> " + str);
					return;
				}

				string[] defaultArr = str.Split('|');

				if (defaultArr.Count() > 0)
				{
					string[] final = defaultArr[0].Split(',');

					if (str.StartsWith("TC.") || str == "Call,C|Put,P")
					{
						TransToQuote(str, id + "," + final[0]);
					}
					else
					{
						GetDefaultDetail(id + "," + final[0]);
					}
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.ERROR, this, "ClassID = " + id);
				Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Descends from m_classification and firstitem along the first entries, at most three
		/// levels, and passes any symbol list or Call/Put path to TransToQuote.
		/// </summary>
		private void GetNoDefaultShow(string firstitem)
		{
			try
			{
				string s = "";
				string s2 = "";
				string str = "";

				if (QuoteAPI != null)
				{
					string classification = QuoteAPI.GetSymbolClassifications(m_classification, firstitem, "", "", "");
					if (classification == "")
					{
						Func.SystemLogger(LogStatus.INFO, this, "[GetChildItem] 取得的分類表為空 GetSymbolClassifications(" + m_classification + "," + firstitem + ") -> " + classification);
						return;
					}

					string[] defaultArr = classification.Split('|');

					if (defaultArr.Count() > 0)
					{
						s = defaultArr[0].Split(',')[0];
						str = QuoteAPI.GetSymbolClassifications(m_classification, firstitem, s, "", "");
						string[] final = str.Split('|');

						if (final.Count() > 0)
						{
							//有商品代號TC.T2.Equity.HK.68确耀-KY 确耀

							if (str.StartsWith("TC.") || str == "Call,C|Put,P")
							{
								TransToQuote(str, s);
							}
							else
							{
								s2 = final[0].Split(',')[0];
								string strdd = QuoteAPI.GetSymbolClassifications(m_classification, firstitem, s, s2, "");
								string[] aa = strdd.Split('|');
								//期貨選擇權PUT,CALL各自不同的comboboxItem下的ID皆是Call or Put
								if (strdd.StartsWith("TC.") || strdd == "Call,C|Put,P")
								{
									// A Call/Put answer is turned into a full path ending in
									// "Call".
									if (strdd == "Call,C|Put,P")
									{
										s2 = m_classification + "," + firstitem + "," + s + "," + s2 + "," + "Call";
									}
									TransToQuote(classification, s2);
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// A "TC."-prefixed reply is split into symbols for UserControl1, with classname stored as
		/// Category. Anything else sends classname as a QuoteMoniterMessage.
		/// </summary>
		private void TransToQuote(string symbol, string classname)
		{
			//有商品代號TC.T2.Equity.HK.68确耀-KY 确耀
			if (symbol.StartsWith("TC."))
			{
				string[] ary = symbol.Split('|');
				List<string> useless = new List<string>();
				for (int i = 0; i < ary.Length; i++)
				{
					useless.Add(ary[i]);
				}
				if (UserControl1.self != null)
				{
					Category = classname;
					UserControl1.self.SubList(useless, classname, true, "");
				}
			}
			else
			{
				Func.SendMessage(this, MessageType.CONTROL_CALL, classname, "QuoteMoniterMessage");
			}
		}

		/// <summary>
		/// Handles the two registered message groups. A custom symbol change only stores
		/// targetSymbol for the next symbol list. A search result rebuilds the tree down to the
		/// searched path and selects it.
		/// </summary>
		public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
		{
			string group = Group.ToString();
			switch (group)
			{
				case "QuoteCustomChangeSymbol":
					TCoreAPI.DataObject dataObj = MsgData as TCoreAPI.DataObject;
					targetSymbol = dataObj.Symbol;
					break;

				case "SearchedSymbol":
					try
					{
						// Both handlers are detached so that the selections made below do not
						// start rebuilds or child loading.
						treeView.SelectedItemChanged -= treeView_SelectedItemChanged;
						comboBox.SelectionChanged -= comboBox_SelectionChanged;

						string classid = MsgData as string;

						// MsgData is "dotted.class.id|symbol". For example, "P.Q.R.S|SYM" gives
						// the parts P, Q, R and S, and the first-level tag "P,Q".
						string[] ClassidArray = classid.Split('|')[0].Split('.');//TC.*.TWO.OP
						string symbol = classid.Split('|')[1];
						string tag = ClassidArray[0] + ',' + ClassidArray[1];//TC.*
						int i;

						// Picks the combo item whose code equals the first dotted part. When no
						// item matches, the current selection stays.
						for (i = 0; i < comboBox.Items.Count; i++)
						{
							ComboBoxItem temp = comboBox.Items[i] as ComboBoxItem;
							if (temp.Tag.ToString() == ClassidArray[0])// ==TC.*
							{
								comboBox.SelectedItem = temp;
								m_classID = temp.Content.ToString();
								m_classification = temp.Tag.ToString();
								if (!IsFirstDC)
								{
									Func.SetAppProperty("DefaultSymbolClassType", temp.Tag.ToString(), false, null);
									Func.SetAppProperty("DefaultClassID", classid.Split('|')[0], false, null);
								}
								break;
							}
						}

						treeView.Items.Clear();
						string itemID = "";
						string itemID2 = "";
						string itemID3 = "";

						TreeViewItem itemNode = new TreeViewItem();
						itemID = (comboBox.SelectedItem as ComboBoxItem).Tag.ToString();//TC.*

						string s = QuoteAPI.GetSymbolClassifications(itemID, "", "", "", "");

						// Tree tags are built as combo code plus codes, so the first level matches
						// "P,Q" and the second matches "P,Q,R".
						if (tag.Contains("OPT"))
						{
							// In the option layout, the third level is matched against the first
							// three parts and the fourth against all four.
							string opt2 = tag + ',' + ClassidArray[2];//TC.*,TWO,OP
							(Prop.MainPage.FindName("u1") as UserControl).Visibility = System.Windows.Visibility.Hidden;
							UserControl1.self.SubList(new List<string>(), "", true, "");
							(Prop.MainPage.FindName("tq") as UserControl).Visibility = System.Windows.Visibility.Visible;
							if (s != "")
							{
								string[] sary = s.Split('|');
								for (int j = 0; j < sary.Length; j++)
								{
									TreeViewItem item = new TreeViewItem();
									item.Header = sary[j].Split(',')[1];
									item.Tag = itemID + "," + sary[j].Split(',')[0];  //TC.*,TWO
									itemNode = item;
									treeView.Items.Add(itemNode);
								}

								for (i = 0; i < sary.Length; i++)
								{
									TreeViewItem item = treeView.Items[i] as TreeViewItem;
									if (item.Tag.ToString() == tag)
									{
										item.IsExpanded = true;
										tag = tag + ',' + ClassidArray[2];
									}
									itemID2 = item.Tag.ToString().Split(',')[1];//TC.*,TWO,OP虛擬化為1層

									s = QuoteAPI.GetSymbolClassifications(itemID, itemID2, "", "", "");//找到TPE TWO下的item
									if (s != "")
									{
										string[] sary2 = s.Split('|');
										for (int j = 0; j < sary2.Length; j++)
										{
											TreeViewItem item2 = new TreeViewItem();
											item2.Header = sary2[j].Split(',')[1];
											item2.Tag = itemID + "," + itemID2 + "," + sary2[j].Split(',')[0];    //TC.*,TWO,OP,TX5
											itemNode = item2;
											item.Items.Add(itemNode);
										}

										for (int j = 0; j < sary2.Length; j++)
										{
											TreeViewItem item2 = (treeView.Items[i] as TreeViewItem).Items[j] as TreeViewItem;
											if (item2.Tag.ToString() == opt2)//TC.*,TWO,OP,TX5
											{
												item2.IsExpanded = true;
												// Extends the target by the fourth part, so a
												// level-three child tagged "P,Q,R,S" is selected.
												opt2 = opt2 + ',' + ClassidArray[3];
											}
											itemID3 = item2.Tag.ToString().Split(',')[2];

											string strdd = QuoteAPI.GetSymbolClassifications(itemID, itemID2, itemID3, "", "");
											if (strdd != "")
											{
												string[] sary3 = strdd.Split('|');
												for (int k = 0; k < sary3.Length; k++)
												{
													TreeViewItem item3 = new TreeViewItem();
													item3.Header = sary3[k].Split(',')[1];
													item3.Tag = itemID + "," + itemID2 + "," + itemID3 + "," + sary3[k].Split(',')[0];
													itemNode = item3;
													item2.Items.Add(itemNode);

													TreeViewItem item4 = item2.Items[k] as TreeViewItem;
													if (item4.Tag.ToString() == opt2)
													{
														// The handler is attached only around this
														// selection, so the chosen node alone loads its
														// children through GetChildItem.
														treeView.SelectedItemChanged += treeView_SelectedItemChanged;
														item4.IsSelected = true;
														treeView.SelectedItemChanged -= treeView_SelectedItemChanged;
														item4.BringIntoView();
													}
												}
											}
										}
									}
								}
							}
							treeView.SelectedItemChanged += treeView_SelectedItemChanged;
						}
						else
						{
							(Prop.MainPage.FindName("u1") as UserControl).Visibility = System.Windows.Visibility.Visible;
							(Prop.MainPage.FindName("tq") as UserControl).Visibility = System.Windows.Visibility.Hidden;
							if (s != "")
							{
								string[] sary = s.Split('|');
								for (int j = 0; j < sary.Length; j++)
								{
									TreeViewItem item = new TreeViewItem();
									item.Header = sary[j].Split(',')[1];
									item.Tag = itemID + "," + sary[j].Split(',')[0];  //TC.*,TWO
									itemNode = item;
									treeView.Items.Add(itemNode);
								}

								for (i = 0; i < sary.Length; i++)
								{
									TreeViewItem item = treeView.Items[i] as TreeViewItem;
									if (item.Tag.ToString() == tag)
									{
										item.IsExpanded = true;
										tag = tag + ',' + ClassidArray[2];
									}
									itemID2 = item.Tag.ToString().Split(',')[1];//TC.*,TWO

									s = QuoteAPI.GetSymbolClassifications(itemID, itemID2, "", "", "");
									if (s != "")
									{
										string[] sary2 = s.Split('|');
										for (int j = 0; j < sary2.Length; j++)
										{
											TreeViewItem item2 = new TreeViewItem();
											item2.Header = sary2[j].Split(',')[1];
											item2.Tag = itemID + "," + itemID2 + "," + sary2[j].Split(',')[0];    //TC.*,TWO,2203
											itemNode = item2;
											item.Items.Add(itemNode);

											TreeViewItem item3 = item.Items[j] as TreeViewItem;
											// In the stock layout, a second-level node matching
											// the first three parts is selected while the handler
											// is detached, so no child loading runs.
											if (item3.Tag.ToString() == tag)
											{
												item3.IsSelected = true;
												item3.BringIntoView();
											}
										}
									}
								}
							}
							treeView.SelectedItemChanged += treeView_SelectedItemChanged;
						}

						comboBox.SelectionChanged += comboBox_SelectionChanged;
					}
					catch (Exception ex)
					{
						Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
						// Removing before adding leaves exactly one subscription, whichever point
						// the failure occurred at.
						treeView.SelectedItemChanged -= treeView_SelectedItemChanged;
						treeView.SelectedItemChanged += treeView_SelectedItemChanged;
						comboBox.SelectionChanged -= comboBox_SelectionChanged;
						comboBox.SelectionChanged += comboBox_SelectionChanged;
					}
					break;
			}
		}

		/// <summary>
		/// Builds the loading animation that GetGroupList shows. It ends in row 1, spanning three
		/// rows and two columns of myGrid, and GetGroupList removes it once the rebuild finishes.
		/// </summary>
		private GifImage GenerateGif()
		{
			GifImage gif = new GifImage();
			Grid.SetRow(gif, 0);
			Grid.SetColumn(gif, 0);
			Grid.SetRowSpan(gif, 3);
			Grid.SetColumnSpan(gif, 2);
			gif.Style = (Style)Func.GetResource("LoadingIndicator", null);
			string appDictionariesRPath = Prop.AppDictionariesRPath;
			gif.GifSource = "pack://siteoforigin:,,,/" + appDictionariesRPath + "Images/loading.gif";
			Grid.SetRow(gif, 1);
			myGrid.Children.Add(gif);
			return gif;
		}

		/// <summary>
		/// Depth-first search for the first node whose Tag equals Value. It selects that node and
		/// expands each ancestor on the way back up.
		/// </summary>
		private TreeViewItem SelectTreeViewItem(ItemCollection Collection, string Value)
		{
			if (Collection == null)
				return null;

			foreach (TreeViewItem i in Collection)
			{
				if (i.Tag != null && i.Tag.ToString().Equals(Value))
				{
					i.IsSelected = true;
					return i;
				}
				else
				{
					if (i.Items != null)
					{
						TreeViewItem j = SelectTreeViewItem(i.Items, Value);
						if (j != null)
						{
							i.IsExpanded = true;
							i.BringIntoView();
							return j;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// On expansion, loads the node's children with the selection handler detached.
		/// SelectLastSymbol is queued, so its selection runs after the handler is reattached and
		/// continues the walk.
		/// </summary>
		private void Expander_Click(object sender, RoutedEventArgs e)
		{
			ToggleButton tb = sender as ToggleButton;
			treeView.SelectedItemChanged -= treeView_SelectedItemChanged;
			if (tb.IsChecked == true)
			{
				TreeViewItem tvItem = tb.TemplatedParent as TreeViewItem;
				if (tvItem != null && tvItem.Tag != null)
				{
					Func.SystemLogger(LogStatus.INFO, this, tvItem.Tag.ToString());
					// 取得子項目
					GetChildItem(tvItem);
					SelectLastSymbol(tvItem);
				}
			}
			treeView.SelectedItemChanged += treeView_SelectedItemChanged;
		}
	}
}
