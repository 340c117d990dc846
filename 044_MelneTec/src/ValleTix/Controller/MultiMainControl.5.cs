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
		/// <summary>
		/// Lock order is nowList first and then allDataList. Any other path that takes both must
		/// use the same order, or the two can deadlock.
		/// </summary>
		public virtual void setNowData(string symbol, KData nowData, List<KData> oriList, List<KData> xList, List<KData> nowList, ref bool isAddData, ref bool bRedraw)
		{
			lock (nowList)
			{
				try
				{
					this.isSetNowData = true;
					// num becomes the symbol's position in symbolList. If the symbol is absent it
					// ends equal to Count, and the m_iOpenTimeList / m_iOpenTimeSpeList lookups
					// below will then throw, which the outer catch logs.
					int num = 0;
					while (num < this.symbolList.Count)
					{
						bool flag = this.symbolList[num] == symbol;
						if (flag)
						{
							break;
						}
						num++;
					}
					// Work on a clone so the caller's nowData is never changed by the TA overrides
					// or the RateClose and Time fields set below.
					KData kData = nowData.Clone();
					kData.symbol = symbol;
					kData.VIX = this.realData.VIX;
					kData.VIX1 = this.realData.VIX1;
					kData.VIX2 = this.realData.VIX2;
					// Greeks and option interest are copied only when an implied volatility has
					// arrived. A zero ImpVol means no Greeks, so the values already on the tick
					// are kept.
					bool hasGreeks = this.realData.ImpVol > 0L;
					if (hasGreeks)
					{
						kData.ImpVol = this.realData.ImpVol;
						kData.Delta = this.realData.Delta;
						kData.Gamma = this.realData.Gamma;
						kData.Vega = this.realData.Vega;
						kData.Theta = this.realData.Theta;
						kData.Rho = this.realData.Rho;
						kData.CallOI = this.realData.CallOI;
						kData.CallVol = this.realData.CallVol;
						kData.PutOI = this.realData.PutOI;
						kData.PutVol = this.realData.PutVol;
					}
					// nowList buffers ticks only until the history is ready. It is capped at 1000
					// entries by dropping the oldest, so a slow history load cannot grow it
					// without bound.
					bool flag2 = !this.IsKDataReady;
					if (flag2)
					{
						nowList.Add(kData.Clone());
						bool flag3 = nowList.Count > 1000;
						if (flag3)
						{
							nowList.RemoveAt(0);
						}
					}
					object obj = this.allDataList;
					lock (obj)
					{
						// For these symbols on the trading date itself, the session open, high and
						// low override the tick's values. Zero and long.MinValue are treated as
						// "not set".
						bool isTradingDay = this.isTWFSymbol(symbol) && kData.utcDate == kData.TATRADINGDATE;
						if (isTradingDay)
						{
							bool hasOpen = kData.TAOPEN != 0L && kData.TAOPEN != long.MinValue;
							if (hasOpen)
							{
								kData.Open = kData.TAOPEN;
							}
							// High and low are only widened, never narrowed, so a stale session
							// value cannot shrink the bar.
							bool hasHigh = kData.TAHIGH != 0L && kData.TAHIGH != long.MinValue && kData.TAHIGH > kData.High;
							if (hasHigh)
							{
								kData.High = kData.TAHIGH;
							}
							bool hasLow = kData.TALOW != 0L && kData.TALOW != long.MinValue && kData.TALOW < kData.Low;
							if (hasLow)
							{
								kData.Low = kData.TALOW;
							}
						}
						// With no history yet, the first tick seeds all four global extremes.
						// Later ticks only widen them.
						bool flag5 = oriList.Count > 0;
						if (flag5)
						{
							bool flag6 = kData.High > this.TC_PriceMax_All;
							if (flag6)
							{
								this.TC_PriceMax_All = kData.High;
							}
							bool flag7 = kData.Low < this.TC_PriceMin_All;
							if (flag7)
							{
								this.TC_PriceMin_All = kData.Low;
							}
							bool flag8 = kData.Volume > this.TC_VolumeMax_All;
							if (flag8)
							{
								this.TC_VolumeMax_All = kData.Volume;
							}
							bool flag9 = kData.Volume < this.TC_VolumeMin_All;
							if (flag9)
							{
								this.TC_VolumeMin_All = kData.Volume;
							}
						}
						else
						{
							this.TC_PriceMax_All = kData.High;
							this.TC_PriceMin_All = kData.Low;
							this.TC_VolumeMax_All = kData.Volume;
							this.TC_VolumeMin_All = kData.Volume;
						}
						int num2 = kData.utcTime;
						DateTime dateTime = this.UtcToLocal(kData.utcDate, kData.utcTime);
						int num3 = (int)dateTime.DayOfWeek;
						// Bar time is the session open time, picked in priority order: the
						// special-open list, then the weekday-specific list when the new format
						// applies on that weekday, then the symbol's regular list. If none
						// applies, the tick's own utcTime is kept.
						bool flag10 = this.m_iOpenTimeSpe2.Count > 0;
						if (flag10)
						{
							num2 = this.m_iOpenTimeSpe2.First<int>();
						}
						else
						{
							bool flag11 = this.m_bNewFormatOCT && num3 == this.m_iNewFormatOCT;
							if (flag11)
							{
								num2 = this.m_iOpenTimeSpeList[num].First<int>();
							}
							else
							{
								bool flag12 = this.m_iOpenTimeList[num].Count > 0;
								if (flag12)
								{
									num2 = this.m_iOpenTimeList[num].First<int>();
								}
							}
						}
						kData.Time = string.Format("{0:HH:mm}", this.UtcToLocal(kData.utcDate, num2));
						int type = this.m_type;
						if (type != 0)
						{
							switch (type)
							{
							case 1:
							case 2:
							case 3:
							{
								// num4 is the row of allDataList whose first bar carries this
								// symbol. It assumes every row is non-empty, because [0] on an
								// empty row throws.
								int num4 = 0;
								while (num4 < this.allDataList.Count)
								{
									bool flag25 = this.allDataList[num4][0].symbol == kData.symbol;
									if (flag25)
									{
										break;
									}
									num4++;
								}
								// The rate base is the first non-zero close in the row, or 100
								// when the row has none. For example, a close of 10500 over a base
								// of 10000 gives RateClose 105.00.
								long num5 = 100L;
								for (int i = 0; i < this.allDataList[num4].Count; i++)
								{
									bool flag26 = this.allDataList[num4][i].Close != 0L;
									if (flag26)
									{
										num5 = this.allDataList[num4][i].Close;
										break;
									}
								}
								kData.RateClose = Math.Round((double)kData.Close / (double)num5 * 100.0, 2);
								bool flag27 = this.allDataList[num4].Count > 0;
								if (flag27)
								{
									KData kData2 = this.allDataList[num4].Last<KData>();
									DateTimeFormatInfo currentInfo = DateTimeFormatInfo.CurrentInfo;
									System.Globalization.Calendar calendar = currentInfo.Calendar;
									// num8 and num9 are period keys for the last bar and the new
									// tick, built from yyyyMMdd dates. For type 1 the key is the
									// week of year, using current-culture rules. For type 2,
									// 20240315 / 100 gives 202403. For type 3, 20240315 / 10000
									// gives 2024.
									int num8;
									int num9;
									bool flag28 = this.m_type == 1;
									if (flag28)
									{
										DateTime value = new DateTime(kData2.Date / 10000, kData2.Date / 100 % 100, kData2.Date % 100);
										num8 = calendar.GetWeekOfYear(value, currentInfo.CalendarWeekRule, currentInfo.FirstDayOfWeek);
										value = new DateTime(kData.Date / 10000, kData.Date / 100 % 100, kData.Date % 100);
										num9 = calendar.GetWeekOfYear(value, currentInfo.CalendarWeekRule, currentInfo.FirstDayOfWeek);
									}
									else
									{
										bool flag29 = this.m_type == 2;
										if (flag29)
										{
											num8 = kData2.Date / 100;
											num9 = kData.Date / 100;
										}
										else
										{
											bool flag30 = this.m_type == 3;
											if (flag30)
											{
												num8 = kData2.Date / 10000;
												num9 = kData.Date / 10000;
											}
											else
											{
												num8 = 0;
												num9 = 0;
											}
										}
									}
									kData2.Time = kData.Time;
									// Same period means the tick is merged into the last bar. A
									// new period appends only when the tick's date is later, so
									// late or out-of-order ticks are dropped.
									bool flag31 = num8 == num9;
									if (flag31)
									{
										kData.Time = string.Format("{0:HH:mm}", this.UtcToLocal(kData.utcDate, num2));
										bool flag32 = kData.Close > kData2.High;
										if (flag32)
										{
											kData2.High = kData.Close;
										}
										bool flag33 = kData.Close < kData2.Low;
										if (flag33)
										{
											kData2.Low = kData.Close;
										}
										kData2.Close = kData.Close;
										// Volume holds the cumulative volume of earlier days plus
										// the live session's volume. The previous session share
										// (TAVOL) is removed before the new one is added. For
										// example, 500 with TAVOL 200 and a new tick volume of 250
										// gives 550.
										kData2.Volume -= kData2.TAVOL;
										kData2.Volume += kData.Volume;
										kData2.TAVOL = kData.TAVOL;
										bool flag34 = this.realData.ImpVol > 0L;
										if (flag34)
										{
											kData2.ImpVol = this.realData.ImpVol;
											kData2.VIX = this.realData.VIX;
											kData2.Delta = this.realData.Delta;
											kData2.Gamma = this.realData.Gamma;
											kData2.Vega = this.realData.Vega;
											kData2.Theta = this.realData.Theta;
											kData2.Rho = this.realData.Rho;
											kData2.CallOI = this.realData.CallOI;
											kData2.CallVol = this.realData.CallVol;
											kData2.PutOI = this.realData.PutOI;
											kData2.PutVol = this.realData.PutVol;
										}
										this.allDataList[num4][this.allDataList[num4].Count - 1] = kData2;
										// A redraw is requested only when the tick leaves the
										// current visible price range. Otherwise the caller can
										// repaint just the last bar.
										bool flag35 = kData.High > this.TC_PriceMax || kData.Low < this.TC_PriceMin;
										if (flag35)
										{
											bRedraw = true;
										}
									}
									else
									{
										bool flag36 = kData.Date > this.allDataList[num4].Last<KData>().Date;
										if (flag36)
										{
											this.SystemLogger(LogStatus.LOG_LEVEL_TRACE, this, new string[]
											{
												string.Concat(new object[]
												{
													"WeekMonth K Change Date ---> Last Date:",
													kData2.Date,
													" Last Week:",
													num8,
													", Now Date : ",
													kData.Date,
													" Now Week:",
													num9
												})
											});
											// This string is built and then discarded. The day-bar
											// branch below logs the same text.
											string.Format("REALTIME-Tick:{0},{1},{2},{3},{4},{5},{6},{7},{8}", new object[]
											{
												symbol,
												kData.utcDate,
												kData.utcTime,
												kData.Open,
												kData.High,
												kData.Low,
												kData.Close,
												kData.Volume,
												this.allDataList[num].Last<KData>().todayVolume
											});
											this.allDataList[num4].Add(kData.Clone());
											bRedraw = true;
										}
									}
								}
								else
								{
									this.allDataList[num4].Add(kData.Clone());
									bRedraw = true;
								}
								break;
							}
							case 4:
								bool flag37 = this.setNowDataToMK(kData, this.allDataList, true);
								if (flag37)
								{
									bRedraw = true;
								}
								break;
							}
						}
						else
						{
							int num6 = 0;
							while (num6 < this.allDataList.Count)
							{
								bool flag13 = this.allDataList[num6][0].symbol == kData.symbol;
								if (flag13)
								{
									break;
								}
								num6++;
							}
							// Daily bars use the same rate base rule as the week, month and year
							// path: the first non-zero close, or 100.
							long num7 = 100L;
							for (int j = 0; j < this.allDataList[num6].Count; j++)
							{
								bool flag14 = this.allDataList[num6][j].Close != 0L;
								if (flag14)
								{
									num7 = this.allDataList[num6][j].Close;
									break;
								}
							}
							kData.RateClose = Math.Round((double)kData.Close / (double)num7 * 100.0, 2);
							bool flag15 = this.allDataList[num6].Count > 0;
							if (flag15)
							{
								KData kData3 = this.allDataList[num6].Last<KData>().Clone();
								DateTime localTime = this.UtcToLocal(kData3.utcDate, kData3.iOpenTime);
								// A close time of 240000 or more means the session ends after
								// midnight. For example, 260000 is reduced to 020000 and then
								// moved to the next day when it is not after the open.
								int num10 = kData3.iCloseTime;
								bool flag16 = num10 >= 240000;
								if (flag16)
								{
									num10 -= 240000;
								}
								DateTime dateTime2 = this.UtcToLocal(kData3.utcDate, num10);
								bool flag17 = localTime >= dateTime2;
								if (flag17)
								{
									dateTime2 = dateTime2.AddDays(1.0);
								}
								// Ticks dated before the last daily bar are ignored entirely.
								bool flag18 = kData3.Date <= kData.Date;
								if (flag18)
								{
									bool flag19 = kData3.Date == kData.Date;
									// On the same date the tick replaces the last bar, while
									// keeping the wider of the stored and incoming high and low.
									if (flag19)
									{
										kData.Date = kData3.Date;
										bool flag20 = kData3.High > kData.High;
										if (flag20)
										{
											kData.High = kData3.High;
										}
										bool flag21 = kData3.Low < kData.Low;
										if (flag21)
										{
											kData.Low = kData3.Low;
										}
										this.allDataList[num6][this.allDataList[num6].Count - 1] = kData.Clone();
										bool flag22 = kData.High > this.TC_PriceMax || kData.Low < this.TC_PriceMin;
										if (flag22)
										{
											bRedraw = true;
										}
									}
									else
									{
										bool flag23 = kData.Date > this.allDataList[num6].Last<KData>().Date;
										if (flag23)
										{
											this.SystemLogger(LogStatus.LOG_LEVEL_TRACE, this, new string[]
											{
												"Day K Change Date ---> Last Date:" + kData3.Date + ", Now Date : " + kData.Date
											});
											string linelogdata = string.Format("REALTIME-Tick:{0},{1},{2},{3},{4},{5},{6},{7},{8}", new object[]
											{
												symbol,
												kData.utcDate,
												kData.utcTime,
												kData.Open,
												kData.High,
												kData.Low,
												kData.Close,
												kData.Volume,
												this.allDataList[num].Last<KData>().todayVolume
											});
											this.SystemLogger(LogStatus.LOG_LEVEL_TRACE, this, new string[]
											{
												linelogdata
											});
											DateTime dateTime3 = kData3.dateTime;
											// Days between the last bar and the tick are filled
											// with copies of the last bar, one per day. Their utc
											// fields come from default(DateTime), so they can be
											// told apart from real bars.
											while (int.Parse(kData3.dateTime.AddDays(1.0).ToString("yyyyMMdd")) > int.Parse(kData.dateTime.ToString("yyyyMMdd")))
											{
												KData kData4 = kData3.Clone();
												dateTime3 = dateTime3.AddDays(1.0);
												kData4.Date = int.Parse(dateTime3.ToString("yyyyMMdd"));
												kData4.Time = dateTime3.ToString("HH:mm");
												DateTime emptyTime = default(DateTime);
												kData4.utcDate = int.Parse(emptyTime.ToString("yyyyMMdd"));
												kData4.utcTime = int.Parse(emptyTime.ToString("HHmmss"));
												// dateTime is rebuilt from the new date and time so
												// the next loop test sees the advanced day.
												kData4.dateTime = DateTime.Parse(this.TC_GetTimeFormat(kData4.Date.ToString(), 1) + " " + kData4.Time);
												this.allDataList[num6].Add(kData4.Clone());
												kData3 = kData4.Clone();
											}
											this.allDataList[num6].Add(kData.Clone());
											bRedraw = true;
										}
										else
										{
											this.allDataList[num6][this.allDataList[num6].Count - 1] = kData.Clone();
										}
									}
								}
							}
							else
							{
								this.SystemLogger(LogStatus.LOG_LEVEL_TRACE, this, new string[]
								{
									"First Day K Now Date : " + kData.Date
								});
								string linelogdata = string.Format("REALTIME-Tick:{0},{1},{2},{3},{4},{5},{6},{7},{8}", new object[]
								{
									symbol,
									kData.utcDate,
									kData.utcTime,
									kData.Open,
									kData.High,
									kData.Low,
									kData.Close,
									kData.Volume,
									this.allDataList[num].Last<KData>().todayVolume
								});
								this.SystemLogger(LogStatus.LOG_LEVEL_TRACE, this, new string[]
								{
									linelogdata
								});
								this.allDataList[num6].Add(kData.Clone());
								bRedraw = true;
							}
						}
						// The merged rows are recombined after every tick, and isSetNowData is
						// cleared on both the success path and the error path.
						this.CombineData("");
						this.isSetNowData = false;
					}
				}
				catch (Exception e)
				{
					this.SystemLogger(LogStatus.LOG_LEVEL_ERROR, this, new string[]
					{
						e.StackTrace
					});
					this.isSetNowData = false;
				}
			}
		}

		/// <summary>
		/// Nothing changes when no symbols are loaded.
		/// </summary>
		private void SetViewIndex()
		{
			bool flag = this.TC_SymbolCount == 0;
			if (!flag)
			{
				bool flag2 = this.m_viewDays >= 0;
				if (flag2)
				{
					this.m_oldIndex = this.m_index;
					// The view is the last m_viewDays bars, moved further left by any shift beyond
					// TC_KbarOffset. For example, with 500 bars, 100 view days, shift 30 and
					// offset 10, the index is 380. It is clamped at 0.
					this.m_index = this.oneSymbolDataCount - this.m_viewDays - ((this.m_shift > this.TC_KbarOffset) ? (this.m_shift - this.TC_KbarOffset) : 0);
					bool flag3 = this.m_index < 0;
					if (flag3)
					{
						this.m_index = 0;
					}
					this.m_count = this.m_viewDays;
				}
				else
				{
					// A negative m_viewDays shows every bar, and bar width is recomputed only when
					// the count actually changes.
					this.m_index = 0;
					bool flag4 = this.m_count != this.oneSymbolDataCount;
					if (flag4)
					{
						this.m_count = this.oneSymbolDataCount;
						this.SetBarWidth();
					}
				}
			}
		}

		private void SetViewDataList(bool isReal)
		{
			// A full rebuild clears the stored scale limits. A real-time update keeps them and
			// only resets the changed-row list.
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
		/// In update mode (isAdd false), the row's previous limits are captured before removal. The
		/// row is marked changed only if the recomputed limits differ from them.
		/// </summary>
		public void TC_SetRowViewLimit(int irow, bool isAdd)
		{
			try
			{
				// The lock on mapScaleMaxList also guards mapScaleMinList and m_chgLimitList
				// inside this method.
				Dictionary<int, double> dictionary = this.mapScaleMaxList;
				lock (dictionary)
				{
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
					this.m_chgLimitList.Clear();
					foreach (BaseControl baseControl in this.techList)
					{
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

		public void TC_SetViewLimit(BaseControl tech, bool isAdd)
		{
			// Controls with both view bounds at zero take no part in scaling, and nothing is set
			// for them.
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
			// A row already marked as changed is not redrawn again until the next draw clears the
			// list.
			bool flag = !this.m_chgLimitList.Contains(irow);
			if (flag)
			{
				this.m_chgLimitList.Add(irow);
				this.TC_IsReDrawChart(irow);
			}
		}

		public void TC_DrawChangeViews()
		{
			// isDrawChangeView is cleared as soon as the work is queued, so the guard covers only
			// the scheduling call, not the drawing itself.
			bool flag = this.isDrawChangeView || this.symbolList.Count == 0;
			if (!flag)
			{
				this.isDrawChangeView = true;
				this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate ()
				{
					try
					{
						foreach (BaseControl baseControl in this.techList)
						{
							int xRow = baseControl.TC_row;
							// Wait makes each control finish its scale and drawing before the next
							// one starts, so rows are drawn in techList order.
							baseControl.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate ()
							{
								try
								{
									double tmax = this.TC_GetScaleMax(xRow);
									double tmin = this.TC_GetScaleMin(xRow);
									baseControl.TC_ScaleInterface.TC_DrawScale(tmax, tmin, 6);
									baseControl.TC_DrawTech();
								}
								catch (Exception e)
								{
									this.SystemLogger(LogStatus.LOG_LEVEL_ERROR, this, new string[]
									{
										e.StackTrace
									});
								}
							})).Wait();
						}
						this.m_chgLimitList.Clear();
					}
					catch (Exception)
					{
						this.isDrawChangeView = false;
					}
				}));
				this.isDrawChangeView = false;
			}
		}

		/// <summary>
		/// When no limit is stored, the fallback is double.MinValue, so the first value set by
		/// TC_SetScaleMax always wins.
		/// </summary>
		public double TC_GetScaleMax(int irow)
		{
			return this.mapScaleMaxList.ContainsKey(irow) ? this.mapScaleMaxList[irow] : double.MinValue;
		}

		/// <summary>
		/// When no limit is stored, the fallback is double.MaxValue, so the first value set by
		/// TC_SetScaleMin always wins.
		/// </summary>
		public double TC_GetScaleMin(int irow)
		{
			return this.mapScaleMinList.ContainsKey(irow) ? this.mapScaleMinList[irow] : double.MaxValue;
		}

		//若小於則才替換
		public void TC_SetScaleMax(int irow, double value = -1.7976931348623157E+308)
		{
			// With no symbols, the row is forced to 0 first. A later value then replaces it only
			// if it is larger.
			bool flag = this.symbolList.Count == 0;
			if (flag)
			{
				this.mapScaleMaxList[irow] = 0.0;
			}
			// Infinite values are ignored, so an empty range cannot push the scale to infinity.
			bool flag2 = double.IsInfinity(value);
			if (!flag2)
			{
				bool flag3 = !this.mapScaleMaxList.ContainsKey(irow) || value > this.mapScaleMaxList[irow];
				if (flag3)
				{
					this.mapScaleMaxList[irow] = value;
				}
			}
		}

		//若大於才替換
		public void TC_SetScaleMin(int irow, double value = 1.7976931348623157E+308)
		{
			bool flag = this.symbolList.Count == 0;
			if (flag)
			{
				this.mapScaleMinList[irow] = 0.0;
			}
			// Zero is ignored as a minimum, so a row with no data does not pull the lower limit
			// down to 0.
			bool flag2 = value == 0.0;
			if (!flag2)
			{
				bool flag3 = !this.mapScaleMinList.ContainsKey(irow) || value < this.mapScaleMinList[irow];
				if (flag3)
				{
					this.mapScaleMinList[irow] = value;
				}
			}
		}

		private void SendListCount()
		{
			int num;
			bool flag = this.TC_SymbolCount == 0;
			if (flag)
			{
				// With no symbols, the count sent is the raw KDataList size. Otherwise it is the
				// per-symbol bar count.
				num = this.KDataList.Count;
			}
			else
			{
				num = this.oneSymbolDataCount;
			}
			int viewDays = this.m_viewDays;
			string param = string.Format("DataCount:{0}:{1}", num, viewDays);
			Func.SendMessage(this, MessageType.MESSAGE_TO_RECEIVE_DATACOUNT, param, this.M_ChangeSlider);
		}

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
			// The tech data is set on the UI thread at Send priority, and the caller blocks until
			// that is done, so SetViewDataList below reads fresh values.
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
			this.SetViewDataList(false);
			bool flag4 = refreshData;
			if (flag4)
			{
				Func.SendMessage(this, MessageType.MESSAGE_TO_RECEIVE_DATACOUNT, null, this.M_TechDataReady);
			}
		}

		public void QuoteDataDrawTechs(bool refreshData, bool redrawline = false)
		{
			// This only arms the 100 ms draw timer and raises flags. The flags are never lowered
			// here, so one timer tick handles every request made before it.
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
			// Unlike QuoteDataDrawTechs, this draws at once through TimerDrawTechs using the flags
			// just set.
			this.TimerDrawTechs(symbol);
		}

		private void SetRealTimeData(bool isAdd, string symbol)
		{
			// The update is skipped while symbolList and allDataList are out of step, because
			// index i is shared between them.
			bool flag = this.symbolList.Count != this.allDataList.Count || this.allDataList.Count == 0;
			if (!flag)
			{
				this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate ()
				{
					bool flag2 = this.techList == null;
					if (!flag2)
					{
						bool flag3 = false;
						foreach (BaseControl baseControl in this.techList)
						{
							object obj = this.allDataList;
							lock (obj)
							{
								try
								{
									int i;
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
										KData kData = this.allDataList[i].Last<KData>().Clone();
										baseControl.TC_SetRealTimeData(isAdd);
										// flag3 is never set to true here, so only the last bar is
										// redrawn.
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

		private void CancelOrder(string symbol, string stime, string etime, int type = 0)
		{
			// The caller blocks until the cancel has run on the UI thread at Send priority.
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
					// A symbol containing ".O." gets security type 3 and the Greeks unsubscribe
					// path. Any other symbol gets type 9.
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
					// Only type 0 drops the live subscription and today's buffered ticks. Every
					// type still queues the history unsubscribe below.
					bool flag2 = type == 0;
					if (flag2)
					{
						this.todayDataList.Clear();
						this.SystemLogger(LogStatus.LOG_LEVEL_TRACE, this, new string[]
						{
							"UnSub:" + symbol
						});
						text = TCoreAPI.Quote.UnSubSymbol(this.QuoteAPI, 1, symbol);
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
					// An empty start or end time is sent as 0.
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
					// The data type of the unsubscribe job follows the chart type: 4 for type 4,
					// and 5 for all others.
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
					List<int> listRecoveringHashCode = MelneTec.ValleTix.Controller.MultiMainControl.m_listRecoveringHashCode;
					lock (listRecoveringHashCode)
					{
						// Only one instance at a time runs the shared job queue, keyed by its hash
						// code. Others add themselves once to the waiting list and rely on
						// m_timerRecoverData to retry.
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
							// This instance takes ownership and stops its own retry timer before
							// running jobs directly, so the timer does not run them a second time.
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
					// A failure clears IsOrderDataIng, so a later request is not blocked by a
					// cancel that never finished.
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
