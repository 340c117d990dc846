/*
 * Tracks which chart rows need their value scale recalculated, pushes indicator data and live
 * quotes into the indicator controls, and cancels quote subscriptions. Rows of fixed-range
 * controls are collected in m_chgLimitList, while mapScaleMaxList and mapScaleMinList hold per-row
 * scale bounds whose absence reads as sentinel extremes. Data loads and cancellation are
 * marshalled onto the control's Dispatcher and block the caller until done, while live updates are
 * queued without waiting. Draw requests merge into a pending count and flags. Cancelling enqueues
 * an unsubscribe job that runs at once only when no other instance holds the shared recovery slot;
 * otherwise it waits on a timer.
 */
using I4Framework;
using I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TCoreAPI;
using MelneTec.ValleTix.Components.Base;
using MelneTec.ValleTix.Container;
using MelneTec.ValleTix.Define;
using MelneTec.ValleTix.Util.Define;

namespace MelneTec.ValleTix.Controller
{
	public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
	{
		private void SetViewDataList(bool isReal)
		{
			// isReal false means a data reload, so scale bounds are dropped to be rebuilt; isReal
			// true keeps the bounds and only resets the changed-row list before controls
			// re-register.
			bool flag = !isReal;
			if (flag)
			{
				this.mapScaleMaxList.Clear();
				this.mapScaleMinList.Clear();
			}
			else
			{
				this.m_chgLimitList.Clear();
			}
			// Skipped during shutdown or before indicators exist; background and foundation
			// controls are excluded, so only indicator controls are checked.
			bool flag2 = this.isCloseing || this.techList == null;
			if (!flag2)
			{
				foreach (BaseControl baseControl in this.techList)
				{
					bool flag3 = baseControl is Background;
					if (!flag3)
					{
						bool flag4 = baseControl is Foundation;
						if (!flag4)
						{
							this.TC_SetViewLimit(baseControl, isReal);
						}
					}
				}
			}
		}

		/// <summary>
		/// Recomputes one row's view limits and, when isAdd is false, flags the row in
		/// m_chgLimitList if its scale bounds differ from before. The lock is taken on
		/// mapScaleMaxList, so other code guarding the maps must lock the same dictionary.
		/// </summary>
		public void TC_SetRowViewLimit(int irow, bool isAdd)
		{
			try
			{
				Dictionary<int, double> dictionary = this.mapScaleMaxList;
				lock (dictionary)
				{
					// Old bounds default to 0.0 for a row with no entry, while the getters return
					// double.MinValue and double.MaxValue for a missing row; e.g. a row absent
					// before and after compares 0.0 with double.MinValue and is flagged as
					// changed.
					double num = 0.0;
					double num2 = 0.0;
					bool flag = !isAdd;
					if (flag)
					{
						bool flag2 = this.mapScaleMaxList.ContainsKey(irow);
						if (flag2)
						{
							num = this.TC_GetScaleMax(irow);
						}
						bool flag3 = this.mapScaleMinList.ContainsKey(irow);
						if (flag3)
						{
							num2 = this.TC_GetScaleMin(irow);
						}
					}
					this.mapScaleMaxList.Remove(irow);
					this.mapScaleMinList.Remove(irow);
					// Clearing here leaves only rows touched by this call flagged afterward.
					this.m_chgLimitList.Clear();
					foreach (BaseControl baseControl in this.techList)
					{
						// Only controls on irow are re-evaluated; other rows keep their bounds.
						bool flag4 = irow != baseControl.TC_row;
						if (!flag4)
						{
							this.TC_SetViewLimit(baseControl, isAdd);
						}
					}
					bool flag5 = !isAdd;
					if (flag5)
					{
						bool flag6 = num != this.TC_GetScaleMax(irow) || num2 != this.TC_GetScaleMin(irow);
						if (flag6)
						{
							this.m_chgLimitList.Add(irow);
						}
					}
				}
			}
			catch (Exception e)
			{
				this.SystemLogger(LogStatus.LOG_LEVEL_ERROR, this, new string[]
				{
					e.StackTrace
				});
			}
		}

		/// <summary>
		/// Flags tech's row when the control has a fixed view range and price data exists; the
		/// Contains check keeps each row in the list at most once.
		/// </summary>
		public void TC_SetViewLimit(BaseControl tech, bool isAdd)
		{
			// viewMax and viewMin both 0.0 means no fixed range was set, so the row is left alone.
			bool flag = tech.TC_viewMax == 0.0 && tech.TC_viewMin == 0.0;
			if (!flag)
			{
				bool flag2 = this.KDataList.Count < 1;
				if (!flag2)
				{
					bool flag3 = isAdd && !this.m_chgLimitList.Contains(tech.TC_row);
					if (flag3)
					{
						this.m_chgLimitList.Add(tech.TC_row);
					}
				}
			}
		}

		/// <summary>
		/// Returns false only if an exception escapes; TC_SetRowViewLimit logs its own errors, so a
		/// false result comes from TC_DrawChangeViews.
		/// </summary>
		public bool TC_IsReDrawChart(int irow)
		{
			bool result;
			try
			{
				this.TC_SetRowViewLimit(irow, false);
				this.TC_DrawChangeViews();
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
			return result;
		}

		public void ReDrawChart(int irow)
		{
			// The row is marked before redrawing, so a repeat call for the same row does nothing
			// while it is still listed.
			bool flag = !this.m_chgLimitList.Contains(irow);
			if (flag)
			{
				this.m_chgLimitList.Add(irow);
				this.TC_IsReDrawChart(irow);
			}
		}

		public double TC_GetScaleMax(int irow)
		{
			// double.MinValue for a missing row lets any real maximum compare above it;
			// TC_GetScaleMin mirrors this with double.MaxValue.
			return this.mapScaleMaxList.ContainsKey(irow) ? this.mapScaleMaxList[irow] : double.MinValue;
		}

		public double TC_GetScaleMin(int irow)
		{
			return this.mapScaleMinList.ContainsKey(irow) ? this.mapScaleMinList[irow] : double.MaxValue;
		}

		/// <summary>
		/// An exception from one control is logged here, so the caller's loop carries on with the
		/// next control.
		/// </summary>
		public void TC_SetTechData(BaseControl tech, bool refreshData = false)
		{
			try
			{
				tech.TC_SetTechData(refreshData);
			}
			catch (Exception e)
			{
				this.SystemLogger(LogStatus.LOG_LEVEL_ERROR, this, new string[]
				{
					e.StackTrace
				});
			}
		}

		public void SetTechData(bool refreshData)
		{
			// Send priority runs ahead of pending UI work, and Wait blocks the caller until every
			// indicator has its data, so the limit rebuild below sees fresh values.
			this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(delegate ()
			{
				bool flag = this.techList != null;
				if (flag)
				{
					try
					{
						foreach (BaseControl baseControl in this.techList)
						{
							bool flag2 = baseControl is Background;
							if (!flag2)
							{
								bool flag3 = baseControl is Foundation;
								if (!flag3)
								{
									this.TC_SetTechData(baseControl, refreshData);
								}
							}
						}
					}
					catch (Exception e)
					{
						this.SystemLogger(LogStatus.LOG_LEVEL_ERROR, this, new string[]
						{
							e.StackTrace
						});
					}
				}
			})).Wait();
			// Clears the scale bounds so they are rebuilt from the new data.
			this.SetViewDataList(false);
			bool flag4 = refreshData;
			if (flag4)
			{
				// Only a full refresh announces the data count to listeners.
				Func.SendMessage(this, MessageType.MESSAGE_TO_RECEIVE_DATACOUNT, null, this.M_TechDataReady);
			}
		}

		public void QuoteDataDrawTechs(bool refreshData, bool redrawline = false)
		{
			// Requests are merged: the count is raised to at least 1 and flags are only switched
			// on, so a later call with false cannot cancel a pending refresh or redraw; this
			// method itself draws nothing.
			this.m_timerDrawTechs.Interval = TimeSpan.FromMilliseconds(100.0);
			bool flag = this.m_nDrawTechsCount < 1;
			if (flag)
			{
				this.m_nDrawTechsCount = 1;
			}
			bool flag2 = refreshData;
			if (flag2)
			{
				this.m_bDrawTechsRefreshData = refreshData;
			}
			bool flag3 = redrawline;
			if (flag3)
			{
				this.m_bDrawTechsReDrawLines = redrawline;
			}
		}

		/// <summary>
		/// Same merging as QuoteDataDrawTechs, but drawing starts at once through TimerDrawTechs
		/// with the given symbol.
		/// </summary>
		public void DrawTechs(bool refreshData, bool redrawline = false, string symbol = null)
		{
			bool flag = this.m_nDrawTechsCount < 1;
			if (flag)
			{
				this.m_nDrawTechsCount = 1;
			}
			bool flag2 = refreshData;
			if (flag2)
			{
				this.m_bDrawTechsRefreshData = refreshData;
			}
			bool flag3 = redrawline;
			if (flag3)
			{
				this.m_bDrawTechsReDrawLines = redrawline;
			}
			this.TimerDrawTechs(symbol);
		}

		private void SetRealTimeData(bool isAdd, string symbol)
		{
			// symbolList and allDataList are parallel lists matched by index, so nothing happens
			// unless they have the same non-zero length.
			bool flag = this.symbolList.Count != this.allDataList.Count || this.allDataList.Count == 0;
			if (!flag)
			{
				// Queued without waiting, so the caller returns before the controls update.
				this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate ()
				{
					bool flag2 = this.techList == null;
					if (!flag2)
					{
						bool flag3 = false;
						foreach (BaseControl baseControl in this.techList)
						{
							object obj = this.allDataList;
							// Locked per control so the data list cannot change between finding
							// the symbol's index and reading its last bar.
							lock (obj)
							{
								try
								{
									int i;
									// Linear search; when symbol is not found, i ends at
									// symbolList.Count and this control is skipped.
									for (i = 0; i < this.symbolList.Count; i++)
									{
										bool flag4 = this.symbolList[i].ToString() == symbol;
										if (flag4)
										{
											break;
										}
									}
									bool flag5 = i >= this.symbolList.Count || i >= this.allDataList.Count;
									if (!flag5)
									{
										// Last throws on an empty series; that exception is caught
										// and logged below.
										KData kData = this.allDataList[i].Last<KData>().Clone();
										baseControl.TC_SetRealTimeData(isAdd);
										bool flag6 = flag3;
										if (flag6)
										{
											ValleTixContainer valleTixContainer = this.TC_GetTechContainer(baseControl.TC_row);
											valleTixContainer.background.TC_ScaleInterface.TC_DrawScale(baseControl.TC_scaleMax, baseControl.TC_scaleMin, 6);
											valleTixContainer.background.TC_DrawTech();
											baseControl.TC_ScaleInterface.TC_DrawScale(baseControl.TC_scaleMax, baseControl.TC_scaleMin, 6);
											baseControl.TC_DrawTech();
										}
										else
										{
											// Only the last bar for symbol is redrawn rather than
											// the whole chart.
											baseControl.TC_RedrawLastBar(symbol);
										}
									}
								}
								catch (Exception e4)
								{
									this.SystemLogger(LogStatus.LOG_LEVEL_ERROR, this, new string[]
									{
										e4.StackTrace
									});
								}
							}
						}
						flag3 = false;
					}
				}));
			}
		}

		/// <summary>
		/// Unsubscribes a symbol's quotes and queues an unsubscribe job for its time range; type 0
		/// also drops the live and greeks subscriptions and clears today's data. Runs on the
		/// Dispatcher and blocks the caller; any exception, including a non-numeric stime or etime,
		/// resets IsOrderDataIng and is logged.
		/// </summary>
		private void CancelOrder(string symbol, string stime, string etime, int type = 0)
		{
			this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(delegate ()
			{
				try
				{
					this.SystemLogger(LogStatus.LOG_LEVEL_TRACE, this, new string[]
					{
						string.Concat(new object[]
						{
							this.m_Name,
							":CancelOrder Begin : ",
							symbol,
							"-",
							stime,
							"~",
							etime,
							"type=",
							type
						})
					});
					string text = "";
					GarviRex.DataParameters dataParameters = new GarviRex.DataParameters();
					// Symbols containing ".O." get security type 3, all others 9; type 3 leads to
					// the greeks unsubscribe below.
					bool flag = symbol.IndexOf(".O.") < 0;
					if (flag)
					{
						dataParameters.SecurityType = 9;
					}
					else
					{
						dataParameters.SecurityType = 3;
					}
					dataParameters.Symbol = symbol;
					bool flag2 = type == 0;
					if (flag2)
					{
						this.todayDataList.Clear();
						this.SystemLogger(LogStatus.LOG_LEVEL_TRACE, this, new string[]
						{
							"UnSub:" + symbol
						});
						text = TCoreAPI.Quote.UnSubSymbol(this.QuoteAPI, 1, symbol);
						// Greeks are unsubscribed only when UnSubSymbol returned a non-null
						// result.
						bool flag3 = text != null;
						if (flag3)
						{
							this.SystemLogger(LogStatus.LOG_LEVEL_TRACE, this, new string[]
							{
								string.Concat(new string[]
								{
									this.m_Name,
									":CancelOrder 取消即時訂閱:",
									symbol,
									", ",
									text
								})
							});
							bool flag4 = dataParameters.SecurityType == 3;
							if (flag4)
							{
								dataParameters.GreeksType = this.TC_GreeksType;
								Quote.UnSubGreeks(this.QuoteAPI, symbol, this.TC_GreeksType);
							}
							else
							{
								bool flag5 = dataParameters.SecurityType != 1;
								if (flag5)
								{
									// Symbols not of type 3 unsubscribe greeks only when the quote
									// API reports them as an underlying.
									bool flag6 = this.QuoteAPI.isUnderlying(symbol) == 1;
									if (flag6)
									{
										dataParameters.GreeksType = this.TC_GreeksType;
										Quote.UnSubGreeks(this.QuoteAPI, symbol, this.TC_GreeksType);
									}
								}
							}
						}
					}
					MelneTec.ValleTix.Controller.MultiMainControl.m_bQuoteAPIRecovering = false;
					QuoteAPIJob item = default(QuoteAPIJob);
					item.JobType = QuoteAPIJobType.UnsubQuote;
					item.DataParameters = dataParameters;
					// An empty time string becomes 0; otherwise int.Parse applies, e.g. "0900"
					// becomes 900.
					bool flag7 = stime == "";
					if (flag7)
					{
						dataParameters.StartTime = 0;
					}
					else
					{
						dataParameters.StartTime = int.Parse(stime);
					}
					bool flag8 = etime == "";
					if (flag8)
					{
						dataParameters.EndTime = 0;
					}
					else
					{
						dataParameters.EndTime = int.Parse(etime);
					}
					this.SystemLogger(LogStatus.LOG_LEVEL_TRACE, this, new string[]
					{
						string.Concat(new string[]
						{
							this.m_Name,
							":CancelOrder 取消回補訂閱:",
							symbol,
							"-",
							stime,
							"~",
							etime
						})
					});
					bool flag9 = this.m_type == 4;
					if (flag9)
					{
						item.DataType = 4;
					}
					else
					{
						item.DataType = 5;
					}
					this.SystemLogger(LogStatus.LOG_LEVEL_TRACE, this, new string[]
					{
						string.Concat(new string[]
						{
							this.m_Name,
							":CancelOrder Enqueue UnsubQuote:",
							symbol,
							"-",
							stime,
							"~",
							etime
						})
					});
					this.m_qQuoteAPIJobUnsub.Enqueue(item);
					// Static state shared by all instances: m_nRecoveringHashCode holds the
					// instance currently running quote jobs (0 for none) and
					// m_listRecoveringHashCode the waiting ones; the lock keeps the check and the
					// claim together.
					List<int> listRecoveringHashCode = MelneTec.ValleTix.Controller.MultiMainControl.m_listRecoveringHashCode;
					lock (listRecoveringHashCode)
					{
						// The slot is free or already owned by this instance, so it is claimed,
						// the retry timer stops and the queued jobs run now.
						bool flag10 = MelneTec.ValleTix.Controller.MultiMainControl.m_nRecoveringHashCode == 0 || MelneTec.ValleTix.Controller.MultiMainControl.m_nRecoveringHashCode == base.GetHashCode();
						if (flag10)
						{
							this.SystemLogger(LogStatus.LOG_LEVEL_TRACE, this, new string[]
							{
								string.Concat(new string[]
								{
									this.m_Name,
									":CancelOrder Start DoQuoteAPIJob:",
									symbol,
									"-",
									stime,
									"~",
									etime
								})
							});
							MelneTec.ValleTix.Controller.MultiMainControl.m_nRecoveringHashCode = base.GetHashCode();
							bool isEnabled = this.m_timerRecoverData.IsEnabled;
							if (isEnabled)
							{
								this.m_timerRecoverData.Stop();
							}
							this.DoQuoteAPIJob();
						}
						else
						{
							// Otherwise this instance is added to the waiting list once and the
							// recovery timer is started so the job runs later.
							bool flag11 = !MelneTec.ValleTix.Controller.MultiMainControl.m_listRecoveringHashCode.Contains(base.GetHashCode());
							if (flag11)
							{
								this.SystemLogger(LogStatus.LOG_LEVEL_TRACE, this, new string[]
								{
									string.Concat(new string[]
									{
										this.m_Name,
										":CancelOrder Wait DoQuoteAPIJob:",
										symbol,
										"-",
										stime,
										"~",
										etime
									})
								});
								MelneTec.ValleTix.Controller.MultiMainControl.m_listRecoveringHashCode.Add(base.GetHashCode());
								this.SystemLogger(LogStatus.LOG_LEVEL_TRACE, this, new string[]
								{
									"m_listRecoveringHashCode Add, " + MelneTec.ValleTix.Controller.MultiMainControl.m_listRecoveringHashCode.Count + " Code inside"
								});
								bool isEnabled2 = this.m_timerRecoverData.IsEnabled;
								if (!isEnabled2)
								{
									this.m_timerRecoverData.Start();
								}
							}
						}
					}
					this.SystemLogger(LogStatus.LOG_LEVEL_TRACE, this, new string[]
					{
						string.Concat(new object[]
						{
							this.m_Name,
							":CancelOrder End : ",
							symbol,
							"-",
							stime,
							"~",
							etime,
							"type=",
							type
						})
					});
				}
				catch (Exception e)
				{
					this.IsOrderDataIng = false;
					this.SystemLogger(LogStatus.LOG_LEVEL_ERROR, this, new string[]
					{
						e.StackTrace
					});
				}
			})).Wait();
		}
	}
}
