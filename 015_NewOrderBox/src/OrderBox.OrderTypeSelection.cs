/*
 * Reconfigures the order entry form each time an order type is picked in combobox_OrderType. The
 * selected item's Tag is stored as OrderType and chooses a case. Each case looks up the allowed
 * time-in-force codes in dict_orderTypeMatrix (tags 300 and 400 use
 * dict_orderTypeMatrix_synthetic) and writes seven visibility flags into orderData. It then picks
 * a default in combobox_TimeInForce, sizes the price, stop, market and limit rows, and pre-fills
 * prices from orderData quotes according to m_side. After the switch, app settings control the
 * protect-price row and the retry flags, then ShowHideIceberg and SetBuySellMarketButton run.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Linq;
using System.Windows.Input;
using System.Diagnostics;
using System.Windows.Media.Animation;
using I4Framework;

namespace NewOrderBox
{
    /// <summary>
    /// OrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class OrderBox : UserControl
    {


        /// <summary>
        /// Handles the selection change: resets shared fields, then applies the settings for the
        /// chosen tag. Control flow depends on state this handler does not own, such as orderData,
        /// m_side, price, IsTAS and the two order type matrices, so the result can differ for the
        /// same tag when that state changes.
        /// </summary>
        private void combobox_OrderType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Everything sits inside one try. A throw at any step stops the rest, including the
            // retry flags and the two calls at the end, and leaves the form partly switched to the
            // new type.
            try
            {
                // SelectedIndex is -1 while nothing is selected, for example when the items are
                // cleared or rebuilt. Returning here keeps the reads of SelectedItem and Tag below
                // from running on an empty selection.
                if (combobox_OrderType.SelectedIndex < 0) return;

                //予設
                this.text_stopPrice.Text = Func.GetResource("NewOrderBox.k08","Stop").ToString();
                // Height 0 collapses the protect-price row for every type. Only the block after
                // the switch reopens it, and only for tags 22, 23, 10 and 11 when the setting and
                // the symbol prefix allow it, so switching away from those tags hides the row
                // again.
                this.grid_protectPrice.Height = new GridLength(0);

                // The as cast gives null when SelectedItem is not a ComboBoxItem. The Tag access
                // on the next line then throws, the catch logs it, and the handler does nothing
                // else. A null Tag fails the same way.
                ComboBoxItem item = combobox_OrderType.SelectedItem as ComboBoxItem;
                // OrderType must be set before the switch. The protect-price block after the
                // switch reads OrderType, not the local item, to decide whether to show that row.
                this.OrderType = item.Tag.ToString();
                // Tags are matched as strings, so "1" and "01" are different. A tag with no case
                // runs only the resets above and the steps after the switch, and the time-in-force
                // flags and row heights keep the values from the previous selection.
                switch (item.Tag.ToString())
                {
                    // Tag "1" uses the "MARKET" entry of the matrix and shows a fixed market label
                    // in place of an editable price.
                    case ("1"):
                        { 
                            //市價委託
                            needSetPrice = false;
                            // If the matrix has no key for this type, the seven flags are not
                            // written. They keep whatever the previous selection set, and the
                            // default time-in-force below is then chosen from those old flags.
                            if (dict_orderTypeMatrix.ContainsKey("MARKET"))
                            {
                                // The list holds plain codes. Contains is an exact, case-sensitive
                                // match, so "ioc" in the matrix would not enable IOC.
                                List<string> timeInForceCollection = dict_orderTypeMatrix["MARKET"];

                                // Each of the seven flags is set from membership in the list. A
                                // code not in the list becomes Collapsed, so each flag ends up
                                // either Visible or Collapsed and never keeps an old value while
                                // the key exists.
                                if (timeInForceCollection.Contains("ROD")) { orderData.RODVisibility = Visibility.Visible; } else { orderData.RODVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("IOC")) { orderData.IOCVisibility = Visibility.Visible; } else { orderData.IOCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("FOK")) { orderData.FOKVisibility = Visibility.Visible; } else { orderData.FOKVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("OPG")) { orderData.OPGVisibility = Visibility.Visible; } else { orderData.OPGVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTC")) { orderData.GTCVisibility = Visibility.Visible; } else { orderData.GTCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTD")) { orderData.GTDVisibility = Visibility.Visible; } else { orderData.GTDVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GIS")) { orderData.GISVisibility = Visibility.Visible; } else { orderData.GISVisibility = Visibility.Collapsed; }
                            }

                            //預設TIF
                            if (orderData.IOCVisibility == Visibility.Visible)
                            {
                                // Market-style tags ("1", "20", "25") try IOC first, then FOK, GIS
                                // and ROD last. Example: a list of ROD and IOC selects index 1,
                                // not 0. The indices assume the combo box lists ROD at 0, IOC at
                                // 1, FOK at 2 and GIS at 6.
                                combobox_TimeInForce.SelectedIndex = 1;
                            }
                            else if (orderData.FOKVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 2;
                            }
                            else if (orderData.GISVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 6;
                            }
                            else if (orderData.RODVisibility == Visibility.Visible)
                            {
                                // If none of IOC, FOK, GIS or ROD is visible (for example only GTC
                                // is allowed), no branch runs and combobox_TimeInForce keeps its
                                // previous index.
                                combobox_TimeInForce.SelectedIndex = 0;
                            }


                            // An Auto height lets the price row size to its content. The stop,
                            // market and limit rows are set to 0 so that only one price area shows
                            // for a market order.
                            grid_price.Height = new GridLength(1, GridUnitType.Auto);
                            // The tick control is hidden because the price below cannot be edited,
                            // so there is nothing to step.
                            grid_tick.Visibility = Visibility.Collapsed;
                            grid_stopPrice.Height = new GridLength(0);
                            grid_marketPrice.Height = new GridLength(0);
                            grid_limitPrice.Height = new GridLength(0);
                            // The two price text boxes share the row. The read-only market box is
                            // shown and the editable textBox_price is collapsed, so its text stays
                            // as it was for a later switch back to a limit type.
                            textBox_price_market.Visibility = Visibility.Visible;
                            textBox_price.Visibility = Visibility.Collapsed;
                            // The label comes from the resource key "NewOrderBox.k09", with
                            // "Market" passed as the fallback text. ToString is called on the
                            // result, so a null return would throw into the catch.
                            this.textBox_price_market.Text = Func.GetResource("NewOrderBox.k09", "Market").ToString();
                            // Disabling the spinner stops any price stepping while the shown price
                            // is a label, not a number.
                            buttonSpinner_price.IsEnabled = false;
                        }
                        break;
                    // Tag "2" is the plain limit order. It is the only case that enables the
                    // editable price box and the spinner, and it pre-fills the price from the
                    // quotes. needSetPrice is not assigned here, so it keeps its prior value.
                    case ("2"):
                        {
                            //限價委託

                            if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                            {
                                // Tag "2" reads the "LIMIT" entry. Tags "15", "499", "599" and
                                // "699" read the same entry, so a change to it affects all five
                                // types.
                                List<string> timeInForceCollection = dict_orderTypeMatrix["LIMIT"];

                                // The same seven-flag mapping as the market case, now driven by
                                // the "LIMIT" list.
                                if (timeInForceCollection.Contains("ROD")) { orderData.RODVisibility = Visibility.Visible; } else { orderData.RODVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("IOC")) { orderData.IOCVisibility = Visibility.Visible; } else { orderData.IOCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("FOK")) { orderData.FOKVisibility = Visibility.Visible; } else { orderData.FOKVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("OPG")) { orderData.OPGVisibility = Visibility.Visible; } else { orderData.OPGVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTC")) { orderData.GTCVisibility = Visibility.Visible; } else { orderData.GTCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTD")) { orderData.GTDVisibility = Visibility.Visible; } else { orderData.GTDVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GIS")) { orderData.GISVisibility = Visibility.Visible; } else { orderData.GISVisibility = Visibility.Collapsed; }
                            }

                            //預設TIF
                            if (orderData.RODVisibility == Visibility.Visible)
                            {
                                // Limit-style tags check ROD first, then IOC, FOK and GIS.
                                // Example: a list of ROD and IOC selects index 0 here, while the
                                // market case would pick 1.
                                combobox_TimeInForce.SelectedIndex = 0;
                            }
                            else if (orderData.IOCVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 1;
                            }
                            else if (orderData.FOKVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 2;
                            }
                            else if (orderData.GISVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 6;
                            }


                            // The price row is shown at Auto height and the stop, market and limit
                            // rows are set to 0. This clears any layout left by a stop or touch
                            // type chosen before.
                            grid_price.Height = new GridLength(1, GridUnitType.Auto);
                            // The tick control is shown because the editable price can be stepped
                            // with the spinner enabled below.
                            grid_tick.Visibility = Visibility.Visible;
                            grid_stopPrice.Height = new GridLength(0);
                            grid_marketPrice.Height = new GridLength(0);
                            grid_limitPrice.Height = new GridLength(0);
                            textBox_price_market.Visibility = Visibility.Collapsed;
                            textBox_price.Visibility = Visibility.Visible;
                            // The spinner is enabled only in this case. Any other tag that was
                            // chosen before left it disabled.
                            buttonSpinner_price.IsEnabled = true;

                            // When IsTAS is set, no quote is copied in and the price box is only
                            // given a placeholder value.
                            if (IsTAS)
                            {
                                // Int64.MinValue marks a missing limit. Only when both the up and
                                // down limits are present does an empty price box get "0".
                                // Otherwise, or when the box already has text, it is left alone.
                                if (PriceUpLimit != Int64.MinValue && PriceDnLimit != Int64.MinValue)
                                    if (string.IsNullOrEmpty(textBox_price.Text)) textBox_price.Text = "0";
                            }
                            else
                            {
                                // The text values "0", "-" and "" count as no price. In that case
                                // a default is taken from the quotes. Any other value is treated
                                // as a price that was set and is copied as it is.
                                if (price == "0" || price == "-" || price == "")
                                {
                                    // m_side 2 takes Bid and m_side 1 takes Ask. Any other value,
                                    // such as 0, falls through to the last trade price.
                                    if (m_side == 2)
                                        textBox_price.Text = orderData.Bid;
                                    else if (m_side == 1)
                                        textBox_price.Text = orderData.Ask;
                                    else
                                    {
                                        // TryParse is used only to check that TradingPrice is
                                        // numeric. defPrice itself is not used. When the check
                                        // fails, the box keeps its previous text.
                                        decimal defPrice = 0;
                                        // Example: if TradingPrice is "-", the parse fails,
                                        // textBox_price keeps its earlier text, and the fallback
                                        // check below decides whether ReferencePrice replaces it.
                                        if (decimal.TryParse(orderData.TradingPrice, out defPrice))
                                        {
                                            textBox_price.Text = orderData.TradingPrice;
                                        }
                                    }

                                    // Any source that gave "0", "-" or "" is replaced by
                                    // ReferencePrice. Example: m_side 1 with Ask "-" first writes
                                    // "-", and then the box gets ReferencePrice, say "101.5". If
                                    // the kept old text was "99", ReferencePrice is not used.
                                    if (textBox_price.Text == "0" || textBox_price.Text == "-" || textBox_price.Text == "")
                                        textBox_price.Text = orderData.ReferencePrice;

                                }
                                else
                                {
                                    // Calling ToString on the stored value copies it into the box.
                                    // Example: a stored "25.30" shows as "25.30", unchanged.
                                    textBox_price.Text = price.ToString();
                                }
                            }

                        }
                        break;
                    // Tag "3" is a stop that becomes a market order. It reads "STOP" from the
                    // regular matrix, and tag "300" reads the same key from the synthetic matrix.
                    case ("3"):
                        {
                            //成交觸價下市價委託，不會揭露追價價量的STOP

                            if (dict_orderTypeMatrix.ContainsKey("STOP"))
                            {
                                // The "STOP" list drives the seven flags exactly as in the other
                                // cases. A missing key again leaves the previous flags in place.
                                List<string> timeInForceCollection = dict_orderTypeMatrix["STOP"];

                                if (timeInForceCollection.Contains("ROD")) { orderData.RODVisibility = Visibility.Visible; } else { orderData.RODVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("IOC")) { orderData.IOCVisibility = Visibility.Visible; } else { orderData.IOCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("FOK")) { orderData.FOKVisibility = Visibility.Visible; } else { orderData.FOKVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("OPG")) { orderData.OPGVisibility = Visibility.Visible; } else { orderData.OPGVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTC")) { orderData.GTCVisibility = Visibility.Visible; } else { orderData.GTCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTD")) { orderData.GTDVisibility = Visibility.Visible; } else { orderData.GTDVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GIS")) { orderData.GISVisibility = Visibility.Visible; } else { orderData.GISVisibility = Visibility.Collapsed; }
                            }

                            //預設TIF
                            if (orderData.RODVisibility == Visibility.Visible)
                            {
                                // Stop types use the ROD-first order. If none of the four flags is
                                // visible, the previous index stays.
                                combobox_TimeInForce.SelectedIndex = 0;
                            }
                            else if (orderData.IOCVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 1;
                            }
                            else if (orderData.FOKVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 2;
                            }
                            else if (orderData.GISVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 6;
                            }



                            // Height 0 hides the whole price row, including the tick control, text
                            // boxes and spinner. Their visibility and enabled state are not reset
                            // here, so they keep earlier values until a price-row type is chosen
                            // again.
                            grid_price.Height = new GridLength(0);
                            // The stop row and the market row are shown together at Auto height.
                            // The limit row stays at 0 because this stop ends in a market order.
                            grid_stopPrice.Height = new GridLength(1, GridUnitType.Auto);
                            grid_marketPrice.Height = new GridLength(1, GridUnitType.Auto);
                            grid_limitPrice.Height = new GridLength(0);



                            // The stop price is pre-filled with no empty-value fallback. Example:
                            // with m_side 2 and Bid "-", the stop box shows "-".
                            if (m_side == 2)
                                textBox_stopPrice.Text = orderData.Bid;
                            else if (m_side == 1)
                                textBox_stopPrice.Text = orderData.Ask;
                            else
                            {
                                // Any m_side other than 1 or 2 uses the last trade price, with no
                                // parse check here, unlike the limit case.
                                textBox_stopPrice.Text = orderData.TradingPrice;
                            }

                        }
                        break;
                    // Tag "4" is a stop that becomes a limit order. It uses the "STPLMT" key, and
                    // tag "400" reads the same key from the synthetic matrix.
                    case ("4"):
                        {
                            //成交觸價下限價委託，不會揭露追價價量的STPLMT

                            if (dict_orderTypeMatrix.ContainsKey("STPLMT"))
                            {
                                // The "STPLMT" list controls which time-in-force entries are
                                // offered. The flags are set the same way as in every other case.
                                List<string> timeInForceCollection = dict_orderTypeMatrix["STPLMT"];

                                if (timeInForceCollection.Contains("ROD")) { orderData.RODVisibility = Visibility.Visible; } else { orderData.RODVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("IOC")) { orderData.IOCVisibility = Visibility.Visible; } else { orderData.IOCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("FOK")) { orderData.FOKVisibility = Visibility.Visible; } else { orderData.FOKVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("OPG")) { orderData.OPGVisibility = Visibility.Visible; } else { orderData.OPGVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTC")) { orderData.GTCVisibility = Visibility.Visible; } else { orderData.GTCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTD")) { orderData.GTDVisibility = Visibility.Visible; } else { orderData.GTDVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GIS")) { orderData.GISVisibility = Visibility.Visible; } else { orderData.GISVisibility = Visibility.Collapsed; }
                            }

                            //預設TIF
                            if (orderData.RODVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 0;
                            }
                            else if (orderData.IOCVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 1;
                            }
                            else if (orderData.FOKVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 2;
                            }
                            else if (orderData.GISVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 6;
                            }


                            // The price row is hidden. The stop row and the limit row are shown,
                            // and the market row is set to 0, the reverse of the stop-market
                            // layout.
                            grid_price.Height = new GridLength(0);
                            grid_stopPrice.Height = new GridLength(1, GridUnitType.Auto);
                            grid_marketPrice.Height = new GridLength(0);
                            // The limit row shows textBox_limitPrice, which is filled below
                            // together with the stop price.
                            grid_limitPrice.Height = new GridLength(1, GridUnitType.Auto);

                            // Both the stop box and the limit box get the same quote for the side,
                            // so the user starts with a stop and a limit at one price. m_side 2
                            // uses Bid.
                            if (m_side == 2)
                            {
                                textBox_stopPrice.Text = orderData.Bid;
                                // Both boxes are filled from the same side, so the limit side gets
                                // the price on the same side as the stop.
                                textBox_limitPrice.Text = orderData.Bid;  // 2016/10/06 Bug 2253 [ios台股設定][停損限價單][點選跳板1報價]→停損限價單側限價帶入價格錯誤
                            }
                            else if (m_side == 1)
                            {
                                textBox_stopPrice.Text = orderData.Ask;
                                textBox_limitPrice.Text = orderData.Ask;  // 2016/10/06 Bug 2253 [ios台股設定][停損限價單][點選跳板1報價]→停損限價單側限價帶入價格錯誤
                            }
                            else
                            {
                                // When the side is neither 1 nor 2, both boxes take TradingPrice,
                                // which may be non-numeric text such as "-".
                                textBox_stopPrice.Text = orderData.TradingPrice;
                                textBox_limitPrice.Text = orderData.TradingPrice;  // 2016/10/06 Bug 2253 [ios台股設定][停損限價單][點選跳板1報價]→停損限價單側限價帶入價格錯誤
                            }
                        }
                        break;
                    // Tag "20" uses the "BST" matrix key. Its price is shown as the fixed text "-"
                    // instead of a resource label.
                    case ("20"):
                        {
                            //試揣買進   2016/1/26 Bug 1922 [ios客戶端][台股]下單板增加試揣單

                            needSetPrice = false;
                            // Only this tag reads "BST". A missing key leaves the previous flags,
                            // as in the other cases.
                            if (dict_orderTypeMatrix.ContainsKey("BST"))
                            {
                                List<string> timeInForceCollection = dict_orderTypeMatrix["BST"];

                                if (timeInForceCollection.Contains("ROD")) { orderData.RODVisibility = Visibility.Visible; } else { orderData.RODVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("IOC")) { orderData.IOCVisibility = Visibility.Visible; } else { orderData.IOCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("FOK")) { orderData.FOKVisibility = Visibility.Visible; } else { orderData.FOKVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("OPG")) { orderData.OPGVisibility = Visibility.Visible; } else { orderData.OPGVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTC")) { orderData.GTCVisibility = Visibility.Visible; } else { orderData.GTCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTD")) { orderData.GTDVisibility = Visibility.Visible; } else { orderData.GTDVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GIS")) { orderData.GISVisibility = Visibility.Visible; } else { orderData.GISVisibility = Visibility.Collapsed; }
                            }

                            //預設TIF
                            if (orderData.IOCVisibility == Visibility.Visible)
                            {
                                // Like the market tags "1" and "25", this case prefers IOC, then
                                // FOK, GIS and ROD last. Tag "21" uses the ROD-first order
                                // instead.
                                combobox_TimeInForce.SelectedIndex = 1;
                            }
                            else if (orderData.FOKVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 2;
                            }
                            else if (orderData.GISVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 6;
                            }
                            else if (orderData.RODVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 0;
                            }


                            // The layout matches the market case: the price row is shown with the
                            // read-only box, and the tick, stop, market and limit areas are
                            // hidden.
                            grid_price.Height = new GridLength(1, GridUnitType.Auto);
                            grid_tick.Visibility = Visibility.Collapsed;
                            grid_stopPrice.Height = new GridLength(0);
                            grid_marketPrice.Height = new GridLength(0);
                            grid_limitPrice.Height = new GridLength(0);
                            textBox_price_market.Visibility = Visibility.Visible;
                            textBox_price.Visibility = Visibility.Collapsed;
                            // The literal "-" is written, not a resource string, so this text is
                            // the same in every language.
                            textBox_price_market.Text = "-";
                            buttonSpinner_price.IsEnabled = false;

                        }
                        break;
                    // Tag "21" uses the "BSTL" key. Its layout matches tag "20", but its
                    // time-in-force default checks ROD first.
                    case ("21"):	
                        {
                            //試揣賣出  2016/1/26 Bug 1922 [ios客戶端][台股]下單板增加試揣單

                            needSetPrice = false;
                            // "BSTL" is a separate key from "BST", so the allowed time-in-force
                            // sets of the two tags can differ.
                            if (dict_orderTypeMatrix.ContainsKey("BSTL"))
                            {
                                List<string> timeInForceCollection = dict_orderTypeMatrix["BSTL"];

                                if (timeInForceCollection.Contains("ROD")) { orderData.RODVisibility = Visibility.Visible; } else { orderData.RODVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("IOC")) { orderData.IOCVisibility = Visibility.Visible; } else { orderData.IOCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("FOK")) { orderData.FOKVisibility = Visibility.Visible; } else { orderData.FOKVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("OPG")) { orderData.OPGVisibility = Visibility.Visible; } else { orderData.OPGVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTC")) { orderData.GTCVisibility = Visibility.Visible; } else { orderData.GTCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTD")) { orderData.GTDVisibility = Visibility.Visible; } else { orderData.GTDVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GIS")) { orderData.GISVisibility = Visibility.Visible; } else { orderData.GISVisibility = Visibility.Collapsed; }
                            }

                            //預設TIF
                            if (orderData.RODVisibility == Visibility.Visible)
                            {
                                // ROD first here. Example: a BSTL list of ROD and IOC selects
                                // index 0, while the same list under BST for tag "20" selects 1.
                                combobox_TimeInForce.SelectedIndex = 0;
                            }
                            else if (orderData.IOCVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 1;
                            }
                            else if (orderData.FOKVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 2;
                            }
                            else if (orderData.GISVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 6;
                            }


                            // The market-style layout is applied again so that no stop or limit
                            // rows stay open from a previous type.
                            grid_price.Height = new GridLength(1, GridUnitType.Auto);
                            grid_tick.Visibility = Visibility.Collapsed;
                            grid_stopPrice.Height = new GridLength(0);
                            grid_marketPrice.Height = new GridLength(0);
                            grid_limitPrice.Height = new GridLength(0);
                            textBox_price_market.Visibility = Visibility.Visible;
                            textBox_price.Visibility = Visibility.Collapsed;
                            // The dash marks that no price applies for this type. The spinner is
                            // disabled next for the same reason.
                            textBox_price_market.Text = "-";
                            buttonSpinner_price.IsEnabled = false;

                        }
                        break;
                    // Tag "22" reads the "5LVLMKT" key. It is one of the four tags whose
                    // protect-price row can be opened after the switch.
                    case ("22"):	
                        {
                            //5檔市價買進   2016/1/26 Bug 1922 [ios客戶端][台股]下單板增加試揣單

                            needSetPrice = false;
                            // needSetPrice is cleared above before this lookup, as in all
                            // market-style tags.
                            if (dict_orderTypeMatrix.ContainsKey("5LVLMKT"))
                            {
                                List<string> timeInForceCollection = dict_orderTypeMatrix["5LVLMKT"];

                                if (timeInForceCollection.Contains("ROD")) { orderData.RODVisibility = Visibility.Visible; } else { orderData.RODVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("IOC")) { orderData.IOCVisibility = Visibility.Visible; } else { orderData.IOCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("FOK")) { orderData.FOKVisibility = Visibility.Visible; } else { orderData.FOKVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("OPG")) { orderData.OPGVisibility = Visibility.Visible; } else { orderData.OPGVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTC")) { orderData.GTCVisibility = Visibility.Visible; } else { orderData.GTCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTD")) { orderData.GTDVisibility = Visibility.Visible; } else { orderData.GTDVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GIS")) { orderData.GISVisibility = Visibility.Visible; } else { orderData.GISVisibility = Visibility.Collapsed; }
                            }

                            //預設TIF
                            if (orderData.RODVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 0;
                            }
                            else if (orderData.IOCVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 1;
                            }
                            else if (orderData.FOKVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 2;
                            }
                            else if (orderData.GISVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 6;
                            }


                            // The market-style layout is used. The protect-price row is not opened
                            // here; the block after the switch handles that.
                            grid_price.Height = new GridLength(1, GridUnitType.Auto);
                            grid_tick.Visibility = Visibility.Collapsed;
                            grid_stopPrice.Height = new GridLength(0);
                            grid_marketPrice.Height = new GridLength(0);
                            grid_limitPrice.Height = new GridLength(0);
                            textBox_price_market.Visibility = Visibility.Visible;
                            textBox_price.Visibility = Visibility.Collapsed;
                            // The price shows "-". The protect-price field is filled only after
                            // the switch, and only when the setting is enabled.
                            textBox_price_market.Text = "-";
                            buttonSpinner_price.IsEnabled = false;

                        }
                        break;
                    // Tag "23" reads "5LVLMTL", a key separate from the "5LVLMKT" used by tag
                    // "22". Both tags share the protect-price handling after the switch.
                    case ("23"):	
                        {
                            //5檔市價賣出  2016/1/26 Bug 1922 [ios客戶端][台股]下單板增加試揣單

                            needSetPrice = false;
                            // If "5LVLMTL" is missing from the matrix, the flags carry over from
                            // the previous type.
                            if (dict_orderTypeMatrix.ContainsKey("5LVLMTL"))
                            {
                                List<string> timeInForceCollection = dict_orderTypeMatrix["5LVLMTL"];

                                if (timeInForceCollection.Contains("ROD")) { orderData.RODVisibility = Visibility.Visible; } else { orderData.RODVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("IOC")) { orderData.IOCVisibility = Visibility.Visible; } else { orderData.IOCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("FOK")) { orderData.FOKVisibility = Visibility.Visible; } else { orderData.FOKVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("OPG")) { orderData.OPGVisibility = Visibility.Visible; } else { orderData.OPGVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTC")) { orderData.GTCVisibility = Visibility.Visible; } else { orderData.GTCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTD")) { orderData.GTDVisibility = Visibility.Visible; } else { orderData.GTDVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GIS")) { orderData.GISVisibility = Visibility.Visible; } else { orderData.GISVisibility = Visibility.Collapsed; }
                            }

                            //預設TIF
                            if (orderData.RODVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 0;
                            }
                            else if (orderData.IOCVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 1;
                            }
                            else if (orderData.FOKVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 2;
                            }
                            else if (orderData.GISVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 6;
                            }


                            grid_price.Height = new GridLength(1, GridUnitType.Auto);
                            grid_tick.Visibility = Visibility.Collapsed;
                            grid_stopPrice.Height = new GridLength(0);
                            grid_marketPrice.Height = new GridLength(0);
                            grid_limitPrice.Height = new GridLength(0);
                            textBox_price_market.Visibility = Visibility.Visible;
                            textBox_price.Visibility = Visibility.Collapsed;
                            // The same placeholder dash as tags 20 to 24. The protect-price box is
                            // filled after the switch.
                            textBox_price_market.Text = "-";
                            buttonSpinner_price.IsEnabled = false;

                        }
                        break;
                    // Tag "24" reads the "MTL" key. It uses ROD-first defaults and the dash
                    // placeholder, and is not one of the protect-price tags.
                    case ("24"):
                        {
                            // 零股市價賣出  2016/1/26 Bug 1922 [ios客戶端][台股]下單板增加試揣單

                            needSetPrice = false;
                            // "MTL" is looked up in the regular matrix, not the synthetic one.
                            if (dict_orderTypeMatrix.ContainsKey("MTL"))
                            {
                                List<string> timeInForceCollection = dict_orderTypeMatrix["MTL"];

                                if (timeInForceCollection.Contains("ROD")) { orderData.RODVisibility = Visibility.Visible; } else { orderData.RODVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("IOC")) { orderData.IOCVisibility = Visibility.Visible; } else { orderData.IOCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("FOK")) { orderData.FOKVisibility = Visibility.Visible; } else { orderData.FOKVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("OPG")) { orderData.OPGVisibility = Visibility.Visible; } else { orderData.OPGVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTC")) { orderData.GTCVisibility = Visibility.Visible; } else { orderData.GTCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTD")) { orderData.GTDVisibility = Visibility.Visible; } else { orderData.GTDVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GIS")) { orderData.GISVisibility = Visibility.Visible; } else { orderData.GISVisibility = Visibility.Collapsed; }
                            }

                            //預設TIF
                            if (orderData.RODVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 0;
                            }
                            else if (orderData.IOCVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 1;
                            }
                            else if (orderData.FOKVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 2;
                            }
                            else if (orderData.GISVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 6;
                            }


                            grid_price.Height = new GridLength(1, GridUnitType.Auto);
                            grid_tick.Visibility = Visibility.Collapsed;
                            grid_stopPrice.Height = new GridLength(0);
                            grid_marketPrice.Height = new GridLength(0);
                            grid_limitPrice.Height = new GridLength(0);
                            textBox_price_market.Visibility = Visibility.Visible;
                            textBox_price.Visibility = Visibility.Collapsed;
                            // The placeholder is "-" as in tags 20 to 23. Tag "25" below shows the
                            // localized market label instead.
                            textBox_price_market.Text ="-";
                            buttonSpinner_price.IsEnabled = false;

                        }
                        break;
                    // Tag "25" repeats tag "1" step for step: the "MARKET" key, IOC-first defaults
                    // and the localized market label.
                    case ("25"):
                        {
                            //市價委託

                            needSetPrice = false;
                            // It shares the "MARKET" list with tag "1", so both tags always offer
                            // the same time-in-force entries.
                            if (dict_orderTypeMatrix.ContainsKey("MARKET"))
                            {
                                List<string> timeInForceCollection = dict_orderTypeMatrix["MARKET"];

                                if (timeInForceCollection.Contains("ROD")) { orderData.RODVisibility = Visibility.Visible; } else { orderData.RODVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("IOC")) { orderData.IOCVisibility = Visibility.Visible; } else { orderData.IOCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("FOK")) { orderData.FOKVisibility = Visibility.Visible; } else { orderData.FOKVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("OPG")) { orderData.OPGVisibility = Visibility.Visible; } else { orderData.OPGVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTC")) { orderData.GTCVisibility = Visibility.Visible; } else { orderData.GTCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTD")) { orderData.GTDVisibility = Visibility.Visible; } else { orderData.GTDVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GIS")) { orderData.GISVisibility = Visibility.Visible; } else { orderData.GISVisibility = Visibility.Collapsed; }
                            }

                            //預設TIF
                            if (orderData.IOCVisibility == Visibility.Visible)
                            {
                                // IOC is preferred first, as for tag "1". Example: a list of ROD,
                                // IOC and FOK selects index 1.
                                combobox_TimeInForce.SelectedIndex = 1;
                            }
                            else if (orderData.FOKVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 2;
                            }
                            else if (orderData.GISVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 6;
                            }
                            else if (orderData.RODVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 0;
                            }


                            grid_price.Height = new GridLength(1, GridUnitType.Auto);
                            grid_tick.Visibility = Visibility.Collapsed;
                            grid_stopPrice.Height = new GridLength(0);
                            grid_marketPrice.Height = new GridLength(0);
                            grid_limitPrice.Height = new GridLength(0);
                            textBox_price_market.Visibility = Visibility.Visible;
                            textBox_price.Visibility = Visibility.Collapsed;
                            // Same resource key and fallback as tag "1", so both show the same
                            // label text.
                            textBox_price_market.Text = Func.GetResource("NewOrderBox.k09", "Market").ToString();
                            buttonSpinner_price.IsEnabled = false;
                        }
                        break;

                    // synthetics
                    case ("300"):
                        {
                            // 組合成交觸價下市價委託，不會揭露追價價量的STOP

                            if (dict_orderTypeMatrix_synthetic.ContainsKey("STOP"))
                            {
                                // The synthetic tags read from dict_orderTypeMatrix_synthetic. The
                                // regular matrix can allow a different time-in-force set under the
                                // same "STOP" key.
                                List<string> timeInForceCollection = dict_orderTypeMatrix_synthetic["STOP"];

                                if (timeInForceCollection.Contains("ROD")) { orderData.RODVisibility = Visibility.Visible; } else { orderData.RODVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("IOC")) { orderData.IOCVisibility = Visibility.Visible; } else { orderData.IOCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("FOK")) { orderData.FOKVisibility = Visibility.Visible; } else { orderData.FOKVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("OPG")) { orderData.OPGVisibility = Visibility.Visible; } else { orderData.OPGVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTC")) { orderData.GTCVisibility = Visibility.Visible; } else { orderData.GTCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTD")) { orderData.GTDVisibility = Visibility.Visible; } else { orderData.GTDVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GIS")) { orderData.GISVisibility = Visibility.Visible; } else { orderData.GISVisibility = Visibility.Collapsed; }
                            }

                            //預設TIF
                            if (orderData.RODVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 0;
                            }
                            else if (orderData.IOCVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 1;
                            }
                            else if (orderData.FOKVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 2;
                            }
                            else if (orderData.GISVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 6;
                            }



                            // The layout is the same as tag "3": the price row is hidden and the
                            // stop and market rows are shown.
                            grid_price.Height = new GridLength(0);
                            grid_stopPrice.Height = new GridLength(1, GridUnitType.Auto);
                            grid_marketPrice.Height = new GridLength(1, GridUnitType.Auto);
                            grid_limitPrice.Height = new GridLength(0);



                            // The stop price is filled from the side's quote as for tag "3", with
                            // no fallback when the quote is empty.
                            if (m_side == 2)
                                textBox_stopPrice.Text = orderData.Bid;
                            else if (m_side == 1)
                                textBox_stopPrice.Text = orderData.Ask;
                            else
                            {
                                textBox_stopPrice.Text = orderData.TradingPrice;
                            }

                        }
                        break;
                    // Tag "400" is the synthetic stop-limit. It follows tag "4" but reads "STPLMT"
                    // from the synthetic matrix.
                    case ("400"):
                        {
                            // 組合成交觸價下限價委託，不會揭露追價價量的STPLMT

                            if (dict_orderTypeMatrix_synthetic.ContainsKey("STPLMT"))
                            {
                                // A missing synthetic key leaves the earlier flags in place, even
                                // if the regular matrix has "STPLMT".
                                List<string> timeInForceCollection = dict_orderTypeMatrix_synthetic["STPLMT"];

                                if (timeInForceCollection.Contains("ROD")) { orderData.RODVisibility = Visibility.Visible; } else { orderData.RODVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("IOC")) { orderData.IOCVisibility = Visibility.Visible; } else { orderData.IOCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("FOK")) { orderData.FOKVisibility = Visibility.Visible; } else { orderData.FOKVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("OPG")) { orderData.OPGVisibility = Visibility.Visible; } else { orderData.OPGVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTC")) { orderData.GTCVisibility = Visibility.Visible; } else { orderData.GTCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTD")) { orderData.GTDVisibility = Visibility.Visible; } else { orderData.GTDVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GIS")) { orderData.GISVisibility = Visibility.Visible; } else { orderData.GISVisibility = Visibility.Collapsed; }
                            }

                            //預設TIF
                            if (orderData.RODVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 0;
                            }
                            else if (orderData.IOCVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 1;
                            }
                            else if (orderData.FOKVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 2;
                            }
                            else if (orderData.GISVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 6;
                            }


                            // The stop and limit rows are shown and the price and market rows are
                            // hidden, the same as tag "4".
                            grid_price.Height = new GridLength(0);
                            grid_stopPrice.Height = new GridLength(1, GridUnitType.Auto);
                            grid_marketPrice.Height = new GridLength(0);
                            grid_limitPrice.Height = new GridLength(1, GridUnitType.Auto);

                            // Both boxes take one quote chosen by m_side: 2 gives Bid, 1 gives
                            // Ask, and any other value gives TradingPrice.
                            if (m_side == 2)
                            {
                                textBox_stopPrice.Text = orderData.Bid;
                                textBox_limitPrice.Text = orderData.Bid;  // 2016/10/06 Bug 2253 [ios台股設定][停損限價單][點選跳板1報價]→停損限價單側限價帶入價格錯誤
                            }
                            else if (m_side == 1)
                            {
                                textBox_stopPrice.Text = orderData.Ask;
                                textBox_limitPrice.Text = orderData.Ask;  // 2016/10/06 Bug 2253 [ios台股設定][停損限價單][點選跳板1報價]→停損限價單側限價帶入價格錯誤
                            }
                            else
                            {
                                textBox_stopPrice.Text = orderData.TradingPrice;
                                textBox_limitPrice.Text = orderData.TradingPrice;  // 2016/10/06 Bug 2253 [ios台股設定][停損限價單][點選跳板1報價]→停損限價單側限價帶入價格錯誤
                            }
                        }
                        break;


                    // Tag "10" reads the "HIT" key and shows the k73 label as its price. It also
                    // fills the protect-price box inside the case, before the block after the
                    // switch.
                    case ("10"):
                        {
                            //HIT


                            if (dict_orderTypeMatrix.ContainsKey("HIT"))
                            {
                                // After the lookup, each allowed code is written to the trace
                                // output before the flags are set. This has no effect on the form.
                                List<string> timeInForceCollection = dict_orderTypeMatrix["HIT"];
                                // The loop runs once for each entry, so an empty list writes
                                // nothing. Duplicate entries are written twice.
                                foreach(string s in timeInForceCollection) {
                                    Trace.WriteLine("s="+s);
                                }

                                // The flags come from the same list that was just traced.
                                // Duplicates make no difference to Contains.
                                if (timeInForceCollection.Contains("ROD")) { orderData.RODVisibility = Visibility.Visible; } else { orderData.RODVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("IOC")) { orderData.IOCVisibility = Visibility.Visible; } else { orderData.IOCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("FOK")) { orderData.FOKVisibility = Visibility.Visible; } else { orderData.FOKVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("OPG")) { orderData.OPGVisibility = Visibility.Visible; } else { orderData.OPGVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTC")) { orderData.GTCVisibility = Visibility.Visible; } else { orderData.GTCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTD")) { orderData.GTDVisibility = Visibility.Visible; } else { orderData.GTDVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GIS")) { orderData.GISVisibility = Visibility.Visible; } else { orderData.GISVisibility = Visibility.Collapsed; }
                            }

                            //預設TIF
                            if (orderData.RODVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 0;
                            }
                            else if (orderData.IOCVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 1;
                            }
                            else if (orderData.FOKVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 2;
                            }
                            else if (orderData.GISVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 6;
                            }


                            // The market-style layout is used: only the read-only price box is
                            // shown and the spinner is turned off below.
                            grid_price.Height = new GridLength(1, GridUnitType.Auto);
                            grid_tick.Visibility = Visibility.Collapsed;
                            grid_stopPrice.Height = new GridLength(0);
                            grid_marketPrice.Height = new GridLength(0);
                            grid_limitPrice.Height = new GridLength(0);
                            textBox_price_market.Visibility = Visibility.Visible;
                            textBox_price.Visibility = Visibility.Collapsed;
                            // The label comes from resource key "NewOrderBox.k73". The Chinese
                            // text is only the fallback passed to GetResource.
                            textBox_price_market.Text = Func.GetResource("NewOrderBox.k73", "对方价").ToString();
                            buttonSpinner_price.IsEnabled = false;


                            // The protect-price box is filled even when its row stays collapsed.
                            // The block after the switch writes the same quote again when the
                            // setting is "1".
                            if (m_side == 2)
                                textBox_protectPrice.Text = orderData.Bid;
                            else if (m_side == 1)
                                textBox_protectPrice.Text = orderData.Ask;
                            else
                            {
                                textBox_protectPrice.Text = orderData.TradingPrice;
                            }
                        }
                        break;
                    // Tag "11" reads the "JOIN" key and shows the k74 label. Like tag "10", it
                    // also fills the protect-price box inside the case.
                    case ("11"):
                        {
                            // JOIN

                            if (dict_orderTypeMatrix.ContainsKey("JOIN"))
                            {
                                // The "JOIN" list decides the flags. It is separate from "HIT", so
                                // the two tags can allow different entries.
                                List<string> timeInForceCollection = dict_orderTypeMatrix["JOIN"];

                                if (timeInForceCollection.Contains("ROD")) { orderData.RODVisibility = Visibility.Visible; } else { orderData.RODVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("IOC")) { orderData.IOCVisibility = Visibility.Visible; } else { orderData.IOCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("FOK")) { orderData.FOKVisibility = Visibility.Visible; } else { orderData.FOKVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("OPG")) { orderData.OPGVisibility = Visibility.Visible; } else { orderData.OPGVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTC")) { orderData.GTCVisibility = Visibility.Visible; } else { orderData.GTCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTD")) { orderData.GTDVisibility = Visibility.Visible; } else { orderData.GTDVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GIS")) { orderData.GISVisibility = Visibility.Visible; } else { orderData.GISVisibility = Visibility.Collapsed; }
                            }

                            //預設TIF
                            if (orderData.RODVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 0;
                            }
                            else if (orderData.IOCVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 1;
                            }
                            else if (orderData.FOKVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 2;
                            }
                            else if (orderData.GISVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 6;
                            }


                            // The price row is shown with the read-only box, and the stop, market
                            // and limit rows are collapsed.
                            grid_price.Height = new GridLength(1, GridUnitType.Auto);
                            grid_tick.Visibility = Visibility.Collapsed;
                            grid_stopPrice.Height = new GridLength(0);
                            grid_marketPrice.Height = new GridLength(0);
                            grid_limitPrice.Height = new GridLength(0);
                            textBox_price_market.Visibility = Visibility.Visible;
                            textBox_price.Visibility = Visibility.Collapsed;
                            // Resource key "NewOrderBox.k74" is also used by tag "599", so both
                            // tags show the same label.
                            textBox_price_market.Text = Func.GetResource("NewOrderBox.k74", "本方价").ToString();
                            buttonSpinner_price.IsEnabled = false;


                            // m_side 2 fills Bid, 1 fills Ask, and anything else fills
                            // TradingPrice. The protect row itself may still be height 0 from the
                            // reset at the top.
                            if (m_side == 2) // 2015/6/17 讓設定保護價時，設市場預設為買賣價
                                textBox_protectPrice.Text = orderData.Bid;
                            else if (m_side == 1)
                                textBox_protectPrice.Text = orderData.Ask;
                            else
                            {
                                textBox_protectPrice.Text = orderData.TradingPrice;
                            }
                        }
                        break;

                    // Tag "7" reads "MIT". It changes the stop label to the k52 "Touch" text,
                    // overriding the "Stop" label set before the switch.
                    case ("7"):
                        {
                            //MIT
                            // 成交觸價嘉市價委託，會揭露追價價量

                            text_stopPrice.Text = Func.GetResource("NewOrderBox.k52", "Touch").ToString();
                            // The label is changed before the lookup, so it changes even when the
                            // "MIT" key is missing.
                            if (dict_orderTypeMatrix.ContainsKey("MIT"))
                            {
                                List<string> timeInForceCollection = dict_orderTypeMatrix["MIT"];

                                if (timeInForceCollection.Contains("ROD")) { orderData.RODVisibility = Visibility.Visible; } else { orderData.RODVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("IOC")) { orderData.IOCVisibility = Visibility.Visible; } else { orderData.IOCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("FOK")) { orderData.FOKVisibility = Visibility.Visible; } else { orderData.FOKVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("OPG")) { orderData.OPGVisibility = Visibility.Visible; } else { orderData.OPGVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTC")) { orderData.GTCVisibility = Visibility.Visible; } else { orderData.GTCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTD")) { orderData.GTDVisibility = Visibility.Visible; } else { orderData.GTDVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GIS")) { orderData.GISVisibility = Visibility.Visible; } else { orderData.GISVisibility = Visibility.Collapsed; }
                            }

                            //預設TIF
                            if (orderData.RODVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 0;
                            }
                            else if (orderData.IOCVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 1;
                            }
                            else if (orderData.FOKVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 2;
                            }
                            else if (orderData.GISVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 6;
                            }




                            // The layout matches tag "3", with the stop and market rows shown.
                            // Only the label differs.
                            grid_price.Height = new GridLength(0);
                            grid_stopPrice.Height = new GridLength(1, GridUnitType.Auto);
                            grid_marketPrice.Height = new GridLength(1, GridUnitType.Auto);
                            grid_limitPrice.Height = new GridLength(0);



                            // The trigger box gets the side's quote. The text_stopPrice label now
                            // reads the touch text and not "Stop".
                            if (m_side == 2)
                                textBox_stopPrice.Text = orderData.Bid;
                            else if (m_side == 1)
                                textBox_stopPrice.Text = orderData.Ask;
                            else
                            {
                                textBox_stopPrice.Text = orderData.TradingPrice;
                            }
                        }
                        break;
                    // Tag "8" reads "LIT" and, like tag "7", changes the stop label to the k52
                    // resource. The extra semicolon after that call is an empty statement with no
                    // effect.
                    case ("8"):
                        {
                            //LIT
                            // 成交觸價下限價委託，會揭露追價價量

                            text_stopPrice.Text = Func.GetResource("NewOrderBox.k52", "Touch").ToString(); ;
                            // The "LIT" list controls the flags. A missing key again leaves the
                            // previous values.
                            if (dict_orderTypeMatrix.ContainsKey("LIT"))
                            {
                                List<string> timeInForceCollection = dict_orderTypeMatrix["LIT"];


                                if (timeInForceCollection.Contains("ROD")) { orderData.RODVisibility = Visibility.Visible; } else { orderData.RODVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("IOC")) { orderData.IOCVisibility = Visibility.Visible; } else { orderData.IOCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("FOK")) { orderData.FOKVisibility = Visibility.Visible; } else { orderData.FOKVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("OPG")) { orderData.OPGVisibility = Visibility.Visible; } else { orderData.OPGVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTC")) { orderData.GTCVisibility = Visibility.Visible; } else { orderData.GTCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTD")) { orderData.GTDVisibility = Visibility.Visible; } else { orderData.GTDVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GIS")) { orderData.GISVisibility = Visibility.Visible; } else { orderData.GISVisibility = Visibility.Collapsed; }
                            }

                            //預設TIF
                            if (orderData.RODVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 0;
                            }
                            else if (orderData.IOCVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 1;
                            }
                            else if (orderData.FOKVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 2;
                            }
                            else if (orderData.GISVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 6;
                            }


                            // The stop and limit rows are shown as for tag "4", so both the
                            // trigger price and the limit price can be edited.
                            grid_price.Height = new GridLength(0);
                            grid_stopPrice.Height = new GridLength(1, GridUnitType.Auto);
                            grid_marketPrice.Height = new GridLength(0);
                            grid_limitPrice.Height = new GridLength(1, GridUnitType.Auto);

                            // Both boxes get the same quote for the side. Example: with m_side 1
                            // and Ask "12.5", both show "12.5".
                            if (m_side == 2)
                            {
                                textBox_stopPrice.Text = orderData.Bid;
                                textBox_limitPrice.Text = orderData.Bid;  // 2016/10/06 Bug 2253 [ios台股設定][停損限價單][點選跳板1報價]→停損限價單側限價帶入價格錯誤
                            }
                            else if (m_side == 1)
                            {
                                textBox_stopPrice.Text = orderData.Ask;
                                textBox_limitPrice.Text = orderData.Ask;  // 2016/10/06 Bug 2253 [ios台股設定][停損限價單][點選跳板1報價]→停損限價單側限價帶入價格錯誤
                            }
                            else
                            {
                                textBox_stopPrice.Text = orderData.TradingPrice;
                                textBox_limitPrice.Text = orderData.TradingPrice;  // 2016/10/06 Bug 2253 [ios台股設定][停損限價單][點選跳板1報價]→停損限價單側限價帶入價格錯誤
                            }
                        }
                        break;

                    // Tag "15" uses the "LIMIT" list but applies a market-style layout with the
                    // k86 label. The price cannot be edited, and needSetPrice is not assigned.
                    case ("15"):
                        {
                            //中間價買進
                            if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                            {
                                // Sharing "LIMIT" with tag "2" means this type offers the same
                                // time-in-force entries as the plain limit order.
                                List<string> timeInForceCollection = dict_orderTypeMatrix["LIMIT"];

                                if (timeInForceCollection.Contains("ROD")) { orderData.RODVisibility = Visibility.Visible; } else { orderData.RODVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("IOC")) { orderData.IOCVisibility = Visibility.Visible; } else { orderData.IOCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("FOK")) { orderData.FOKVisibility = Visibility.Visible; } else { orderData.FOKVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("OPG")) { orderData.OPGVisibility = Visibility.Visible; } else { orderData.OPGVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTC")) { orderData.GTCVisibility = Visibility.Visible; } else { orderData.GTCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTD")) { orderData.GTDVisibility = Visibility.Visible; } else { orderData.GTDVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GIS")) { orderData.GISVisibility = Visibility.Visible; } else { orderData.GISVisibility = Visibility.Collapsed; }
                            }

                            //預設TIF
                            if (orderData.RODVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 0;
                            }
                            else if (orderData.IOCVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 1;
                            }
                            else if (orderData.FOKVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 2;
                            }
                            else if (orderData.GISVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 6;
                            }


                            // The tick is hidden here, unlike tags "499", "599" and "699", which
                            // keep it visible while their price box is read-only.
                            grid_price.Height = new GridLength(1, GridUnitType.Auto);
                            grid_tick.Visibility = Visibility.Collapsed;
                            grid_stopPrice.Height = new GridLength(0);
                            grid_marketPrice.Height = new GridLength(0);
                            grid_limitPrice.Height = new GridLength(0);
                            textBox_price_market.Visibility = Visibility.Visible;
                            textBox_price.Visibility = Visibility.Collapsed;
                            // The label uses resource key "NewOrderBox.k86", and the Chinese text
                            // is the fallback.
                            textBox_price_market.Text = Func.GetResource("NewOrderBox.k86", "中间价").ToString();
                            buttonSpinner_price.IsEnabled = false;
                        }
                        break;
                    // Tag "499" uses the "LIMIT" list with a read-only price labelled by k73, the
                    // same key as tag "10".
                    case ("499"):
                        { 
                            //5檔限價買進
                            if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                            {
                                // The flags and the ROD-first default come from "LIMIT" exactly as
                                // in tag "2".
                                List<string> timeInForceCollection = dict_orderTypeMatrix["LIMIT"];

                                if (timeInForceCollection.Contains("ROD")) { orderData.RODVisibility = Visibility.Visible; } else { orderData.RODVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("IOC")) { orderData.IOCVisibility = Visibility.Visible; } else { orderData.IOCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("FOK")) { orderData.FOKVisibility = Visibility.Visible; } else { orderData.FOKVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("OPG")) { orderData.OPGVisibility = Visibility.Visible; } else { orderData.OPGVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTC")) { orderData.GTCVisibility = Visibility.Visible; } else { orderData.GTCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTD")) { orderData.GTDVisibility = Visibility.Visible; } else { orderData.GTDVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GIS")) { orderData.GISVisibility = Visibility.Visible; } else { orderData.GISVisibility = Visibility.Collapsed; }
                            }

                            //預設TIF
                            if (orderData.RODVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 0;
                            }
                            else if (orderData.IOCVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 1;
                            }
                            else if (orderData.FOKVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 2;
                            }
                            else if (orderData.GISVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 6;
                            }


                            // The price row is shown at Auto height, and the stop, market and
                            // limit rows are collapsed.
                            grid_price.Height = new GridLength(1, GridUnitType.Auto);
                            // The tick stays visible while the editable box is hidden and the
                            // spinner is disabled below.
                            grid_tick.Visibility = Visibility.Visible;
                            grid_stopPrice.Height = new GridLength(0);
                            grid_marketPrice.Height = new GridLength(0);
                            grid_limitPrice.Height = new GridLength(0);
                            textBox_price_market.Visibility = Visibility.Visible;
                            textBox_price.Visibility = Visibility.Collapsed;
                            // Same resource key and fallback as tag "10", so the two tags share
                            // one label.
                            textBox_price_market.Text = Func.GetResource("NewOrderBox.k73", "对方价").ToString();
                            buttonSpinner_price.IsEnabled = false;
                        }
                        break;
                    // Tag "599" mirrors tag "499" but uses the k74 label, the one tag "11" uses.
                    case ("599"):
                        {
                            //5檔限價賣出
                            if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                            {
                                // The "LIMIT" list is read again. Any change to that entry also
                                // changes tags "2", "15", "499" and "699".
                                List<string> timeInForceCollection = dict_orderTypeMatrix["LIMIT"];

                                if (timeInForceCollection.Contains("ROD")) { orderData.RODVisibility = Visibility.Visible; } else { orderData.RODVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("IOC")) { orderData.IOCVisibility = Visibility.Visible; } else { orderData.IOCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("FOK")) { orderData.FOKVisibility = Visibility.Visible; } else { orderData.FOKVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("OPG")) { orderData.OPGVisibility = Visibility.Visible; } else { orderData.OPGVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTC")) { orderData.GTCVisibility = Visibility.Visible; } else { orderData.GTCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTD")) { orderData.GTDVisibility = Visibility.Visible; } else { orderData.GTDVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GIS")) { orderData.GISVisibility = Visibility.Visible; } else { orderData.GISVisibility = Visibility.Collapsed; }
                            }

                            //預設TIF
                            if (orderData.RODVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 0;
                            }
                            else if (orderData.IOCVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 1;
                            }
                            else if (orderData.FOKVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 2;
                            }
                            else if (orderData.GISVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 6;
                            }


                            grid_price.Height = new GridLength(1, GridUnitType.Auto);
                            // The tick is shown here too, matching tags "499" and "699".
                            grid_tick.Visibility = Visibility.Visible;
                            grid_stopPrice.Height = new GridLength(0);
                            grid_marketPrice.Height = new GridLength(0);
                            grid_limitPrice.Height = new GridLength(0);
                            textBox_price_market.Visibility = Visibility.Visible;
                            textBox_price.Visibility = Visibility.Collapsed;
                            // Key "NewOrderBox.k74" is shared with tag "11".
                            textBox_price_market.Text = Func.GetResource("NewOrderBox.k74", "本方价").ToString();
                            buttonSpinner_price.IsEnabled = false;

                            
                        }
                        break;
                    // Tag "699" uses the "LIMIT" list with a read-only price labelled by k75.
                    case ("699"):
                        {
                            //最新價委託   2016/10/14 IOS台股設定→限價單下方的市場價


                            if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                            {
                                // The time-in-force entries come from "LIMIT" as for the plain
                                // limit order.
                                List<string> timeInForceCollection = dict_orderTypeMatrix["LIMIT"];

                                if (timeInForceCollection.Contains("ROD")) { orderData.RODVisibility = Visibility.Visible; } else { orderData.RODVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("IOC")) { orderData.IOCVisibility = Visibility.Visible; } else { orderData.IOCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("FOK")) { orderData.FOKVisibility = Visibility.Visible; } else { orderData.FOKVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("OPG")) { orderData.OPGVisibility = Visibility.Visible; } else { orderData.OPGVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTC")) { orderData.GTCVisibility = Visibility.Visible; } else { orderData.GTCVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GTD")) { orderData.GTDVisibility = Visibility.Visible; } else { orderData.GTDVisibility = Visibility.Collapsed; }
                                if (timeInForceCollection.Contains("GIS")) { orderData.GISVisibility = Visibility.Visible; } else { orderData.GISVisibility = Visibility.Collapsed; }
                            }

                            //預設TIF
                            if (orderData.RODVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 0;
                            }
                            else if (orderData.IOCVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 1;
                            }
                            else if (orderData.FOKVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 2;
                            }
                            else if (orderData.GISVisibility == Visibility.Visible)
                            {
                                combobox_TimeInForce.SelectedIndex = 6;
                            }


                            grid_price.Height = new GridLength(1, GridUnitType.Auto);
                            grid_tick.Visibility = Visibility.Visible;
                            grid_stopPrice.Height = new GridLength(0);
                            grid_marketPrice.Height = new GridLength(0);
                            grid_limitPrice.Height = new GridLength(0);
                            // The read-only box is shown in place of the editable price, so no
                            // number is pre-filled for this tag.
                            textBox_price_market.Visibility = Visibility.Visible;
                            textBox_price.Visibility = Visibility.Collapsed;
                            // The label comes from resource key "NewOrderBox.k75", with the
                            // Chinese text as its fallback.
                            textBox_price_market.Text = Func.GetResource("NewOrderBox.k75", "最新价").ToString();  
                            buttonSpinner_price.IsEnabled = false;

                        }
                        break;

                }



                // 2017/1/26 -【Redmine #6843】【易4 行動】IOS→ 可與 API開關控制市價保護價格顯示
                if (Func.GetAppGlobalPermanentData("EnableMarketProtectPrice", "1", false) == "1")
                {
                    // Only when the setting returns exactly "1" are the tags "22", "23", "10" and
                    // "11" checked. The comparison uses OrderType, which was set before the
                    // switch.
                    if (OrderType == "22" || OrderType == "23" || OrderType == "10" || OrderType == "11")
                    {
                        // StartsWith with no comparison argument is culture-sensitive and
                        // case-sensitive. A null m_symbol throws here, and the catch logs it.
                        if (m_symbol.StartsWith("TC.S.SSE"))
                        {
                            // This is the only step that reopens the protect row collapsed at the
                            // top. For symbols without the prefix the row stays at 0, even though
                            // the box below is still filled.
                            grid_protectPrice.Height = new GridLength(1, GridUnitType.Auto);
                        }
                        // For tags "10" and "11" this writes again the same quote the case already
                        // wrote. For "22" and "23" it is the only time the box is filled.
                        if (m_side == 2) // 2015/6/17 讓設定保護價時，設市場預設為買賣價
                            textBox_protectPrice.Text = orderData.Bid;
                        else if (m_side == 1)
                            textBox_protectPrice.Text = orderData.Ask;
                        else
                        {
                            // m_side values other than 1 and 2 give the last trade price here as
                            // well, as in the cases above.
                            textBox_protectPrice.Text = orderData.TradingPrice;
                        }


                    }
                }

                // 2016/5/24 Bug 1523 [IOS客戶端][易4行動]試做部屬：client代送單順序更正
                // 2016/7/19 Bug 1812 [易4][未ACK單手動取消]預設IOC、FOK時是否重送服務關閉
                if (Func.GetAppGlobalPermanentData("EnableRetryIOC", "1", false) == "0")
                {
                    // Only the value "0" hides the IOC retry option. Any other returned value,
                    // including "1", shows it.
                    orderData.RetryIOCVisibility = Visibility.Collapsed;
                }
                else {
                    orderData.RetryIOCVisibility = Visibility.Visible;
                }
                // The FOK retry option follows the same rule under its own key, so the two options
                // can be set separately.
                if (Func.GetAppGlobalPermanentData("EnableRetryFOK", "1", false) == "0")
                {
                    orderData.RetryFOKVisibility = Visibility.Collapsed;
                }
                else {
                    orderData.RetryFOKVisibility = Visibility.Visible;
                }

                // ShowHideIceberg runs after the flags and rows are final. An exception above
                // skips this call and the next one.
                ShowHideIceberg();
                // SetBuySellMarketButton is the last step, after OrderType, the layout and the
                // prices have been set for the new type.
                SetBuySellMarketButton();

            }
            catch (Exception ex)
            {

                // The message and stack trace are joined with a newline and logged with FAIL
                // status. The exception is not rethrown, so the selection change itself is kept.
                Func.SystemLogger(Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
