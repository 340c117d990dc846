/*
 * Part of the OrderBox control. It sends COVER_QTY general queries through MutilControl.TradeAPI
 * for every account tied to the current broker and account, but only when the symbol contains
 * ".SSE." and an underlying is set. It collapses or shows quote-grid rows depending on which
 * bid/ask levels have data. getColorType maps a value to a colour code against reference and limit
 * prices. The position-effect combo box sets m_positionEffect and the buy/sell button states, then
 * refreshes the market buttons.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Markup;
using I4Framework;

namespace NewOrderBox
{
  /// <summary>
  /// OrderBox.xaml 的互動邏輯
  /// </summary>
  public partial class OrderBox : UserControl, IComponentConnector, IStyleConnector
	{
		public void DoCoverQty_Underlying()
		{
			try
			{
				// Cleared on every call, before any check, so the dictionary is empty even when
				// the symbol does not qualify and no query is sent.
				MutilControl.dict_enable_cover_qty.Clear();
				if (this.m_symbol.Contains(".SSE.") && this.symbol_underlying != "" && !string.IsNullOrEmpty(this.m_brokerid) && !string.IsNullOrEmpty(this.m_account))
				{
					List<string> list = new List<string>();
					// Accounts are keyed as broker-account, for example "B1-A1". If a group exists
					// for that key, each of its members is queried; otherwise only the key itself
					// is.
					if (MutilControl.accountGroupDetail.ContainsKey(this.m_brokerid + "-" + this.m_account))
					{
						list = MutilControl.accountGroupDetail[this.m_brokerid + "-" + this.m_account].ToList<string>();
					}
					else
					{
						list.Add(this.m_brokerid + "-" + this.m_account);
					}
					foreach (string text in list)
					{
						string param = "SYMBOL=";
						string text2 = "COVER_QTY";
						// With no TradeAPI, that member is skipped without a query or a log line.
						if (MutilControl.TradeAPI != null)
						{
							int returnCode = 0;
							MutilControl.TradeAPI.GeneralQuery(returnCode, text2, param, 1, text);
							Func.SystemLogger(Define.LogStatus.FUNC, this, new string[]
							{
								"[DoCoverQty_Underlying] GeneralQuery queryName=" + text2 + " param=" + param + " accMask=" + text
							});
						}
					}
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.ERROR, this, new string[]
				{
					ex.Message + Environment.NewLine + ex.StackTrace
				});
			}
		}

		private void ShowHideBidAsk()
		{
			// The work is queued on the control's dispatcher, so it may be called from any thread,
			// and the method returns before the rows change.
			base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
			{
				try
				{
					// Grid rows 5 to 8 hold bid/ask levels 1 to 4. A row collapses only when both
					// sides are exactly empty strings; a null side fails the comparison and leaves
					// the row auto-sized.
					bool flag = symbolData.Bid1 == "" && symbolData.Ask1 == "";
					if (flag)
					{
						grid_quote.RowDefinitions[5].Height = new GridLength(0.0);
					}
					else
					{
						grid_quote.RowDefinitions[5].Height = new GridLength(1.0, GridUnitType.Auto);
					}
					flag = symbolData.Bid2 == "" && symbolData.Ask2 == "";
					if (flag)
					{
						grid_quote.RowDefinitions[6].Height = new GridLength(0.0);
					}
					else
					{
						grid_quote.RowDefinitions[6].Height = new GridLength(1.0, GridUnitType.Auto);
					}
					flag = symbolData.Bid3 == "" && symbolData.Ask3 == "";
					if (flag)
					{
						grid_quote.RowDefinitions[7].Height = new GridLength(0.0);
					}
					else
					{
						grid_quote.RowDefinitions[7].Height = new GridLength(1.0, GridUnitType.Auto);
					}
					flag = symbolData.Bid4 == "" && symbolData.Ask4 == "";
					if (flag)
					{
						grid_quote.RowDefinitions[8].Height = new GridLength(0.0);
					}
					else
					{
						grid_quote.RowDefinitions[8].Height = new GridLength(1.0, GridUnitType.Auto);
					}
				}
				catch (Exception ex)
				{
					Func.SystemLogger(Define.LogStatus.ERROR, this, new string[]
					{
						ex.Message + Environment.NewLine + ex.StackTrace
					});
				}
			}));
		}

		public static int getColorType(int type, long value, long reference, long upper, long lower)
		{
			int result;
			// long.MinValue marks a missing value and always yields 0.
			if (value == long.MinValue)
			{
				result = 0;
			}
			else
			{
				// Missing limits (0 or long.MinValue) force the simple comparison, so codes 3 and
				// 4 can only come from type 1 with both limits present.
				if (upper == 0L || lower == 0L || upper == long.MinValue || lower == long.MinValue)
				{
					type = 0;
				}
				// Codes: 0 for unchanged, zero or unknown type; 1 above reference; 2 below
				// reference. For example, value 105 with reference 100 gives 1.
				if (type == 0)
				{
					bool flag4 = value == 0L;
					if (flag4)
					{
						result = 0;
					}
					else
					{
						flag4 = (value == reference);
						if (flag4)
						{
							result = 0;
						}
						else
						{
							flag4 = (value > reference);
							if (flag4)
							{
								result = 1;
							}
							else
							{
								flag4 = (value < reference);
								if (flag4)
								{
									result = 2;
								}
								else
								{
									result = 0;
								}
							}
						}
					}
				}
				else
				{
					if (type == 1)
					{
						bool flag6 = value == 0L;
						if (flag6)
						{
							result = 0;
						}
						else
						{
							flag6 = (value == reference);
							if (flag6)
							{
								result = 0;
							}
							else
							{
								// The upper limit is tested before the lower, and both before the
								// plain comparison. With reference 100, upper 110 and lower 90:
								// value 110 gives 3, 90 gives 4, 95 gives 2.
								flag6 = (value >= upper);
								if (flag6)
								{
									result = 3;
								}
								else
								{
									flag6 = (value <= lower);
									if (flag6)
									{
										result = 4;
									}
									else
									{
										flag6 = (value > reference);
										if (flag6)
										{
											result = 1;
										}
										else
										{
											flag6 = (value < reference);
											if (flag6)
											{
												result = 2;
											}
											else
											{
												result = 0;
											}
										}
									}
								}
							}
						}
					}
					else
					{
						result = 0;
					}
				}
			}
			return result;
		}

    private void combobox_PositionEffect_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				// Resetting first means a selection without a ComboBoxItem tag leaves the effect
				// empty and the button states unchanged.
				this.m_positionEffect = "";
				bool flag = this.combobox_PositionEffect.SelectedItem is ComboBoxItem && (this.combobox_PositionEffect.SelectedItem as ComboBoxItem).Tag != null;
				if (flag)
				{
					this.m_positionEffect = (this.combobox_PositionEffect.SelectedItem as ComboBoxItem).Tag.ToString();
					// Tag "10" disables buy only, "11" disables sell only, and any other tag
					// enables both.
					flag = ((this.combobox_PositionEffect.SelectedItem as ComboBoxItem).Tag.ToString() == "10");
					if (flag)
					{
              this.btn_buy.IsEnabled = false;
              this.btn_sell.IsEnabled = true;
          }
					else
					{
            flag = ((this.combobox_PositionEffect.SelectedItem as ComboBoxItem).Tag.ToString() == "11");
              if (flag)
							{
                this.btn_buy.IsEnabled = true;
                this.btn_sell.IsEnabled = false;
              }
							else
							{
                this.btn_buy.IsEnabled = true;
                this.btn_sell.IsEnabled = true;
              }
					}
				}
				// Runs whether or not a tag was found, so the market buttons are refreshed on
				// every selection change.
				this.SetBuySellMarketButton();
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.ERROR, this, new string[]
				{
					ex.Message + Environment.NewLine + ex.StackTrace
				});
			}
		}
    }
}
