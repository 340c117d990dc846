/*
 * Restores how the option quote grids look: header texts from resources, per-column visibility and
 * display order for the Call, Put and combination grids from app common properties, and a shared
 * font size. Visibility and order are saved as comma-separated strings indexed by column. When
 * fewer entries are saved than a grid has columns, the missing columns are padded as hidden and
 * their indices are added to the order string before the order is applied. Any exception ends the
 * remaining steps and is logged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace RenteTo
{
    /// <summary>
    /// Interaction logic for TQuote.xaml
    /// </summary>
    public partial class TQuote : UserControl
    {
        private void RestoreColumnSetting()
        {
            try
            {
                text_Call.Text = Func.GetResource("RenteTo.k0220", "買權 (Call)").ToString();
                text_Put.Text = Func.GetResource("RenteTo.k0221", "賣權 (Put)").ToString();
                text_Com.Text = Func.GetResource("RenteTo.k0252", "賣權 (Put)").ToString();

                // Each visibility string holds one entry per column index. "0" collapses that
                // column and any other value shows it. An empty string leaves that grid's
                // visibility as it is.
                string _Call = Func.GetAppCommonProperty("RenteTo_ColumnVisibleCall", "").ToString();
                string _Put = Func.GetAppCommonProperty("RenteTo_ColumnVisiblePut", "").ToString();
                string _Com = Func.GetAppCommonProperty("RenteTo_ColumnVisibleCom", "").ToString();
                // In an order string, the entry at position i becomes the DisplayIndex of column
                // i.
                string _CallOrder = Func.GetAppCommonProperty("RenteTo_ColumnOrderCall", "").ToString();
                string _PutOrder = Func.GetAppCommonProperty("RenteTo_ColumnOrderPut", "").ToString();
                string _ComOrder = Func.GetAppCommonProperty("RenteTo_ColumnOrderCom", "").ToString();

                List<int> ShowColumnOfCall = new List<int>();

                if (_Call != "")
                {
                    string[] strCmd = _Call.Split(',');
                    List<string> strItem = new List<string>(strCmd);
                    if (strItem.Count < dataGrid_Call.Columns.Count)
                    {
                        // Call pads at the end. With 5 saved entries and 7 columns, i runs 1..2,
                        // adding "0","0" to the visibility list and ",5,6" to the order, so the
                        // new columns are hidden and shown last.
                        for (int i = 1; i <= dataGrid_Call.Columns.Count - strCmd.Length; i++)
                        {
                            strItem.Add("0");
                            _CallOrder = _CallOrder + ',' + (strCmd.Length - 1 + i); 
                        }
                    }
                    foreach (DataGridTextColumn colmn in dataGrid_Call.Columns)
                    {
                        int index = dataGrid_Call.Columns.IndexOf(colmn);
                        if (ShowColumnOfCall.Contains(index))
                        {
                            colmn.Visibility = Visibility.Collapsed;
                        }
                        else if (strItem.Count > index)
                        {
                            // Saved entries past the last column are never read.
                            colmn.Visibility = strItem[index] == "0" ? Visibility.Collapsed : Visibility.Visible;
                        }
                    }
                }

                List<int> ShowColumnOfPut = new List<int>();

                if (_Put != "")
                {
                    string[] strCmd = _Put.Split(',');
                    List<string> strItem = new List<string>(strCmd);

                    if (strItem.Count < dataGrid_Put.Columns.Count)
                    {
                        for (int i = 1; i <= dataGrid_Put.Columns.Count - strCmd.Length; i++)
                        {
                            // Put pads at the front instead. With 5 saved entries and 7 columns,
                            // two "0" entries go before the saved ones. The order string gets 5
                            // prepended, then 6 ahead of that, so it starts "6,5,".
                            strItem.Insert(0, "0");
                            _PutOrder = (strCmd.Length - 1 + i) + "," + _PutOrder;
                        }
                    }
                    foreach (DataGridTextColumn colmn in dataGrid_Put.Columns)
                    {
                        int index = dataGrid_Put.Columns.IndexOf(colmn);
                        // For the Put and combination grids this list is checked with the index
                        // counted from the right end, (Count - 1) - index, not from the left as
                        // for Call.
                        if (ShowColumnOfPut.Contains((dataGrid_Put.Columns.Count - 1) - index))
                        {
                            colmn.Visibility = Visibility.Collapsed;
                        }
                        else if (strItem.Count > index)
                        {
                            colmn.Visibility = strItem[index] == "0" ? Visibility.Collapsed : Visibility.Visible;
                        }
                    }
                }


                List<int> ShowColumnOfCom = new List<int>();

                if (_Com != "")
                {
                    string[] strCmd = _Com.Split(',');
                    List<string> strItem = new List<string>(strCmd);
                    if (strItem.Count < dataGrid_Com.Columns.Count)
                    {
                        for (int i = 1; i <= dataGrid_Com.Columns.Count - strCmd.Length; i++)
                        {
                            // Same front padding as the Put grid: hidden entries go first and the
                            // new indices are prepended in descending order.
                            strItem.Insert(0, "0");
                            _ComOrder = (strCmd.Length - 1 + i) + "," + _ComOrder;
                        }
                    }
                    foreach (DataGridTextColumn colmn in dataGrid_Com.Columns)
                    {
                        int index = dataGrid_Com.Columns.IndexOf(colmn);
                        if (ShowColumnOfCom.Contains((dataGrid_Com.Columns.Count - 1) - index))
                        {
                            colmn.Visibility = Visibility.Collapsed;
                        }
                        else if (strItem.Count > index)
                        {
                            colmn.Visibility = strItem[index] == "0" ? Visibility.Collapsed : Visibility.Visible;
                        }
                    }
                }

                if (_CallOrder != "")
                {
                    string[] s = _CallOrder.Split(',');
                    int[] display = new int[s.Length];
                    for (int i = 0; i < s.Length; i++)
                    {
                        // This inverts the saved map. For "2,0,1", display[2]=0, display[0]=1 and
                        // display[1]=2, so display[d] names the column that should sit at position
                        // d. A non-number, a repeated value or a value outside 0..Length-1 throws,
                        // and the font step below is skipped.
                        display[int.Parse(s[i])] = i;
                    }
                    // Columns are placed at position 0, then 1, and so on. The DataGrid shifts
                    // other columns when one DisplayIndex changes, and this order keeps every
                    // earlier placement final. The string must not list more entries than the grid
                    // has columns.
                    for (int i = 0; i < display.Length; i++)
                    {
                        dataGrid_Call.Columns[display[i]].DisplayIndex = i;
                    }
                }
                if (_PutOrder != "")
                {
                    string[] s = _PutOrder.Split(',');
                    int[] display = new int[s.Length];
                    for (int i = 0; i < s.Length; i++)
                    {
                        display[int.Parse(s[i])] = i;
                    }
                    for (int i = 0; i < display.Length; i++)
                    {
                        dataGrid_Put.Columns[display[i]].DisplayIndex = i;
                    }
                }

                if (_ComOrder != "")
                {
                    string[] s = _ComOrder.Split(',');
                    int[] display = new int[s.Length];
                    for (int i = 0; i < s.Length; i++)
                    {
                        display[int.Parse(s[i])] = i;
                    }
                    for (int i = 0; i < display.Length; i++)
                    {
                        dataGrid_Com.Columns[display[i]].DisplayIndex = i;
                    }
                }

                // Zero means no shared font size is set, so the sizes from the markup stay in
                // place.
                if (globalUserControl.mCommon.fontSize != 0)
                {
                    // The size is kept in the fontsize field as well as applied to the grids and
                    // header texts.
                    fontsize = globalUserControl.mCommon.fontSize;
                    
                    dataGrid_Price.FontSize = fontsize;

                    dataGrid_Call.FontSize = fontsize;

                    dataGrid_Put.FontSize = fontsize;

                    dataGrid_Com.FontSize = fontsize;

                    text_Call.FontSize = fontsize;
                    text_Put.FontSize = fontsize;
                    text_Com.FontSize = fontsize;

                    // 改變五檔、短線高度
                    foreach (PriceData priceData in globalUserControl.mCommon.priceDatas)
                        priceData.TechButtonHeight = fontsize;

                    // Bid/ask button heights in the Call, Put and combination row data follow the
                    // font size, so the rows grow with the text.
                    foreach (OptionData bidaskData in globalUserControl.mCommon.optionDatasCall)
                        bidaskData.BidAskButtonMaxHeight = fontsize;

                    foreach (OptionData bidaskData in globalUserControl.mCommon.optionDatasPut)
                        bidaskData.BidAskButtonMaxHeight = fontsize;

                    foreach (CombineData bidaskData in globalUserControl.mCommon.optionDatasCom)
                        bidaskData.BidAskButtonMaxHeight = fontsize;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with the message and stack trace and not rethrown. The
                // settings applied before the failure stay in effect.
                Func.SystemLogger(Define.LogStatus.ERROR, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        public void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
