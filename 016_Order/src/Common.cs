/*
 * Shared static state and helpers for the order window. Lists, observable collections and
 * string-keyed dictionaries hold accounts, reports, positions, margin figures and settings. The
 * helpers place stock and futures/options orders through ToggleButtons.TradeAPI, export a DataGrid
 * to CSV, save and restore column order, pick a price color code and resolve an option's
 * underlying symbol. Placing an order means filling a parameter object, converting prices with
 * Util.ConvertToTrade, sending it and showing a modal error dialog when the return code is
 * negative. DispatcherHelper.Initialize must run on the UI thread before CheckBeginInvokeOnUI is
 * used. The order, export, column and underlying helpers catch their own exceptions and log them
 * through Func.SystemLogger instead of throwing.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using TCoreAPI;
using TCTradeWrapperAPILib;
namespace Order {
	public static class Common {
		/// <summary>
		/// Read once, when the class is first touched; a later change to the common property is not
		/// seen here.
		/// </summary>
		public static string AppExtendedResources = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();
		
		#region [Config]
		public static string BaseCurrencyString = "BaseCurrency";
		#endregion
		
		/// <summary>
		/// Holds the UI thread's dispatcher so code on any thread can hand work to the UI.
		/// </summary>
		public static class DispatcherHelper {
			/// <summary>
			/// Stays null until Initialize runs; it is set only there.
			/// </summary>
			public static System.Windows.Threading.Dispatcher UIDispatcher {
				get;
				private set;
			}
			/// <summary>
			/// Executes an action on the UI thread. If the current thread is the UI
			/// thread, the action is executed immediately. If the current thread is
			/// not the UI thread, the action is posted to the event queue of the UI
			/// thread.
			/// </summary>
			public static void CheckBeginInvokeOnUI(Action action) {
				// CheckAccess is called on UIDispatcher, so calling this before Initialize throws
				// a NullReferenceException.
				if (UIDispatcher.CheckAccess()) {
					action.Invoke();
				} else {
					// BeginInvoke queues the action and returns at once, so the caller goes on
					// before the action runs and cannot see its result.
					UIDispatcher.BeginInvoke(action);
				}
			}
			/// <summary>
			/// Captures the dispatcher of the calling thread, so it must be called from the UI
			/// thread; a call from a worker thread would tie the helper to that thread instead.
			/// </summary>
			public static void Initialize() {
				#pragma warning disable 168
				// A second call keeps the dispatcher captured by the first.
				if (UIDispatcher != null)
				#pragma warning restore 168
				{
					// 防止被執行兩次
				} else {
					UIDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
				}
			}
		}
		
		/// <summary>
		/// Kept as the raw string from global permanent data, with "1" when nothing is stored.
		/// </summary>
		public static string MarginLevelCal = Func.GetAppGlobalPermanentData("MarginLevelCal", "1", false);
		
		/// <summary>
		/// The ObservableCollection fields raise change notifications for bound WPF controls;
		/// changes made only to the plain List fields are not seen by bindings until copied into an
		/// observable one.
		/// </summary>
		public static List<ReportData> list_all_report = new List<ReportData>();
		public static ObservableCollection<ReportData> groupReportDatas = new ObservableCollection<ReportData>();
		
		public static List<PositionData> list_all_position_temp = new List<PositionData>();
		public static List<PositionData> list_all_position = new List<PositionData>();
		public static List<PositionData> list_all_position2 = new List<PositionData>();
		public static ObservableCollection<PositionData> positionDatas = new ObservableCollection<PositionData>();
		public static ObservableCollection<PositionData> positionDatas2 = new ObservableCollection<PositionData>();
		
		public static ObservableCollection<ExerciseData> exerciseDatas = new ObservableCollection<ExerciseData>();
		public static ObservableCollection<MarginData> marginData = new ObservableCollection<MarginData>();
		public static List<ClosedPositionData> closedPositionDatas = new List<ClosedPositionData>();
		public static ObservableCollection<ClosedPositionData> closedPositionSummary = new ObservableCollection<ClosedPositionData>();
		
		public static List<UserControl2> list_uc2 = new List<UserControl2>();
		
		public static Dictionary<string, string> dict_accountName = new Dictionary<string, string>();
		
		public static Dictionary<string, List<string>> dict_groupID_showAcc = new Dictionary<string, List<string>>();
		
		#region [Config for Greeks]
		public static int frac_Delta = 4;
		public static int frac_Gamma = 4;
		public static int frac_Theta = 4;
		public static int frac_Vega = 4;
		public static int frac_Rho = 4;
		public static int frac_IV = 2;
		#endregion
		
		/// <summary>
		/// Dumps every position and every margin row to Trace for debugging; it changes no data.
		/// </summary>
		public static void PrintLog() {
			try {
				Trace.WriteLine("╔════════════════════════════════════════════════════");
				// ToList iterates a copy, so a change to the shared list during the dump does not
				// break the foreach.
				foreach (PositionData data in list_all_position.ToList()) {
					// Instrument info is looked up per position only to print its point value.
					var point_value = Util.GetInstrumentInfo(data.Symbol).PointValue;
					// The three average prices are divided by 10000000000 only for the printed
					// text; the stored values are untouched.
					decimal AvgPrice = (decimal)data.AvgPrice / 10000000000M;
					decimal LongAvgPrice = (decimal)data.LongAvgPrice / 10000000000M;
					decimal ShortAvgPrice = (decimal)data.ShortAvgPrice / 10000000000M;
					Trace.WriteLine("╠ [PrintLog] (Position) ●HasPrice=" + data.HasPrice +" ●Account=" + data.Account +" ●AccountName=" + data.AccountName +" ●BrokerID=" + data.BrokerID +" ●Symbol=" + data.Symbol +" ●TradingPrice=" + data.TradingPrice +" ●ReferencePrice=" + data.ReferencePrice +" ●point_value=" + point_value +" ●Qty=" + data.Qty +" ●Side=" + data.Side +" ●SumLongQty=" + data.SumLongQty +" ●SumShortQty=" + data.SumShortQty +" ●MarketValue=" + data.MarketValue +" ●AvgPrice=" + AvgPrice +" ●PositionCost=" + data.PositionCost +" ●LongAvgPrice=" + LongAvgPrice +" ●ShortAvgPrice=" + ShortAvgPrice +" ●DayPL=" + data.DayPL +" ●OpenPL=" + data.OpenPL );
				}
				Trace.WriteLine("╚════════════════════════════════════════════════════");
				
				Trace.WriteLine("╔════════════════════════════════════════════════════");
				foreach(MarginData data in marginData.ToList()) {
					Trace.WriteLine("╠ [PrintLog] (Margin) Account=" + data.Account +" AccountName=" + data.AccountName +" BrokerID=" + data.BrokerID +" CurrencyToClient=" + data.CurrencyToClient +" CurrencyToSystem=" + data.CurrencyToSystem);
					// The formulas are labels; every number printed is the stored MarginData
					// value, so the log lets a reader check a result against its parts rather than
					// computing it.
					Trace.WriteLine("╠ [PrintLog] (Margin) 1. Dynamic(" + data.Dynamic + ") = EndingBalance(" + data.EndingBalance + ") + GrossPL(" + data.GrossPL + ") + OpenTradeEquityFuture(" + data.OpenTradeEquityFuture + ") + OptionPremium(" + data.OptionPremium + ") + CashIn(" + data.CashIn + ") - Commission(" + data.Commission + ") + MVS(" + data.MVS + ")");
					Trace.WriteLine("╠ [PrintLog] (Margin) 2. ExcessEquity(" + data.ExcessEquity + ") = Dynamic(" + data.Dynamic + ") - CurrMargin(" + data.CurrMargin + ") - FrozenMargin(" + data.FrozenMargin + ") - FrozenCommission(" + data.FrozenCommission + ") - DeliveryMargin(" + data.DeliveryMargin + ") - FrozenCash(" + data.FrozenCash + ") + Credit(" + data.Credit + ")");
					Trace.WriteLine("╠ [PrintLog] (Margin) 3. NetLiquidityValue(" + data.NetLiquidityValue + ") = Dynamic(" + data.Dynamic + ") + MVO(" + data.MVO + ") + MVS(" + data.MVS + ")");
				}
				Trace.WriteLine("╚════════════════════════════════════════════════════");
				
			} catch(Exception ex) {
				// Any failure, including one from the instrument lookup, ends the dump and is only
				// logged.
				Func.SystemLogger(Define.LogStatus.DEBUG, null, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Checks characters only, not the shape of a number: "", "--1" and "1.2.3" all pass, so
		/// the caller still has to parse.
		/// </summary>
		public static bool IsTextAllowed_Num(string text){
			Regex regex = new Regex("[^0-9.-]+"); //regex that matches disallowed text
			return !regex.IsMatch(text);
		}
		
		/// <summary>
		/// Same check as IsTextAllowed_Num without the minus sign, so "-5" fails.
		/// </summary>
		public static bool IsTextAllowed_PosNum(string text){
			Regex regex = new Regex("[^0-9.]+"); //regex that matches disallowed text
			return !regex.IsMatch(text);
		}
		
		/// <summary>
		/// Digits only; "12" passes, "1.5" and "-1" fail, and "" passes.
		/// </summary>
		public static bool IsTextAllowed_PosInt(string text){
			Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
			return !regex.IsMatch(text);
		}

		/// <summary>
		/// Writes the visible text and template columns of dataGrid to a CSV the user picks. type
		/// selects the row class: 0 MarginData, 1 ReportData, 2 PositionData, 3 and 5
		/// ClosedPositionData, 4 ExerciseData.
		/// </summary>
		public static void ExportCsv(DataGrid dataGrid, string name, int type) {
			try {
				//export csv
				string strCSV = "";
				// One row string per grid item, each grown one field at a time as the columns are
				// visited.
				List<string> list_strCSV = new List<string>();
				for(int i=0; i<dataGrid.Items.Count; i++) {
					string strColsCSV = "";
					list_strCSV.Add(strColsCSV);
				}
				// The outer loop walks display positions and the inner loop finds the column shown
				// at that position, so the file follows the order the user sees. With columns A,
				// B, C at display indexes 2, 0, 1 the header is "B,C,A".
				for(int i=0; i<dataGrid.Columns.Count; i++) {
					foreach(object obj in dataGrid.Columns) {
						DataGridTextColumn DGTCol = obj as DataGridTextColumn;
						if(DGTCol != null) {
							if(DGTCol.Visibility == Visibility.Visible && DGTCol.DisplayIndex == i) {
								// A comma goes before every field except the one at display
								// position 0, in the header and in each row alike.
								if(i>0) strCSV += ",";
								strCSV += DGTCol.Header;
		
								for(int j=0; j<dataGrid.Items.Count; j++) {
									string strColsCSV = list_strCSV[j];
									if(i>0) strColsCSV += ",";
									// For any other type value the row gets only the separator.
									if(type == 0) {
										MarginData data = dataGrid.Items[j] as MarginData;
										Binding binding = DGTCol.Binding as Binding;
										if(binding != null && binding.Path != null) {
											string columnName = binding.Path.Path;
											// The cell value is read by reflection from the
											// property named by the column's binding path, not
											// from the rendered cell.
											object val = data.GetType().GetProperty(columnName).GetValue(data, null);
											// Commas are stripped rather than quoted, so "1,234.5"
											// is written as "1234.5" and cannot split the row into
											// extra fields; a null value gives an empty field.
											if(val != null) strColsCSV += val.ToString().Replace(",","");
											else strColsCSV = strColsCSV + "";
										} else strColsCSV = strColsCSV + "";
									} else if(type == 1) {
										ReportData data = dataGrid.Items[j] as ReportData;
										Binding binding = DGTCol.Binding as Binding;
										if(binding != null && binding.Path != null) {
											string columnName = binding.Path.Path;
											object val = data.GetType().GetProperty(columnName).GetValue(data, null);
											if(val != null) strColsCSV += val.ToString().Replace(",","");
											else strColsCSV = strColsCSV + "";
										} else strColsCSV = strColsCSV + "";
									} else if(type == 2) {
										PositionData data = dataGrid.Items[j] as PositionData;
										Binding binding = DGTCol.Binding as Binding;
										if(binding != null && binding.Path != null) {
											string columnName = binding.Path.Path;
											object val = data.GetType().GetProperty(columnName).GetValue(data, null);
											if(val != null) strColsCSV += val.ToString().Replace(",","");
											else strColsCSV = strColsCSV + "";
										} else strColsCSV = strColsCSV + "";
									} else if(type == 3) {
										ClosedPositionData data = dataGrid.Items[j] as ClosedPositionData;
										Binding binding = DGTCol.Binding as Binding;
										if(binding != null && binding.Path != null) {
											string columnName = binding.Path.Path;
											object val = data.GetType().GetProperty(columnName).GetValue(data, null);
											if(val != null) strColsCSV += val.ToString().Replace(",","");
											else strColsCSV = strColsCSV + "";
										} else strColsCSV = strColsCSV + "";
									} else if(type == 4) {
										ExerciseData data = dataGrid.Items[j] as ExerciseData;
										Binding binding = DGTCol.Binding as Binding;
										if(binding != null && binding.Path != null) {
											string columnName = binding.Path.Path;
											object val = data.GetType().GetProperty(columnName).GetValue(data, null);
											if(val != null) strColsCSV += val.ToString().Replace(",","");
											else strColsCSV = strColsCSV + "";
										} else strColsCSV = strColsCSV + "";
									} else if(type == 5) {
										ClosedPositionData data = dataGrid.Items[j] as ClosedPositionData;
										Binding binding = DGTCol.Binding as Binding;
										if(binding != null && binding.Path != null) {
											string columnName = binding.Path.Path;
											object val = data.GetType().GetProperty(columnName).GetValue(data, null);
											if(val != null) strColsCSV += val.ToString().Replace(",","");
											else strColsCSV = strColsCSV + "";
										} else strColsCSV = strColsCSV + "";
									}
									list_strCSV[j] = strColsCSV;
								}
								
								// Once the column for this display position is written, the scan
								// for this position stops.
								break;
							}
						}
						else {
							// Template columns have no Binding, so for type 1 they are matched by
							// their localized header text to one of four ReportData string
							// properties; for other types, or a header that matches none, the
							// field stays empty.
							DataGridTemplateColumn DGTemCol = obj as DataGridTemplateColumn;
							if(DGTemCol != null) {
								if(DGTemCol.Visibility == Visibility.Visible && DGTemCol.DisplayIndex == i) {
									if(i>0) strCSV += ",";
									strCSV += DGTemCol.Header;
			
									for(int j=0; j<dataGrid.Items.Count; j++) {
										string strColsCSV = list_strCSV[j];
										if(i>0) strColsCSV += ",";
										if(type == 1) {
											if(DGTemCol.Header != null) {
												ReportData data = dataGrid.Items[j] as ReportData;
												
												if(DGTemCol.Header.ToString() == Func.GetResource("TradeReport.k20", "").ToString()) {
													strColsCSV += data.OrderQtyString.Replace(",","");
												} else if(DGTemCol.Header.ToString() == Func.GetResource("TradeReport.k22", "").ToString()) {
													strColsCSV += data.OrderPrice.Replace(",","");
												} else if(DGTemCol.Header.ToString() == Func.GetResource("TradeReport.k221", "").ToString()) {
													strColsCSV += data.StopPrice.Replace(",","");
												} else if(DGTemCol.Header.ToString() == Func.GetResource("TradeReport.k65", "").ToString()) {
													strColsCSV += data.LeavesQtyString.Replace(",","");
												}
											}
										}
										list_strCSV[j] = strColsCSV;
									}
									
									break;
								}
							}
						}
					}
				}
				
				
				//output file
				System.Windows.Forms.SaveFileDialog saveFD = new System.Windows.Forms.SaveFileDialog();
				// The dialog opens in the user's Documents folder with the suggested name
				// "name.csv".
				saveFD.Filter = "CSV File|*.csv";
				saveFD.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				saveFD.Title = Func.GetResource("TradeReport.k62", "Export CSV").ToString();
				saveFD.FileName = name + ".csv";
				// Cancel or an empty file name returns without writing anything.
				if(saveFD.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
				string pathCSV = "";
				if(saveFD.FileName != "") {
					pathCSV = saveFD.FileName;
				} else {
					return;
				}
				
				//輸出檔案
				try {
					// FileMode.Create overwrites an existing file; the UTF-8 writer puts a byte
					// order mark at the start.
					StreamWriter sw = new StreamWriter(new FileStream(pathCSV, FileMode.Create, FileAccess.ReadWrite), Encoding.UTF8);
					
					// The header line goes first, then one line per grid item in Items order.
					sw.WriteLine(strCSV);
					
					for(int i=0; i<list_strCSV.Count; i++)
						sw.WriteLine(list_strCSV[i]);
					
					sw.Close();
					
				} catch (Exception ex) {
					// A failure while writing is shown to the user; failures while building the
					// text are only logged by the outer catch.
					System.Windows.Forms.MessageBox.Show(ex.Message);
				}
			} catch(Exception ex) {
				Func.SystemLogger(Define.LogStatus.DEBUG, null, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// The account maps are ConcurrentDictionary; the plain Dictionary and List fields below
		/// have no locking here, so callers that reach them from more than one thread must
		/// coordinate.
		/// </summary>
		public static ConcurrentDictionary<string, ADIAccount> accountMap = new ConcurrentDictionary<string, ADIAccount>();
		public static ConcurrentDictionary<string, ADIAccount> accountGroupMap = new ConcurrentDictionary<string, ADIAccount>(); // <TradingGroup, AssignedGroup>
		public static ConcurrentDictionary<string, List<string>> accountGroupDetail = new ConcurrentDictionary<string, List<string>>();
		public static Dictionary<string, RPTExecutionReport> reportMap = new Dictionary<string, RPTExecutionReport>();
		public static Dictionary<string, RPTExecutionReport> groupReportMap = new Dictionary<string, RPTExecutionReport>();
		public static Dictionary<string, ADIMargin> marginMap = new Dictionary<string, ADIMargin>();
		
		public static Dictionary<string, Decimal> m_dict_AccPL = new Dictionary<string, decimal>();
		public static Dictionary<string, decimal> m_dict_AccPLFuture = new Dictionary<string, decimal>();
		public static Dictionary<string, ReportData> dict_reportData = new Dictionary<string, ReportData>();
		public static Dictionary<string, ReportData> dict_groupReportData = new Dictionary<string, ReportData>();
		public static Dictionary<string, MarginData> dict_marginData = new Dictionary<string, MarginData>();
		public static Dictionary<string, decimal> m_dict_AccMVO = new Dictionary<string, decimal>();
		public static Dictionary<string, decimal> m_dict_AccMVS = new Dictionary<string, decimal>();
		public static Dictionary<string, decimal> m_dict_AccOTEnPL = new Dictionary<string, decimal>();
		public static Dictionary<string, decimal> m_dict_UsedMargin = new Dictionary<string, decimal>();
		public static Dictionary<string, decimal> m_dict_FrozenMargin = new Dictionary<string, decimal>();
		public static Dictionary<string, decimal> m_dict_Commission = new Dictionary<string, decimal>();
		public static Dictionary<string, decimal> m_dict_OpenAmount = new Dictionary<string, decimal>();
		public static Dictionary<string, decimal> m_dict_CloseAmount = new Dictionary<string, decimal>();
		public static Dictionary<string, Decimal> m_dict_CloseProfitByDate = new Dictionary<string, decimal>();
		public static Dictionary<string, Decimal> m_dict_CloseProfitByTrade = new Dictionary<string, decimal>();
		public static Dictionary<string, decimal> m_dict_PreMargin = new Dictionary<string, decimal>();
		public static Dictionary<string, decimal> m_dict_FrozenCash = new Dictionary<string, decimal>();
		public static Dictionary<string, decimal> m_dict_CashIn = new Dictionary<string, decimal>();
		public static Dictionary<string, decimal> m_dict_StrikeFrozen = new Dictionary<string, decimal>();
		public static Dictionary<string, decimal> m_dict_StrikeFrozenAmount = new Dictionary<string, decimal>();
		public static Dictionary<string, decimal> m_dict_AbandonFrozen = new Dictionary<string, decimal>();
		public static Dictionary<string, Decimal> m_dict_CombLongPosition = new Dictionary<string, decimal>();
		public static Dictionary<string, Decimal> m_dict_CombShortPosition = new Dictionary<string, decimal>();
		public static Dictionary<string, Decimal> m_dict_CombLongFrozen = new Dictionary<string, decimal>();
		public static Dictionary<string, Decimal> m_dict_CombShortFrozen = new Dictionary<string, decimal>();
		
		public static List<string> list_filter_position_symbol = new List<string>();
		
		public static Dictionary<string, string> dict_broker_id_name = new Dictionary<string, string>();
		public static double ColsedPositionHeight = 90;
		
		/// <summary>
		/// Cache for GetUnderlying, keyed by the first five dot-separated parts of a symbol.
		/// </summary>
		public static Dictionary<string, string> dict_product_underlying = new Dictionary<string, string>();
		
		/// <summary>
		/// Builds a stock order from the ticket's values and sends it with TradeAPI.NewOrder2. The
		/// result is logged, and a negative return code is shown in a modal error dialog.
		/// </summary>
		public static void NewOrderStock(string BrokerID, string Account, string Symbol, int Side, int Qty, string Price, string StopPrice, int OrderType, int TimeInForce) {
			try { try {
				// An empty account or broker returns quietly, with no log and no dialog.
				if(Account == "" || BrokerID == "") return;
				NOPStock newOrderPara = new NOPStock();
				newOrderPara.Symbol = Symbol;
				newOrderPara.BrokerID = BrokerID;
				newOrderPara.Account = Account;
				newOrderPara.OrderQty = Qty;
				// UserKey1 carries the member ID and UserKey3 the fixed tag "OrderTicket".
				newOrderPara.UserKey1 = Member.MemberID;
				newOrderPara.UserKey3 = "OrderTicket";
				newOrderPara.TimeInForce = TimeInForce;
				newOrderPara.OrderType = OrderType;
				
				// Market-style types (1 and 20 to 24) send a price of "0". An OrderType not listed
				// leaves Price and StopPrice as NOPStock sets them.
				switch(OrderType) {
					case 1: // Market
						newOrderPara.Price = "0";
						break;
					case 2: // Limit
						// ConvertToTrade turns the typed price string into the long the trade API
						// takes for this symbol.
						long limit = Util.ConvertToTrade(Symbol, Price);
						newOrderPara.Price = limit.ToString();
						break;
					case 3: // Stop(Mkt)
						newOrderPara.Synthetic = 0;
						long stop_mkt = Util.ConvertToTrade(Symbol, StopPrice);
						newOrderPara.StopPrice = stop_mkt.ToString();
						newOrderPara.Price = "0";
						break;
					case 4: // Stop(Lmt)
						newOrderPara.Synthetic = 0;
						long stop_lmt_stop = Util.ConvertToTrade(Symbol, StopPrice);
						newOrderPara.StopPrice = stop_lmt_stop.ToString();
						long stop_lmt_price = Util.ConvertToTrade(Symbol, Price);
						newOrderPara.Price = stop_lmt_price.ToString();
						break;
					// Types 5 and 6 are sent as 3 and 4 with Synthetic = 1, so the API only ever
					// receives stop types 3 and 4, and the flag tells the two kinds apart.
					case 5: // Stop(Mkt, Synthetic)
						newOrderPara.OrderType = 3;
						newOrderPara.Synthetic = 1;
						long stop_mkt_synth = Util.ConvertToTrade(Symbol, StopPrice);
						newOrderPara.StopPrice = stop_mkt_synth.ToString();
						newOrderPara.Price = "0";
						break;
					case 6: // Stop(Lmt, Synthetic)
						newOrderPara.OrderType = 4;
						newOrderPara.Synthetic = 1;
						long stop_lmt_synth_stop = Util.ConvertToTrade(Symbol, StopPrice);
						newOrderPara.StopPrice = stop_lmt_synth_stop.ToString();
						long stop_lmt_synth_price = Util.ConvertToTrade(Symbol, Price);
						newOrderPara.Price = stop_lmt_synth_price.ToString();
						break;
					case 20: //Market On Close
						newOrderPara.Price = "0";
						break;
					case 21: //Limit On Close
						newOrderPara.Price = "0";
						break;
					case 22: //Market On Open
						newOrderPara.Price = "0";
						break;
					case 23: //Limit On Open
						newOrderPara.Price = "0";
						break;
					case 24: //Pegged
						newOrderPara.Price = "0";
						break;
				}

				string s = "";
				newOrderPara.Side = Side;
				// Only 1 and 2 get a word; any other Side value leaves the text as just " Qty=n".
				if(Side == 1) {
					s = "Buy";
				} else if(Side == 2) {
					s = "Sell";
				}
				s += " Qty=" + Qty;

				JObject jo = new JObject();
				jo["MSG"] = s;
				
				// UserKey2 will save message jason string. Use jason string a bit faster 
				// when retrieving partial prooerty of message compare with spliting string.
				newOrderPara.UserKey2 = jo.ToString(Formatting.None);
				
				// When TradeAPI is null, the order is dropped with no log and no message.
				if(ToggleButtons.TradeAPI != null) {
					int ret = ToggleButtons.TradeAPI.NewOrder2(8, newOrderPara);
					// Every order attempt is logged with its return code and all fields, before
					// the code is checked.
					Func.SystemLogger(
						Define.LogStatus.SYSTEM
						, Application.Current
						, "[New Order] ret=" + ret 
						 + " ●[Symbol]" + newOrderPara.Symbol.ToString() 
						 + " ●[BrokerID]" + newOrderPara.BrokerID.ToString() 
						 + " ●[Account]" + newOrderPara.Account.ToString() 
						 + " ●[OrderQty]" + newOrderPara.OrderQty.ToString() 
						 + " ●[UserKey1]" + newOrderPara.UserKey1.ToString() 
						 + " ●[UserKey2]" + newOrderPara.UserKey2.ToString() 
						 + " ●[UserKey3]" + newOrderPara.UserKey3.ToString() 
						 + " ●[Side]" + newOrderPara.Side.ToString() 
						 + " ●[OrderType]" + newOrderPara.OrderType.ToString() 
						 + " ●[TimeInForce]" + newOrderPara.TimeInForce.ToString() 
						 + " ●[Price]" + newOrderPara.Price.ToString() 
						 + " ●[StopPrice]" + newOrderPara.StopPrice.ToString() 
						 + " ●[ExtCommands]" + newOrderPara.ExtCommands.ToString() 
						 + " ●[Synthetic]" + newOrderPara.Synthetic.ToString()
					);
					// A negative return code is mapped to a message, and a modal dialog owned by
					// the main window blocks until the user closes it.
					if(ret < 0) {
						string symbol = Util.GetSymbolName(newOrderPara.Symbol);
						string msg = Util.GetNewOrderErrorMsg(ret);
						Func.SystemLogger(
							Define.LogStatus.SYSTEM
							, Application.Current
							, "[New Order] error message = " + msg + " symbol = " + newOrderPara.Symbol);
						
						DialogWindow dw = new DialogWindow(
							Define.WindowType.Error, true
							, "", ""
						);
						dw.Owner = Prop.MainWindow;
						dw.text1.Text = msg + Environment.NewLine + "(" + symbol + ")";
						dw.ShowDialog();
					}
				}
			} catch(Exception ex) {
				// Errors from building or sending the order are logged here; the outer catch only
				// takes what this logging itself might throw.
				Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
			} } catch(Exception ex) {
				Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Same flow as NewOrderStock, for futures and options. It adds PositionEffect, SlicedType
		/// and DiscloseQty, sends with NewOrder2(9, ...) and logs the touch and group fields as
		/// well.
		/// </summary>
		public static void NewOrderFutureOption(string BrokerID, string Account, string Symbol, int Side, int Qty, string Price, string StopPrice, int OrderType, int TimeInForce, int PositionEffect, int SlicedType, int DiscloseQty) {
			try {
				if(Account == "" || BrokerID == "") return;
				NOPFutOpt newOrderPara = new NOPFutOpt();
				newOrderPara.Symbol = Symbol;
				newOrderPara.BrokerID = BrokerID;
				newOrderPara.Account = Account;
				newOrderPara.OrderQty = Qty;
				newOrderPara.UserKey1 = Member.MemberID;
				newOrderPara.UserKey3 = "OrderTicket";
				newOrderPara.TimeInForce = TimeInForce;
				newOrderPara.PositionEffect = PositionEffect;
				newOrderPara.OrderType = OrderType;
				newOrderPara.SlicedType = SlicedType;
				newOrderPara.DiscloseQty = DiscloseQty;
				
				switch(OrderType) {
					case 1: // Market
						newOrderPara.Price = "0";
						break;
					case 2: // Limit
						long limit = Util.ConvertToTrade(Symbol, Price);
						newOrderPara.Price = limit.ToString();
						break;
					case 3: // Stop(Mkt)
						newOrderPara.Synthetic = 0;
						long stop_mkt = Util.ConvertToTrade(Symbol, StopPrice);
						newOrderPara.StopPrice = stop_mkt.ToString();
						// 0.ToString() yields "0", the same value the stock path writes as a
						// literal.
						newOrderPara.Price = 0.ToString();
						break;
					case 4: // Stop(Lmt)
						newOrderPara.Synthetic = 0;
						long stop_lmt_stop = Util.ConvertToTrade(Symbol, StopPrice);
						newOrderPara.StopPrice = stop_lmt_stop.ToString();
						long stop_lmt_price = Util.ConvertToTrade(Symbol, Price);
						newOrderPara.Price = stop_lmt_price.ToString();
						break;
					case 5: // Stop(Mkt, Synthetic)
						// As in the stock path, types 5 and 6 go out as 3 and 4 with Synthetic =
						// 1.
						newOrderPara.OrderType = 3;
						newOrderPara.Synthetic = 1;
						long stop_mkt_synth = Util.ConvertToTrade(Symbol, StopPrice);
						newOrderPara.StopPrice = stop_mkt_synth.ToString();
						newOrderPara.Price = 0.ToString();
						break;
					case 6: // Stop(Lmt, Synthetic)
						newOrderPara.OrderType = 4;
						newOrderPara.Synthetic = 1;
						long stop_lmt_synth_stop = Util.ConvertToTrade(Symbol, StopPrice);
						newOrderPara.StopPrice = stop_lmt_synth_stop.ToString();
						long stop_lmt_synth_price = Util.ConvertToTrade(Symbol, Price);
						newOrderPara.Price = stop_lmt_synth_price.ToString();
						break;
					case 20: //Market On Close
						newOrderPara.Price = "0";
						break;
					case 21: //Limit On Close
						newOrderPara.Price = "0";
						break;
					case 22: //Market On Open
						newOrderPara.Price = "0";
						break;
					case 23: //Limit On Open
						newOrderPara.Price = "0";
						break;
					case 24: //Pegged
						newOrderPara.Price = "0";
						break;
				}

				string s = "";
				newOrderPara.Side = Side;
				if(Side == 1) {
					s = "Buy";
				} else if(Side == 2) {
					s = "Sell";
				}
				s += " Qty=" + Qty;

				JObject jo = new JObject();
				jo["MSG"] = s;
				
				// UserKey2 will save message jason string. Use jason string a bit faster 
				// when retrieving partial prooerty of message compare with spliting string.
				newOrderPara.UserKey2 = jo.ToString(Formatting.None);
				
				// With no TradeAPI nothing is sent or shown.
				if(ToggleButtons.TradeAPI != null) {
					int ret = ToggleButtons.TradeAPI.NewOrder2(9, newOrderPara);
					Func.SystemLogger(
						Define.LogStatus.SYSTEM
						, Application.Current
						, "[New Order] ret=" + ret 
							+ " ●[Symbol]" + newOrderPara.Symbol.ToString() 
							+ " ●[BrokerID]" + newOrderPara.BrokerID.ToString() 
							+ " ●[Account]" + newOrderPara.Account.ToString() 
							+ " ●[OrderQty]" + newOrderPara.OrderQty.ToString() 
							+ " ●[UserKey1]" + newOrderPara.UserKey1.ToString() 
							+ " ●[UserKey2]" + newOrderPara.UserKey2.ToString() 
							+ " ●[UserKey3]" + newOrderPara.UserKey3.ToString() 
							+ " ●[Side]" + newOrderPara.Side.ToString() 
							+ " ●[OrderType]" + newOrderPara.OrderType.ToString() 
							+ " ●[PositionEffect]" + newOrderPara.PositionEffect.ToString() 
							+ " ●[TimeInForce]" + newOrderPara.TimeInForce.ToString() 
							+ " ●[Price]" + newOrderPara.Price.ToString() 
							+ " ●[StopPrice]" + newOrderPara.StopPrice.ToString() 
							+ " ●[TouchPrice]" + newOrderPara.TouchPrice.ToString() 
							+ " ●[TouchField]" + newOrderPara.TouchField.ToString() 
							+ " ●[TouchCondition]" + newOrderPara.TouchCondition.ToString() 
							+ " ●[GroupType]" + newOrderPara.GroupType.ToString() 
							+ " ●[GroupID]" + newOrderPara.GroupID.ToString() 
							+ " ●[ExtCommands]" + newOrderPara.ExtCommands.ToString() 
							+ " ●[Synthetic]" + newOrderPara.Synthetic.ToString()
							+ " ●[SlicedType]" + newOrderPara.SlicedType.ToString() 
							+ " ●[DiscloseQty]" + newOrderPara.DiscloseQty.ToString()
					);
					// A rejected order shows the mapped message and the symbol's display name in a
					// modal dialog.
					if(ret < 0) {
						string symbol = Util.GetSymbolName(newOrderPara.Symbol);
						string msg = Util.GetNewOrderErrorMsg(ret);
						Func.SystemLogger(
							Define.LogStatus.SYSTEM
							, Application.Current
							, "[New Order] error message = " + msg + " symbol = " + newOrderPara.Symbol);
						
						DialogWindow dw = new DialogWindow(
							Define.WindowType.Error, true
							, "", ""
						);
						dw.Owner = Prop.MainWindow;
						dw.text1.Text = msg + Environment.NewLine + "(" + symbol + ")";
						dw.ShowDialog();
					}
				}
			} catch(Exception ex) {
				Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Saves the grid's column order as comma-separated DisplayIndex values under param, then
		/// sends a SAVE_DATAGRID_COL_WIDTH_INDEX message that carries the same key.
		/// </summary>
		public static void SaveDataGridColumnInfo(DataGrid dg, string param, object obj) {
			try {
				List<int> list_int = new List<int>();
				foreach(DataGridColumn col in dg.Columns) {
					// The n-th value is the DisplayIndex of the n-th column in Columns order.
					// Columns A, B, C shown as C, A, B give "1,2,0".
					list_int.Add(col.DisplayIndex);
				}
				// Stored in the common properties, where RestoreDataGridColumnInfo reads it back
				// with the same param.
				Func.SetAppCommonProperty(param, string.Join(",", list_int.ToArray()), false, null);
				Func.SendMessage(obj, Define.MessageType.SAVE_DATAGRID_COL_WIDTH_INDEX, null, param);
			} catch(Exception ex) {
				Func.SystemLogger(Define.LogStatus.DEBUG, obj, ex.Message);
				Func.SystemLogger(Define.LogStatus.DEBUG, obj, ex.StackTrace);
			}
		}
		
		/// <summary>
		/// Puts back the column order SaveDataGridColumnInfo stored under param (the n-th value is
		/// the DisplayIndex of the n-th column). A stored order that no longer fits the grid's
		/// columns is left unused.
		/// </summary>
		public static void RestoreDataGridColumnInfo(DataGrid dg, string param, object obj) {
			try {
				// Nothing saved yet leaves the grid's current order.
				string saved = Func.GetAppCommonProperty(param, "").ToString();
				if(saved == "") return;
				// int.Parse throws on a non-number, and ToArray makes it throw before any column
				// moves, so the catch leaves the grid as it was.
				int[] indexes = saved.Split(',').Select(int.Parse).ToArray();
				// Together these checks accept only a permutation of 0 to n-1 whose length matches
				// the current column count.
				if(indexes.Length != dg.Columns.Count || indexes.Distinct().Count() != indexes.Length || indexes.Any(i => i < 0 || i >= indexes.Length)) return;
				// Placed from the first display position on, so each move leaves the earlier ones in place.
				for(int position=0; position<indexes.Length; position++) {
					// For "1,2,0": position 0 gets column 2, position 1 gets column 0, position 2
					// gets column 1.
					dg.Columns[Array.IndexOf(indexes, position)].DisplayIndex = position;
				}
			} catch(Exception ex) {
				Func.SystemLogger(Define.LogStatus.DEBUG, obj, ex.Message);
				Func.SystemLogger(Define.LogStatus.DEBUG, obj, ex.StackTrace);
			}
		}
		
		/// <summary>Accounts ("BrokerID-Account") or brokers that may not place orders.</summary>
		public static List<string> account_is_disable_order = new List<string>();
		
		/// <summary>Multi-account matched orders by key.</summary>
		public static Dictionary<string, FakeCombination> dict_fakeCombination = new Dictionary<string, FakeCombination>();
		
		/// <summary>Whole-number order settings by section and key, in the user's UserSetting.ini.</summary>
		public static class CommonIni {
			/// <summary>
			/// Returns the parsed value when the entry is a whole number, and defaultValue when it
			/// is missing or not one. "12" gives 12, while "1.5" or "" gives defaultValue.
			/// </summary>
			public static int GetInt(string section, string key, int defaultValue) {
				int value;
				return int.TryParse(Util.ReadString(section, key, "", Prop.AppRootPath + "UserSetting.ini"), out value) ? value : defaultValue;
			}
		}
		
		/// <summary>
		/// Maps a price to a color code: 0 plain, 1 above reference, 2 below reference, 3 at or
		/// above the upper limit, 4 at or below the lower limit.
		/// </summary>
		public static int getColorType(int type, Int64 value, Int64 reference, Int64 upper, Int64 lower) {
			// Int64.MinValue marks a missing price, which gets code 0 whatever the type.
			if (value == Int64.MinValue) return 0; // 空白
			
			// The limit colors need real limits. If upper or lower is 0 or Int64.MinValue, type
			// falls back to 0. With upper 110 and lower 90, type 1 is kept.
			if(!(upper != 0 && lower != 0 && upper != Int64.MinValue) || lower == Int64.MinValue) type = 0; // 有upper lower 或是 lower = 0 才有漲跌停 , lower=Int64.MinValue 挑為0
			
			// A zero price, or one equal to reference, is plain. With reference 100, a price of
			// 105 gives 1 and 95 gives 2.
			if (type == 0) { //一般顏色
				if (value == 0) return 0; //白色
				else if (value == reference) return 0; //白色
				else if (value > reference) return 1; //漲紅色
				else if (value < reference) return 2; //跌緣色
				else return 0;
			} else if (type == 1) {
				//漲停 跌停
				if (value == 0) return 0; //白色
				else if (value == reference) return 0; //白色
				else if (value >= upper) return 3; //粉紅色 漲停
				else if (value <= lower) return 4; //藏青色 跌停
				else if (value > reference) return 1; //漲紅色
				else if (value < reference) return 2; //跌緣色
				else return 0;
			} else if (type == 2) {
				// Type 2, like any type other than 0 or 1, always gives 0.
				return 0; //灰色
			} else {
				return 0;
			}
		}
		
		/// <summary>
		/// Resolves the underlying symbol for symbol. It uses the cache first, then
		/// Util.GetInstrumentInfo, checking the month with Quote.SymbolLookup. The result is stored
		/// in dict_product_underlying.
		/// </summary>
		public static string GetUnderlying(string symbol) {
			string underlying = "";
			try {
			
			// 先找快取
			string[] aryS = symbol.Split('.');
			string product = "";
			// The cache key is the first five dot-separated parts; a symbol with fewer than five
			// parts gets no key to look up.
			if(aryS.Length >= 5) product = aryS[0] + "." + aryS[1] + "." + aryS[2] + "." + aryS[3] + "." + aryS[4];
			// A cache hit returns without calling the instrument or quote APIs.
			if (product != "" && dict_product_underlying.ContainsKey(product)) return dict_product_underlying[product];
			
			// 直接使用api返回資料
			Util.InstrumentInfo info = Util.GetInstrumentInfo(symbol);
			// The instrument's underlying is the base name; the month part is added below when the
			// symbol has one.
			underlying = info.Underlying;
			
			// underlying是近月 current month不一定存在 需要改成遠月
			// 先假設所有底層都一樣
			string[] symbolArray = symbol.Split('.');
			int yearmonth = 0;
			// The fifth part is read as yyyymm. The first guess is the underlying with the same
			// month. If lookup finds nothing, the month is rounded up to the next multiple of 3.
			// For example, 202405 becomes 202406, 202403 becomes 202406, and 202412 becomes 202503.
			if (symbolArray.Length > 4 && int.TryParse(symbolArray[4], out yearmonth)) {
				int year = yearmonth / 100;
				int month = yearmonth % 100;
				month = (month / 3 + 1) * 3;
				if (month > 12) { month -= 12; year++; }
				// The first try uses the symbol's own yyyymm part unchanged.
				underlying = info.Underlying + "." + yearmonth;
				// An empty lookup result means the quote API knows no such symbol, and the
				// rounded-up month is used instead.
				List<string> list_lookup = Quote.SymbolLookup(UserControl4.QuoteAPI, 0, underlying);
				if (list_lookup.Count == 0) { // Lookup不到轉成遠月
					underlying = info.Underlying + "." + year + month.ToString("D2");
					Func.SystemLogger(Define.LogStatus.SYSTEM, null, "[GetUnderlying] symbol=" + symbol + " underlying=" + underlying);
				}
			}
			
			// Stored even when the symbol had no month part, in which case the value is the plain
			// instrument underlying.
			dict_product_underlying[product] = underlying;
			} catch(Exception ex) { Func.SystemLogger(Define.LogStatus.DEBUG, null, ex.Message + Environment.NewLine + ex.StackTrace); }
			// On an exception the value is whatever had been set so far: "" if the failure came
			// before the instrument lookup.
			return underlying;
		}
	}
	
	/// <summary>A multi-account matched order: its master account and the key its slave orders carry.</summary>
	public class FakeCombination {
		public string master_account = "";
		public string slave_combine_order = "";
	}
}
