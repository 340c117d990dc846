/*
 * Shows a two-row quote strip and lets the user open charts, order boxes and symbol changes from
 * it. The top row is for the selected future or hot-month contract, the second for its underlying.
 * The owner passed to setUserControlhandle supplies shared state through mCommon, and the Loaded
 * handler binds the view to mCommon.target, which QuoteAPI_OnQuoteData fills from stock, future
 * and greeks callbacks by turning raw long prices into display strings and decimals. SubFuture,
 * SubUnderlying, DoSubSymbols and the UnSub methods call the quote API on short-lived threads,
 * while list_sub_quote and list_sub_greek record which symbols are subscribed. Column widths are
 * keyed by header text, can be hidden through a settings dialog, and are stored as a
 * comma-separated 0/1 string. Most members read globalUserControl, so setUserControlhandle must
 * run before quotes or clicks arrive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using TCoreAPI;
using GarviRex;
using DataObject = TCoreAPI.DataObject;

namespace RenteTo
{
    public partial class TargetQuote : UserControl
    {
        /// <summary>
        /// The owning control; almost every member reads its mCommon, QuoteAPI, TQuoteControl or
        /// OptionSelectorControl. It is null until setUserControlhandle runs, so calls made earlier
        /// fail, and only the methods wrapped in try log that failure instead of throwing it.
        /// </summary>
        private UserControl1 globalUserControl;
        /// <summary>The host's quote client, which this strip subscribes through.</summary>
        public LormeLinAPIEx QuoteAPI { get { return globalUserControl?.QuoteAPI; } }
        /// <summary>
        /// Connection state, written only by QuoteAPI_OnCommandMsg. SubFuture returns before
        /// changing anything when this is false, while SubUnderlying stores the new symbol first
        /// and then returns, so DoSubSymbols, when it runs on reconnect, can subscribe that
        /// underlying.
        /// </summary>
        private bool IsQuoteAPIConnected = false;
        /// <summary>
        /// Guards TargetQuote_Loaded, because WPF raises Loaded again each time the control is
        /// re-added to a visual tree; the setup there runs once per instance.
        /// </summary>
        private bool isLoaded = false;
        /// <summary>
        /// Last underlying high and low as decimals. Each underlying tick compares the new pair
        /// with these and calls TQuoteControl.SetHighLowPrice only when one of them changed and the
        /// price list is non-empty; ClearData_Underlying resets both to zero.
        /// </summary>
        public decimal m_high = 0;
        public decimal m_low = 0;
        /// <summary>
        /// One-shot timer created by StartSetOptionTimer; it is disposed and replaced on each
        /// start, so only the latest start fires.
        /// </summary>
        private Timer setOptionDataTimer;
        /// <summary>
        /// Request flag for OptionSelectorControl.SetOptionData. Whichever comes first, the timer
        /// callback or an underlying stock or future tick, clears it and makes the call, so one
        /// request leads to one call.
        /// </summary>
        public bool needSetTQuoteData = false;
        /// <summary>
        /// Stores the owner and gives the view a temporary TargetData context. RestoreColumnSetting
        /// runs again here because the constructor's call had no owner, read no saved string and
        /// changed nothing.
        /// </summary>
        public void setUserControlhandle(UserControl1 input)
        {
            globalUserControl = input;
            this.DataContext = new TargetData(globalUserControl);
            RestoreColumnSetting();
        }

        #region 初始排序
        /// <summary>
        /// Gate for resubscribing after a reconnect: QuoteAPI_OnCommandMsg calls DoSubSymbols only
        /// while this equals 1.
        /// </summary>
        private int nConnectRet = -1;
        /// <summary>
        /// Cleared in TargetQuote_Loaded when Tag is "0". Besides hiding the chart image, a false
        /// value turns ShowOrderBoxWindow into a no-op; a true value makes Loaded swap the bid/ask
        /// price text for buttons.
        /// </summary>
        public bool showTechChartButton = true; // 銀行端，Quote選擇權是否隱藏技術線圖按鈕+報價按鈕(bid/ask)

        /// <summary>
        /// Symbols with an active price subscription. Callers check membership before calling
        /// Quote.SubSymbol so a symbol is not subscribed twice, and remove the entry when they
        /// unsubscribe.
        /// </summary>
        private List<string> list_sub_quote = new List<string>();
        /// <summary>
        /// Same bookkeeping as list_sub_quote, but for greeks subscriptions made through
        /// Quote.SubGreeks and Quote.UnSubGreeks.
        /// </summary>
        private List<string> list_sub_greek = new List<string>();

        //for column contextmenu
        public Dictionary<string, GridLength> ori_target_columnLength_map = new Dictionary<string, GridLength>();
        /// <summary>
        /// Current width per column, keyed by header text; a width of zero hides the column.
        /// ori_target_columnLength_map keeps the widths taken from the grid at construction, and a
        /// column counts as shown when both maps hold equal values.
        /// </summary>
        public Dictionary<string, GridLength> target_columnLength_map = new Dictionary<string, GridLength>();
        /// <summary>
        /// Header text to grid column index. The saved visibility string is positional in the order
        /// of this map's keys, so save and restore depend on enumerating it the same way, and
        /// adding a column shifts the positions after it.
        /// </summary>
        public Dictionary<string, int> target_name_columnIdx_map = new Dictionary<string, int>();
        #endregion


        #region 建構子
        /// <summary>
        /// The DataContext is made in setUserControlhandle, once the owning control is known, and
        /// replaced in TargetQuote_Loaded by globalUserControl.mCommon.target.
        /// </summary>
        public TargetQuote()
        {
            // Must run first: it creates the named elements (buttons, text blocks, grid) that the
            // lines below attach handlers and menus to.
            this.InitializeComponent();

            // Loaded finishes the setup that needs the owner, such as font sizes and the shared
            // DataContext.
            this.Loaded += new RoutedEventHandler(TargetQuote_Loaded);

            // Top-row bid/ask buttons: each calls ShowOrderBoxWindow and then sends
            // I4_ChangeSymbol for the future symbol with quantity "1" and the matching best price.
            this.btn_bid.Click += new RoutedEventHandler(btn_bid_Click);
            this.btn_ask.Click += new RoutedEventHandler(btn_ask_Click);
            // Underlying-row bid/ask buttons open an order box for the underlying symbol instead.
            this.btn_bid_underlying.Click += new RoutedEventHandler(btn_bid_underlying_Click);
            this.btn_ask_underlying.Click += new RoutedEventHandler(btn_ask_underlying_Click);

            // Clicking either name sends I4_ChangeSymbol for that row's symbol;
            // Grid_PreviewMouseLeftButtonUp reaches the same handlers by row number.
            this.text_name.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(text_MouseLeftButtonUp);
            this.text_name_underlying.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(text_underlying_MouseLeftButtonUp);

            // Chart icons: the "_1" icons open the day trend chart through ShowDayTrendChart, and
            // the "_2" icons open a technical window and broadcast ChangeSymbol1. Icons named "1"
            // act on the future symbol, those named "2" on the underlying.
            this.image_techchart1_1.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(image_techchart1_1_MouseLeftButtonUp);
            this.image_techchart1_2.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(image_techchart1_2_MouseLeftButtonUp);
            this.image_techchart2_1.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(image_techchart2_1_MouseLeftButtonUp);
            this.image_techchart2_2.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(image_techchart2_2_MouseLeftButtonUp);

            // The name menu carries Flash and Column Setting; the grid menu built below carries
            // Column Setting only.
            this.text_name.ContextMenu = CreateContextMenu();

            // Registration routes these two message groups to OnFrameworkMessageEx.
            I4Framework.Func.RegisterMessage(this, "OptionTrader_TargetQuteChangeExange");
            I4Framework.Func.RegisterMessage(this, "OptionTrader_ChangeTrageQuoteTitleString");


            grid.ContextMenu = CreateColumnMenu();
            // The maps must be filled before RestoreColumnSetting walks them. At this point
            // globalUserControl is still null, so the restore reads no setting;
            // setUserControlhandle repeats it.
            TargetColumnInitial();
            RestoreColumnSetting();
        }
        #endregion

        #region 欄位排序

        /// <summary>
        /// 表格標題欄上右鍵
        /// </summary>
        /// <returns></returns>
        private ContextMenu CreateColumnMenu()
        {
            // Builds the grid header menu with one Column Setting item. Its Tag "1" is the key
            // item_Click switches on to open ShowSettingWindow; if resource or image loading
            // throws, the error is logged and the menu is returned with whatever items were
            // already added.
            ContextMenu contextMenu = new ContextMenu();
            try
            {
                MenuItem menuItem = new MenuItem();
                // GetResource returns the localized text for the key, or the given English text as
                // fallback.
                menuItem.Header = ((String)I4Framework.Func.GetResource("OptionTQuote.k0500", "Column Setting")).ToString();
                menuItem.Tag = "1";
                menuItem.FontSize = 14;
                Image menuImage = new Image();
                // The icon path is relative to the framework's dictionary folder; the 16 by 16
                // size keeps it at menu-icon scale.
                menuImage.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/table.png", System.Drawing.Imaging.ImageFormat.Png, true);
                menuImage.Height = 16;
                menuImage.Width = 16;
                menuItem.Icon = menuImage;
                menuItem.Click += new RoutedEventHandler(item_Click);
                contextMenu.Items.Add(menuItem);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                                  ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return contextMenu;
        }


        /// <summary>
        /// 報價(標)右鍵
        /// </summary>
        /// <returns></returns>
        private ContextMenu CreateContextMenu()
        {
            // Builds the name menu with a Flash item and a Column Setting item. Both share
            // item_Click and differ only by Tag; the second reuses Tag "1", so it opens the same
            // column dialog as the grid menu.
            ContextMenu contextMenu = new ContextMenu();
            try
            {
                MenuItem menuItem = new MenuItem();
                menuItem.Header = ((String)I4Framework.Func.GetResource("OptionTQuote.k0508", "Flash")).ToString();
                // "Flash" is the Tag item_Click matches to launch the quote application for the
                // current symbol.
                menuItem.Tag = "Flash";
                menuItem.FontSize = 14;
                Image menuImage = new Image();
                menuImage.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/A00026.png", System.Drawing.Imaging.ImageFormat.Png, true);
                menuImage.Height = 16;
                menuImage.Width = 16;
                menuItem.Icon = menuImage;
                menuItem.Click += new RoutedEventHandler(item_Click);
                contextMenu.Items.Add(menuItem);


                MenuItem menuItem1 = new MenuItem();
                menuItem1.Header = ((String)I4Framework.Func.GetResource("OptionTQuote.k0500", "Column Setting")).ToString();
                menuItem1.Tag = "1";
                menuItem1.FontSize = 14;
                Image menuImage1 = new Image();
                menuImage1.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/table.png", System.Drawing.Imaging.ImageFormat.Png, true);
                menuImage1.Height = 16;
                menuImage1.Width = 16;
                menuItem1.Icon = menuImage1;
                menuItem1.Click += new RoutedEventHandler(item_Click);
                contextMenu.Items.Add(menuItem1);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                                  ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return contextMenu;
        }

        /// <summary>
        /// Dispatches a menu click by the item's Tag string; unknown tags and senders that are not
        /// a MenuItem do nothing.
        /// </summary>
        void item_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem menuItem = sender as MenuItem;
                if (menuItem != null && menuItem.Tag != null)
                {
                    String strName = menuItem.Tag.ToString();
                    switch (strName)
                    {
                        case "Flash":                                 //銀行端，+快按鈕以外，增加Flash功能。
                            // The symbol comes from the shared top-row data. When it is non-empty,
                            // I4_AddSymbol is sent before I4_ExecApp; I4_ExecApp is then sent in
                            // every case, with the symbol appended after the "?" and empty when
                            // there is none.
                            string strsymbol = globalUserControl.mCommon.target.Symbol;
                            if (strsymbol != "")
                            {
                                DataObject objmsg = new DataObject();
                                objmsg.Symbol = strsymbol;                                    //先將要查詢的代碼給Flash啟動時可以用
                                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.LEVEL1, objmsg, "I4_AddSymbol");
                            }
                            // I4_ExecApp is sent with Application.Current as sender rather than
                            // this control.
                            I4Framework.Func.SendMessage(Application.Current, I4Framework.Define.MessageType.LEVEL1, "A00026?" + strsymbol, "I4_ExecApp");  //根據預設APP啟動報價，方便查詢           
                            break;
                        case "1":                                        //表格標題欄位設定
                            // Tag "1" is shared by both menus, so either one opens the dialog.
                            ShowSettingWindow();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                  ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #region 1.OptionSelector
        /// <summary>
        /// Shows the column dialog modally over the containing window. When the user confirms,
        /// every entry of the static ColumnSettingWindow1.colDatas sets its column to the original
        /// width if checked or to zero if unchecked, and the result is saved. Cancel or close
        /// leaves widths and settings untouched.
        /// </summary>
        private void ShowSettingWindow()
        {
            try
            {
                ColumnSettingWindow1 window = new ColumnSettingWindow1(grid, globalUserControl);
                Window parent1 = Window.GetWindow(this);
                window.Owner = parent1;
                window.ShowDialog();
                // DialogResult is a nullable bool; null (window closed) and false both skip the
                // update.
                if (window.DialogResult != null && (bool)window.DialogResult)
                {
                    foreach (ColumnData1 cd in ColumnSettingWindow1.colDatas)
                    {
                        // Each name is looked up in the width maps and the index map; a name
                        // missing from them throws, the catch logs it, columns already handled
                        // keep their new widths, and SaveColumnSetting is not reached.
                        target_columnLength_map[cd.Name] = cd.Check ? ori_target_columnLength_map[cd.Name] : new GridLength(0);
                        grid.ColumnDefinitions[target_name_columnIdx_map[cd.Name]].Width = target_columnLength_map[cd.Name];
                    }
                    // Saved only after all widths are applied, so the stored string matches what
                    // is on screen.
                    SaveColumnSetting();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                  ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 紀錄欄位設定
        /// </summary>
        private void SaveColumnSetting()
        {
            // Encodes visibility as one digit per column in key order: 1 when the current width
            // equals the original, else 0. With ten columns and the IV column (third key) hidden,
            // the stored value is "1,1,0,1,1,1,1,1,1,1".
            try
            {
                List<Int32> lPanel = new List<int>();
                foreach (string colname in target_name_columnIdx_map.Keys)
                {
                    // GridLength equality compares both value and unit, so a column counts as
                    // shown only at exactly its original width.
                    lPanel.Add(target_columnLength_map[colname] == ori_target_columnLength_map[colname] ? 1 : 0);
                }
                // OB options mode uses its own key, so the two modes keep separate layouts.
                if (globalUserControl.isOBOPTIONS)
                {
                    I4Framework.Func.SetAppCommonProperty("SolraLia_ColumnSettingWindow1.ColumnVisible_OB", String.Join<Int32>(",", lPanel.ToArray()));
                }
                else
                {
                    I4Framework.Func.SetAppCommonProperty("SolraLia_ColumnSettingWindow1.ColumnVisible", String.Join<Int32>(",", lPanel.ToArray()));
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                                  ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 還原欄位設定
        /// </summary>
        private void RestoreColumnSetting()
        {
            // Reads the saved string for the current mode and hides each column whose position
            // holds "0"; a "1" leaves that column's width as it is rather than setting it. With no
            // owner or no saved value the string stays empty and nothing changes.
            try
            {
                string columnvisible = "";
                if (globalUserControl != null)
                {
                    if (globalUserControl.isOBOPTIONS)
                    {
                        columnvisible = I4Framework.Func.GetAppCommonProperty("SolraLia_ColumnSettingWindow1.ColumnVisible_OB", "").ToString();
                    }
                    else
                    {
                        columnvisible = I4Framework.Func.GetAppCommonProperty("SolraLia_ColumnSettingWindow1.ColumnVisible", "").ToString();
                    }
                }
                if (columnvisible != "")
                {
                    string[] splits = columnvisible.Split(',');
                    List<string> LStr = new List<string>(splits);
                    int nIndex = 0;
                    // A shorter saved string, for example eight entries against ten columns, gets
                    // "1" appended for each missing position (two here), so newly added columns
                    // start visible. A longer string is read only up to the column count.
                    if (LStr.Count < target_name_columnIdx_map.Count)
                    {
                        for (int i = 1; i <= target_name_columnIdx_map.Count - splits.Length; i++)
                        {
                            LStr.Add("1");
                        }
                    }
                    // nIndex walks the list in step with the keys, so position n applies to the
                    // n-th key.
                    foreach (string colname in target_name_columnIdx_map.Keys)
                    {
                        if (LStr[nIndex] == "0")
                        {
                            target_columnLength_map[colname] = new GridLength(0);
                            grid.ColumnDefinitions[target_name_columnIdx_map[colname]].Width = target_columnLength_map[colname];
                        }
                        nIndex++;
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                                  ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #endregion

        #region ShowFunction
        /// <summary>
        /// Opens a TVChart component through DockTrader_NewComponent. The message is a
        /// comma-separated string: the chart id from Common.strTVChart, then the chart address
        /// followed by the symbol, and, when the owner has a non-empty layout name, that layout
        /// name as a further field.
        /// </summary>
        public void ShowDayTrendChart(string symbol, string name)          //放調用圖表windows函數
        {
            try
            {
                // The null-conditional makes a missing owner behave like an empty layout name, so
                // the first branch runs.
                if (globalUserControl?.m_sMyLayoutName == null || globalUserControl.m_sMyLayoutName == "")
                {                                                        //銀行端，Quote選擇權開啟Q=TVChart通道
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.LEVEL1, Common.strTVChart + ",https://tvchart.example/tvc/ " + symbol, "DockTrader_NewComponent");
                }
                else                                              //股票報價選擇權開啟Q=TVChart通道
                {
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.LEVEL1, Common.strTVChart + ",https://tvchart.example/tvc/ " + symbol + "," + globalUserControl.m_sMyLayoutName, "DockTrader_NewComponent");
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, null,
                                  ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #region 連結技術線圖函數

        /// <summary>
        /// Underlying-row trend icon: charts the underlying symbol with the underlying name.
        /// </summary>
        void image_techchart2_1_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                ShowDayTrendChart(globalUserControl.mCommon.target_symbol_underlying, globalUserControl.mCommon.target.Name_Underlying);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                                  ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Underlying-row technical icon: opens a technical window for the underlying symbol, then
        /// broadcasts ChangeSymbol1 with the underlying symbol, its name and the layout name so
        /// linked views follow the same symbol.
        /// </summary>
        void image_techchart2_2_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // 銀行端，Quote選擇權VBC開啟T=通道，按下技術Icon產生個別視窗
                Common.ShowTechWindow(globalUserControl.mCommon.target_symbol_underlying, globalUserControl.mCommon.target.Name, true, globalUserControl?.m_sMyLayoutName);

                //銀行端，選上的報價由To選擇權的圖，自動轉成股票圖表通道，開啟O=，也會自動跳出To股票報價系統
                DataObject msg = new DataObject();
                // Symbol, display name and layout name are the payload every ChangeSymbol1 and
                // I4_ChangeSymbol message in this control carries.
                msg.Symbol = globalUserControl.mCommon.target_symbol_underlying;
                msg.SecurityName = globalUserControl.mCommon.target.Name_Underlying;
                msg.StrParam = globalUserControl.m_sMyLayoutName;
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.LEVEL1, msg, "ChangeSymbol1");
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                                  ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Top-row trend icon: the future symbol is charted only when the underlying has one of the
        /// two prefixes; for any other underlying the click does nothing.
        /// </summary>
        void image_techchart1_1_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if ((globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.S.") || globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.F.")))
                    ShowDayTrendChart(globalUserControl.mCommon.target_symbol_future, globalUserControl.mCommon.target.Name);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                                  ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Top-row technical icon: the symbol is the future symbol when the underlying has one of
        /// the two prefixes and empty otherwise. The window opens and ChangeSymbol1 is sent in both
        /// cases, with the empty symbol in the second.
        /// </summary>
        void image_techchart1_2_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                string future_symbol = "";
                if ((globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.S.") || globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.F.")))
                {
                    future_symbol = globalUserControl.mCommon.target_symbol_future;
                }

                Common.ShowTechWindow(future_symbol, globalUserControl.mCommon.target.Name, true, globalUserControl?.m_sMyLayoutName);

                DataObject msg = new DataObject();
                msg.Symbol = future_symbol;
                msg.SecurityName = globalUserControl.mCommon.target.Name;
                msg.StrParam = globalUserControl.m_sMyLayoutName;
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.LEVEL1, msg, "ChangeSymbol1");
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                  ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #region 報價改成報標
        /// <summary>
        /// Underlying name click: the guard reads mCommon.target_symbol_underlying, while the
        /// message carries target.Symbol_Underlying and target.Name_Underlying from the bound row
        /// data.
        /// </summary>
        void text_underlying_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {                                                // 銀行端，Q=報價(標)開啟通道位置
                if (globalUserControl.mCommon.target_symbol_underlying != "")  //改成報標名稱,如果串名稱是留空白
                {
                    DataObject msg = new DataObject();
                    // To 選擇權的報價(標)，封包傳送方式
                    msg.Symbol = globalUserControl.mCommon.target.Symbol_Underlying;
                    msg.SecurityName = globalUserControl.mCommon.target.Name_Underlying;
                    msg.StrParam = globalUserControl.m_sMyLayoutName;
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.LEVEL1, msg, "I4_ChangeSymbol");
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                                  ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Top-row name click: sends I4_ChangeSymbol for target.Symbol, and nothing when that
        /// symbol is empty, which is the state ClearData_Hot and ClearData_Future leave.
        /// </summary>
        void text_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {                                                    // 銀行端，Q=報價(標)開啟通道位置
                if (globalUserControl.mCommon.target.Symbol != "")   //改成報標名稱,如果串名稱是留空白  
                {
                    DataObject msg = new DataObject();
                    // To 選擇權的報價(標)，封包傳送方式
                    msg.Symbol = globalUserControl.mCommon.target.Symbol;
                    msg.SecurityName = globalUserControl.mCommon.target.Name;
                    msg.StrParam = globalUserControl.m_sMyLayoutName;
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.LEVEL1, msg, "I4_ChangeSymbol");
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                  ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #endregion

        //下單視窗
        private void ShowOrderBoxWindow(int side)
        {
            // Opens an order box for the future symbol; side is 1 from the ask button and 2 from
            // the bid button. Nothing happens when showTechChartButton is false or the underlying
            // has neither of the two prefixes.
            try
            {
                if (this.showTechChartButton)                     //銀行端，Q取消+Quote(標)快速下單的啟動按鈕
                {
                    // A UseLastFiveOrderBox value of "1" picks ShowOrderBox2, which gets only
                    // symbol and side; any other value uses ShowOrderBox3 with a name and a price.
                    if (I4Framework.Func.GetAppCommonProperty("UseLastFiveOrderBox", "0").ToString() == "1")
                    {
                        if (globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.S.") || globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.F."))
                        Common.ShowOrderBox2(globalUserControl.mCommon.target_symbol_future, side);
                    }
                    else
                    {
                        if (globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.S.") || globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.F."))
                        {
                            // Side 1 takes the best sell price and side 2 the best buy price of
                            // the future row.
                            string strPrice = side == 1 ? globalUserControl.mCommon.target.BestSellPrice_Future : globalUserControl.mCommon.target.BestBuyPrice_Future;
                            string symbolname;
                            // dict_symbolName in mCommon caches Util.GetSymbolName results, so
                            // each symbol is looked up once and the result is shared with every
                            // other user of mCommon.
                            if (globalUserControl.mCommon.dict_symbolName.ContainsKey(globalUserControl.mCommon.target_symbol_future))
                            {
                                symbolname = globalUserControl.mCommon.dict_symbolName[globalUserControl.mCommon.target_symbol_future];
                            }
                            else
                            {
                                symbolname = Util.GetSymbolName(globalUserControl.mCommon.target_symbol_future);
                                globalUserControl.mCommon.dict_symbolName[globalUserControl.mCommon.target_symbol_future] = symbolname;
                            }
                            // A price equal to TQuoteControl.strMarketPrice, which the future tick
                            // writes in place of the ±999999999000 values, is passed on as an
                            // empty string.
                            globalUserControl.mCommon.ShowOrderBox3(2, globalUserControl.mCommon.target_symbol_future, symbolname, 1, side, strPrice == globalUserControl.TQuoteControl.strMarketPrice ? "" : strPrice, globalUserControl);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                  ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }                    //下單視窗快速啟動函數

        #region 各種單次下單按鈕，推廣收益專案時，銀行要求的功能。改成顯示平時不顯示按鈕

        // Quote(標) 現貨 Ask 一次下單，4橘色          銀行端，目前 User 不需要用到此項目。
        private void btn_ask_underlying_Click(object sender, RoutedEventArgs e)
        {
            // Underlying ask button. With UseLastFiveOrderBox it calls ShowOrderBox2 with side 2;
            // otherwise it returns for symbols with the "TC.S." prefix and calls ShowOrderBox3
            // with side 1 and the underlying best sell price.
            try
            {
                if (I4Framework.Func.GetAppCommonProperty("UseLastFiveOrderBox", "0").ToString() == "1")
                {
                    Common.ShowOrderBox2(globalUserControl.mCommon.target_symbol_underlying, 2);
                }
                else
                {
                    if (globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.S."))
                        return;
                    string symbolname;
                    if (globalUserControl.mCommon.dict_symbolName.ContainsKey(globalUserControl.mCommon.target_symbol_underlying))
                    {
                        symbolname = globalUserControl.mCommon.dict_symbolName[globalUserControl.mCommon.target_symbol_underlying];
                    }
                    else
                    {
                        symbolname = Util.GetSymbolName(globalUserControl.mCommon.target_symbol_underlying);
                        globalUserControl.mCommon.dict_symbolName[globalUserControl.mCommon.target_symbol_underlying] = symbolname;
                    }
                    // The price is blanked when it equals strMarketPrice, as in
                    // ShowOrderBoxWindow.
                    globalUserControl.mCommon.ShowOrderBox3(2, globalUserControl.mCommon.target_symbol_underlying, symbolname, 1, 1, globalUserControl.mCommon.target.BestSellPrice_Underlying == globalUserControl.TQuoteControl.strMarketPrice ? "" : globalUserControl.mCommon.target.BestSellPrice_Underlying, globalUserControl);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                  ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        // Quote(標) 現貨 Bid 一次下單 2藍               銀行端，目前 User 不需要用到此項目。
        private void btn_bid_underlying_Click(object sender, RoutedEventArgs e)
        {
            // Underlying bid button, mirroring the ask button: ShowOrderBox2 gets side 1,
            // ShowOrderBox3 gets side 2 and the underlying best buy price.
            try
            {
                if (I4Framework.Func.GetAppCommonProperty("UseLastFiveOrderBox", "0").ToString() == "1")
                {
                    Common.ShowOrderBox2(globalUserControl.mCommon.target_symbol_underlying, 1);
                }
                else
                {
                    if (globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.S."))
                        return;
                    string symbolname;
                    if (globalUserControl.mCommon.dict_symbolName.ContainsKey(globalUserControl.mCommon.target_symbol_underlying))
                    {
                        symbolname = globalUserControl.mCommon.dict_symbolName[globalUserControl.mCommon.target_symbol_underlying];
                    }
                    else
                    {
                        symbolname = Util.GetSymbolName(globalUserControl.mCommon.target_symbol_underlying);
                        globalUserControl.mCommon.dict_symbolName[globalUserControl.mCommon.target_symbol_underlying] = symbolname;
                    }
                    globalUserControl.mCommon.ShowOrderBox3(2, globalUserControl.mCommon.target_symbol_underlying, symbolname, 1, 2, globalUserControl.mCommon.target.BestBuyPrice_Underlying == globalUserControl.TQuoteControl.strMarketPrice ? "" : globalUserControl.mCommon.target.BestBuyPrice_Underlying, globalUserControl);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                  ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // Quote(標) Ask 一次下單 4橘                   銀行端，目前 User 不需要用到此項目。
        void btn_ask_Click(object sender, RoutedEventArgs e)
        {
            // No try block here, so an exception from the owner or the name lookup is not caught
            // in this method. It opens the order box for side 1, then sends I4_ChangeSymbol for
            // the future symbol with quantity "1" and the top-row best sell price, which may be
            // the "-" placeholder.
            ShowOrderBoxWindow(1);
            DataObject msg = new DataObject();
            msg.Symbol = globalUserControl.mCommon.target_symbol_future;
            string symbolname;
            if (globalUserControl.mCommon.dict_symbolName.ContainsKey(globalUserControl.mCommon.target_symbol_future))
            {
                symbolname = globalUserControl.mCommon.dict_symbolName[globalUserControl.mCommon.target_symbol_future];
            }
            else
            {
                symbolname = Util.GetSymbolName(globalUserControl.mCommon.target_symbol_future);
                globalUserControl.mCommon.dict_symbolName[globalUserControl.mCommon.target_symbol_future] = symbolname;
            }
            msg.SecurityName = symbolname;
            msg.StrParam = globalUserControl.m_sMyLayoutName;
            msg.Price = globalUserControl.mCommon.target.BestSellPrice;
            msg.Qty = "1";
            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.LEVEL1, msg, "I4_ChangeSymbol");
        }
        // Quote(標) Bid 一次下單 2藍                   銀行端，目前 User 不需要用到此項目。
        void btn_bid_Click(object sender, RoutedEventArgs e)
        {
            // Bid counterpart of btn_ask_Click: side 2 and the top-row best buy price.
            ShowOrderBoxWindow(2);
            DataObject msg = new DataObject();
            msg.Symbol = globalUserControl.mCommon.target_symbol_future;
            string symbolname;
            if (globalUserControl.mCommon.dict_symbolName.ContainsKey(globalUserControl.mCommon.target_symbol_future))
            {
                symbolname = globalUserControl.mCommon.dict_symbolName[globalUserControl.mCommon.target_symbol_future];
            }
            else
            {
                symbolname = Util.GetSymbolName(globalUserControl.mCommon.target_symbol_future);
                globalUserControl.mCommon.dict_symbolName[globalUserControl.mCommon.target_symbol_future] = symbolname;
            }
            msg.SecurityName = symbolname;
            msg.StrParam = globalUserControl.m_sMyLayoutName;
            msg.Price = globalUserControl.mCommon.target.BestBuyPrice;
            msg.Qty = "1";
            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.LEVEL1, msg, "I4_ChangeSymbol");
        }

        #endregion

        // 原技術線圖按鈕             銀行端，自訂功能啟動技術線圖視窗，改靠上右鍵啟動。
        void btn_valletix_Click(object sender, RoutedEventArgs e)
        {
            // Same steps as image_techchart1_2_MouseLeftButtonUp: a technical window plus
            // ChangeSymbol1 for the future symbol, or for an empty symbol when the underlying has
            // neither prefix.
            try
            {
                string symbolname = "";
                if ((globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.S.") || globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.F.")))
                {
                    symbolname = globalUserControl.mCommon.target_symbol_future;
                }
                Common.ShowTechWindow(symbolname, globalUserControl.mCommon.target.Name, true, globalUserControl?.m_sMyLayoutName);

                DataObject msg = new DataObject();
                msg.Symbol = symbolname;
                msg.SecurityName = globalUserControl.mCommon.target.Name;
                msg.StrParam = globalUserControl.m_sMyLayoutName;
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.LEVEL1, msg, "ChangeSymbol1");
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                  ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #region 自ToQuote架構
        /// <summary>
        /// loaded時讀取顯示設定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TargetQuote_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs once per instance. It sizes fonts, switches the DataContext to the shared
            // mCommon.target so bindings show what QuoteAPI_OnQuoteData writes, and chooses
            // between plain price text and bid/ask buttons based on the Tag.
            try
            {
                if (isLoaded)
                {
                    return;
                }

                this.isLoaded = true;
                this.FontSizeInitial();

                // Replaces the TargetData context set in setUserControlhandle. The owner must be
                // set by now; otherwise the catch logs the error and, because isLoaded is already
                // true, the setup is not attempted again.
                this.DataContext = globalUserControl.mCommon.target;

                // Tag "0" turns off both the chart image and, through showTechChartButton, the
                // top-row order entry.
                if (this.Tag != null && this.Tag.ToString() == "0")
                {
                    this.showTechChartButton = false;
                    this.image_techchart.Visibility = Visibility.Collapsed;
                }

                // The price texts get a hand cursor and underline but are then collapsed, so the
                // visible prices are the bid/ask buttons.
                if (this.showTechChartButton)
                {
                    //--------------------------------------------------------------------------------------
                    //銀行端，報價(標)顯示報價按鈕
                    this.text_buyprice.Cursor = System.Windows.Input.Cursors.Hand;
                    this.text_sellprice.Cursor = System.Windows.Input.Cursors.Hand;
                    this.text_buyprice.TextDecorations = System.Windows.TextDecorations.Underline;
                    this.text_sellprice.TextDecorations = System.Windows.TextDecorations.Underline;

                    this.border_bid.Visibility = Visibility.Visible;
                    this.border_ask.Visibility = Visibility.Visible;
                    this.btn_bid.Visibility = Visibility.Visible;
                    this.btn_ask.Visibility = Visibility.Visible;

                    this.text_buyprice.Visibility = System.Windows.Visibility.Collapsed;
                    this.text_sellprice.Visibility = System.Windows.Visibility.Collapsed;
                }
                //--------------------------------------------------------------------------------------
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                  ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #region 與QuoteAPI通訊
        /// <summary>
        /// QuoteAPI_OnCommandMsg() ，報價系統回應指令
        /// MsgType = 2 代表報價重要訊息 subscribe 成功扣款失敗, 或 登入失敗..等 ，MsgCode =0代表啟動時連線失敗，code=1連線成功
        /// </summary>
        /// <param name="MsgType"></param>
        /// <param name="MsgCode"></param>
        /// <param name="MsgString"></param>
        public void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // Tracks connection from command messages: only MsgType 2 matters, where MsgCode 0
            // marks disconnected and 1 connected; other types and codes are ignored.
            try
            {
                if (MsgType == 2)
                {
                    switch (MsgCode)
                    {
                        case 0://斷線
                            IsQuoteAPIConnected = false;
                            break;
                        case 1://連線
                            IsQuoteAPIConnected = true;

                            // Resubscribes after a reconnect only when nConnectRet is 1.
                            if (nConnectRet == 1)
                                DoSubSymbols();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                  ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region 訂閱選擇權契約ATM Quote
        /// <summary>
        /// Subscribes prices for the hot, future and underlying symbols, greeks for the underlying,
        /// future and hot symbols, and the user-defined quote for the hot month. Each API call runs
        /// on a new thread and reads the mCommon field when that thread runs. The list entries are
        /// added at once on the calling thread, and unlike SubFuture the lists are not checked
        /// before calling, so symbols already listed are subscribed again.
        /// </summary>
        private void DoSubSymbols()
        {
            new Thread(new ThreadStart(() =>
            {
                Quote.SubSymbol(globalUserControl.QuoteAPI, 1, globalUserControl.mCommon.target_symbol_hot);
            })).Start();

            if (!list_sub_quote.Contains(globalUserControl.mCommon.target_symbol_hot))
                list_sub_quote.Add(globalUserControl.mCommon.target_symbol_hot);

            new Thread(new ThreadStart(() =>
            {
                Quote.SubSymbol(globalUserControl.QuoteAPI, 1, globalUserControl.mCommon.target_symbol_future);
            })).Start();
            if (!list_sub_quote.Contains(globalUserControl.mCommon.target_symbol_future))
                list_sub_quote.Add(globalUserControl.mCommon.target_symbol_future);

            new Thread(new ThreadStart(() =>
            {
                Quote.SubSymbol(globalUserControl.QuoteAPI, 1, globalUserControl.mCommon.target_symbol_underlying);
            })).Start();
            if (!list_sub_quote.Contains(globalUserControl.mCommon.target_symbol_underlying))
                list_sub_quote.Add(globalUserControl.mCommon.target_symbol_underlying);

            new Thread(new ThreadStart(() =>
            {
                Quote.SubGreeks(globalUserControl.QuoteAPI, globalUserControl.mCommon.target_symbol_underlying, "");
            })).Start();
            if (!list_sub_greek.Contains(globalUserControl.mCommon.target_symbol_underlying))
                list_sub_greek.Add(globalUserControl.mCommon.target_symbol_underlying);
            new Thread(new ThreadStart(() =>
            {
                Quote.SubGreeks(globalUserControl.QuoteAPI, globalUserControl.mCommon.target_symbol_future, "");
            })).Start();
            if (!list_sub_greek.Contains(globalUserControl.mCommon.target_symbol_future))
                list_sub_greek.Add(globalUserControl.mCommon.target_symbol_future);
            #region SubUDQuote
            // Reuses the stored hot-month symbol; SubUDQuote writes the same value back and does
            // nothing unless enableSubUDQuote is set.
            SubUDQuote(globalUserControl.mCommon.target_symbol_hotMonth);
            #endregion
            new Thread(new ThreadStart(() =>
            {
                Quote.SubGreeks(globalUserControl.QuoteAPI, globalUserControl.mCommon.target_symbol_hot, "");
            })).Start();
            if (!list_sub_greek.Contains(globalUserControl.mCommon.target_symbol_hot))
                list_sub_greek.Add(globalUserControl.mCommon.target_symbol_hot);
        }

        /// <summary>
        /// 訂閱選擇權？，選取ATM
        /// </summary>
        public void StartSetOptionTimer()
        {
            // Schedules SetOptionData once, 1000 ms from now, with a period of 0 meaning no
            // repeat. Disposing the previous timer cancels its pending call, so several starts
            // within a second produce a single call one second after the last.
            try
            {
                if (setOptionDataTimer != null)
                    setOptionDataTimer.Dispose();
                setOptionDataTimer = new Timer(new TimerCallback(SetOptionData), null, 1000, 0);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                  ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Timer callback, run on a thread-pool thread. It calls
        /// OptionSelectorControl.SetOptionData only if a request is pending, and clears the flag
        /// first so a later tick does not repeat the call.
        /// </summary>
        private void SetOptionData(object state)
        {
            try
            {
                if (needSetTQuoteData)
                {
                    needSetTQuoteData = false;
                    globalUserControl.OptionSelectorControl.SetOptionData();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                  ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// 報價資訊跳動更新
        /// </summary>
        /// <param name="SecurityType">商品類別</param>
        /// <param name="DataType">報價類型</param>
        /// <param name="QuoteData">報價資料</param>
        public void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            // Routes quote callbacks: DataType 6 is greeks, and DataType 1 is a quote whose
            // SecurityType is 1 (stock underlying) or 2 (future). Any other type, and any symbol
            // not tracked in mCommon, is ignored. All results are written into mCommon and
            // mCommon.target.
            try
            {
                if (DataType == 6)
                {
                    OptionGreeks greeks = (OptionGreeks)QuoteData;
                    // long.MinValue marks a missing value and becomes "-". Otherwise the raw value
                    // is divided by 10,000,000,000, rounded to Common.frac_IV digits and printed
                    // with that many; with frac_IV at 2, a raw 2534000000 gives 0.2534 and then
                    // "0.25".
                    string IV = greeks.ImpVol == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((Decimal)greeks.ImpVol / 10000000000, Common.frac_IV));//IV
                    string pIV = greeks.PreImpVol == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((Decimal)greeks.PreImpVol / 10000000000, Common.frac_IV));//IV
                    string BIV = greeks.BIV == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((Decimal)greeks.BIV / 10000000000, Common.frac_IV));//IV
                    string SIV = greeks.SIV == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((Decimal)greeks.SIV / 10000000000, Common.frac_IV));//IV
                    string HV = greeks.HV_W4 == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((Decimal)greeks.HV_W4 / 10000000000, Common.frac_IV));
                    double iv, pastiv;
                    // A "-" fails to parse and leaves 0, so a missing IV compares as zero.
                    double.TryParse(IV, out iv);
                    double.TryParse(pIV, out pastiv);

                    // Future greeks fill the top row only when the underlying has one of the two
                    // prefixes.
                    if (globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.S.") || globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.F."))
                    {
                        if (greeks.Symbol == globalUserControl.mCommon.target_symbol_future)
                        {
                            globalUserControl.mCommon.target.IV = IV;
                            globalUserControl.mCommon.target.HV20 = HV;
                            // Color code: 0 when IV equals the previous IV, 1 when higher, 2 when
                            // lower; an iv of 0.25 against 0.22 gives 1.
                            globalUserControl.mCommon.target.ColorIV = iv.Equals(pastiv) ? 0 : iv > pastiv ? 1 : 2;
                        }
                    }
                    // Underlying greeks fill the underlying row whatever the prefix.
                    if (greeks.Symbol == globalUserControl.mCommon.target_symbol_underlying)
                    {
                        globalUserControl.mCommon.target.IV_Underlying = IV;
                        globalUserControl.mCommon.target.BIV_Underlying = BIV;
                        globalUserControl.mCommon.target.SIV_Underlying = SIV;
                        globalUserControl.mCommon.target.PIV_Underlying = pIV;
                        globalUserControl.mCommon.target.HV20_Underlying = HV;
                        globalUserControl.mCommon.target.ColorIV_Underlying = iv.Equals(pastiv) ? 0 : iv > pastiv ? 1 : 2;
                    }
                }
                else if (DataType == 1)
                {
                    switch (SecurityType)
                    {
                        case 1: //現貨標的
                            // Stock ticks for any symbol other than the current underlying return
                            // immediately.
                            QuoteDataStock stock = (QuoteDataStock)QuoteData;
                            if (stock.Symbol != globalUserControl.mCommon.target_symbol_underlying)
                                return;

                            globalUserControl.mCommon.target.BidAskVisibility_Underlying = Visibility.Visible;
                            globalUserControl.mCommon.target.SecurityName_Underlying = stock.SecurityName;
                            // TradeDate is sliced into four, two and two digits as "yyyy/MM/dd".
                            // FilledTime is read as hhmmss and the thousands part of PreciseTime
                            // as milliseconds: FilledTime 93015 with PreciseTime 123456 gives
                            // "09:30:15.123".
                            string tradedate = stock.TradeDate.ToString();
                            string time = "";

                            try
                            {
                                if (tradedate.Length >= 8)
                                {
                                    tradedate = tradedate.Substring(0, 4) + "/" + tradedate.Substring(4, 2) + "/" + tradedate.Substring(6, 2);
                                }

                                time = string.Format("{0:00}:{1:00}:{2:00}.{3:000}", stock.FilledTime / 10000 % 100, stock.FilledTime / 100 % 100, stock.FilledTime % 100, stock.PreciseTime / 1000 % 1000);

                                // The parsed wall time is labelled UTC and then converted to local
                                // time, so the shown time is shifted by the machine's UTC offset.
                                // Any parse failure leaves an empty time.
                                DateTime dt = DateTime.Parse(tradedate + " " + time); //因為TWSE/OTC 都傳台灣時間過來，這樣會有時間差，所以要強制加入時區資訊
                                DateTime dtUtc = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
                                DateTime ldt = dtUtc.ToLocalTime();
                                tradedate = ldt.ToString("yyyy/MM/dd");
                                time = ldt.ToString("HH:mm:ss.fff");
                            }
                            catch (Exception)
                            {
                                time = "";
                            }

                            globalUserControl.mCommon.target.Time_Underlying = time;
                            // A missing bid or ask shows "-".
                            globalUserControl.mCommon.target.BestBuyPrice_Underlying = stock.Bid == long.MinValue ? "-" : Util.ConvertToDisplay(stock.Symbol, stock.Bid);
                            globalUserControl.mCommon.target.BestSellPrice_Underlying = stock.Ask == long.MinValue ? "-" : Util.ConvertToDisplay(stock.Symbol, stock.Ask);
                            globalUserControl.mCommon.target.BuyVolume_Underlying = stock.BidVolume;
                            globalUserControl.mCommon.target.SellVolume_Underlying = stock.AskVolume;
                            // An ask string starting with "-" hides the bid/ask area; this covers
                            // both the placeholder and a negative price.
                            if (globalUserControl.mCommon.target.BestSellPrice_Underlying.StartsWith("-"))
                            {
                                globalUserControl.mCommon.target.BidAskVisibility_Underlying = Visibility.Hidden;
                            }
                            else
                            {
                                globalUserControl.mCommon.target.BidAskVisibility_Underlying = Visibility.Visible;
                            }

                            Util.InstrumentInfo info00 = Util.GetInstrumentInfo(stock.Symbol);
                            // The trade price is "" when missing; the decimal
                            // target_price_underlying is derived from this string next.
                            globalUserControl.mCommon.target.TradingPrice_Underlying = stock.TradingPrice == long.MinValue ? "" : Util.ConvertToDisplay(stock.Symbol, stock.TradingPrice);
                            if (globalUserControl.mCommon.target.TradingPrice_Underlying != "")
                            {
                                // A display string with '/' is converted back to the raw long by
                                // ConvertToTrade and scaled down by 10,000,000,000; a plain
                                // decimal string is parsed directly, and a failed parse leaves 0.
                                if (globalUserControl.mCommon.target.TradingPrice_Underlying.Contains('/'))
                                {
                                    globalUserControl.mCommon.target_price_underlying = (decimal)Util.ConvertToTrade(globalUserControl.mCommon.target.Symbol_Underlying, globalUserControl.mCommon.target.TradingPrice_Underlying);
                                    globalUserControl.mCommon.target_price_underlying /= 10000000000M;
                                }
                                else
                                {
                                    decimal.TryParse(globalUserControl.mCommon.target.TradingPrice_Underlying, out globalUserControl.mCommon.target_price_underlying);
                                }
                            }
                            else
                            {
                                globalUserControl.mCommon.target_price_underlying = 0;
                            }


                            // With no usable trade price the reference price is used instead: a
                            // raw 185000000000000 gives 18500.
                            if (globalUserControl.mCommon.target_price_underlying <= 0)
                                globalUserControl.mCommon.target_price_underlying = (decimal)stock.ReferencePrice / 10000000000M;
                            globalUserControl.mCommon.target.YClosedPrice_Underlying = stock.YClosedPrice == long.MinValue ? "" : Util.ConvertToDisplay(stock.Symbol, stock.YClosedPrice);
                            globalUserControl.mCommon.target.ReferencePrice_Underlying = stock.ReferencePrice == long.MinValue ? "" : Util.ConvertToDisplay(stock.Symbol, stock.ReferencePrice);

                            // Change text: "▼" plus the absolute value when negative, "▲" plus the
                            // value when positive, empty at zero, and "-" when missing.
                            string change = "-";
                            if (stock.Change != long.MinValue)
                            {
                                change = stock.Change < 0 ?
                                    string.Format("▼{0}", Util.ConvertToDisplay(stock.Symbol, Math.Abs(stock.Change))) : stock.Change > 0 ?
                                        string.Format("▲{0}", Util.ConvertToDisplay(stock.Symbol, stock.Change)) : "";
                            }

                            // The percent uses the raw longs, whose common scale cancels: a Change
                            // of 1500000000000 over a ReferencePrice of 185000000000000 gives
                            // "0.81%". It stays "0.00%" when either is missing and is "-" when the
                            // reference is zero.
                            string changePercent = "0.00%";
                            if (stock.Change != long.MinValue && stock.ReferencePrice != long.MinValue)
                            {
                                if (stock.ReferencePrice == 0)
                                {
                                    changePercent = "-";
                                }
                                else
                                {
                                    changePercent = string.Format("{0:0.00}%", ((double)stock.Change / (double)stock.ReferencePrice) * 100);
                                }

                            }

                            globalUserControl.mCommon.target.Change_Underlying = change;
                            globalUserControl.mCommon.target.ChangePercent_Underlying = changePercent;
                            globalUserControl.mCommon.target.TradingVolume_Underlying = stock.TradeVolume;
                            globalUserControl.mCommon.target.HighPrice_Underlying = stock.HighPrice == long.MinValue ? "-" : Util.ConvertToDisplay(stock.Symbol, stock.HighPrice);
                            globalUserControl.mCommon.target.LowPrice_Underlying = stock.LowPrice == long.MinValue ? "-" : Util.ConvertToDisplay(stock.Symbol, stock.LowPrice);
                            decimal high, low;
                            high = low = 0;
                            // The high/low strings are parsed back to decimals; a "-" makes the
                            // parse throw, so both come back as 0.
                            GetHighLowPriceFromTargetUnderlying(globalUserControl.mCommon.target.HighPrice_Underlying, globalUserControl.mCommon.target.LowPrice_Underlying, out high, out low);
                            // With an empty price list the values are only stored, without calling
                            // SetHighLowPrice.
                            if (globalUserControl.mCommon.list_price.Count > 0)
                            {
                                if (m_high != high || m_low != low)
                                {
                                    m_high = high;
                                    m_low = low;
                                    globalUserControl.TQuoteControl.SetHighLowPrice(m_high, m_low);
                                }
                            }
                            else
                            {
                                m_high = high;
                                m_low = low;
                            }

                            string referenceprice_underlying = stock.ReferencePrice == long.MinValue ? "-" : Util.ConvertToDisplay(stock.Symbol, stock.ReferencePrice);
                            // The reference price goes through the display string and back to raw
                            // before scaling, the same path slash prices take.
                            globalUserControl.mCommon.target_reference_underlying = (decimal)Util.ConvertToTrade(stock.Symbol, referenceprice_underlying) / 10000000000;

                            // Tick size comes from the instrument info. When it is missing or
                            // zero, the hot symbol's info is used for "TC.F." underlyings outside
                            // "TC.F.TWF.", and the future symbol's info otherwise.
                            Util.InstrumentInfo info = Util.GetInstrumentInfo(stock.Symbol);
                            decimal.TryParse(info.TickSize, out globalUserControl.mCommon.target_tick_underlying);
                            if (globalUserControl.mCommon.target_tick_underlying <= 0)
                            {
                                if (globalUserControl.mCommon.Underlying.StartsWith("TC.F.") &&
                                    !globalUserControl.mCommon.Underlying.StartsWith("TC.F.TWF."))
                                {
                                    info = Util.GetInstrumentInfo(globalUserControl.mCommon.target_symbol_hot);
                                    decimal.TryParse(info.TickSize, out globalUserControl.mCommon.target_tick_underlying);
                                }
                                else
                                {
                                    info = Util.GetInstrumentInfo(globalUserControl.mCommon.target_symbol_future);
                                    decimal.TryParse(info.TickSize, out globalUserControl.mCommon.target_tick_underlying);
                                }
                            }
                            // Counts decimals from the tick size's string form: 0.05 gives 4 - 1 -
                            // 1 = 2.
                            globalUserControl.mCommon.tick_size_len_underlying = globalUserControl.mCommon.target_tick_underlying.ToString().Length - globalUserControl.mCommon.target_tick_underlying.ToString().IndexOf('.') - 1;
                            if (globalUserControl.mCommon.tick_size_len_underlying < 0)
                            {
                                globalUserControl.mCommon.tick_size_len_underlying = 0;
                            }

                            // Colors compare against the reference price, or against yesterday's
                            // close when the reference is missing.
                            long Reference = stock.ReferencePrice == long.MinValue ? stock.YClosedPrice : stock.ReferencePrice;
                            int un_bidType = Common.getColorType(1, stock.Bid, Reference, stock.UpperLimitPrice, stock.LowerLimitPrice);
                            int un_askType = Common.getColorType(1, stock.Ask, Reference, stock.UpperLimitPrice, stock.LowerLimitPrice);
                            int un_tradingPriceType = Common.getColorType(1, stock.TradingPrice, Reference, stock.UpperLimitPrice, stock.LowerLimitPrice);
                            int un_highType = Common.getColorType(1, stock.HighPrice, Reference, stock.UpperLimitPrice, stock.LowerLimitPrice);
                            int un_lowType = Common.getColorType(1, stock.LowPrice, Reference, stock.UpperLimitPrice, stock.LowerLimitPrice);
                            globalUserControl.mCommon.target.ColorAsk_Underlying = un_askType;
                            globalUserControl.mCommon.target.ColorBid_Underlying = un_bidType;
                            globalUserControl.mCommon.target.ColorTradingPrice_Underlying = un_tradingPriceType;
                            globalUserControl.mCommon.target.ColorHigh_Underlying = un_highType;
                            globalUserControl.mCommon.target.ColorLow_Underlying = un_lowType;

                            // When the underlying stock is itself the future symbol, the same tick
                            // also fills the top row.
                            if (globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.S.") || globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.F"))
                            {
                                if (globalUserControl.mCommon.target_symbol_future == stock.Symbol)
                                {
                                    globalUserControl.mCommon.target.TradingPrice = stock.TradingPrice == long.MinValue ? "" : Util.ConvertToDisplay(stock.Symbol, stock.TradingPrice);
                                    if (globalUserControl.mCommon.target.TradingPrice != "")
                                    {
                                        // target_price is the raw trade price scaled down, or 0
                                        // when there is no trade.
                                        globalUserControl.mCommon.target_price = (decimal)stock.TradingPrice / 10000000000M;
                                    }
                                    else
                                    {
                                        globalUserControl.mCommon.target_price = 0;
                                    }
                                    globalUserControl.mCommon.target.BestBuyPrice = stock.Bid == long.MinValue ? "-" : Util.ConvertToDisplay(stock.Symbol, stock.Bid);
                                    globalUserControl.mCommon.target.BestSellPrice = stock.Ask == long.MinValue ? "-" : Util.ConvertToDisplay(stock.Symbol, stock.Ask);
                                    globalUserControl.mCommon.target.BuyVolume = stock.BidVolume;
                                    globalUserControl.mCommon.target.SellVolume = stock.AskVolume;
                                    globalUserControl.mCommon.target.Change = change;
                                    globalUserControl.mCommon.target.ChangePercent = changePercent;
                                    globalUserControl.mCommon.target.TradingVolume = stock.TradeVolume;
                                    globalUserControl.mCommon.target.HighPrice = stock.HighPrice == long.MinValue ? "-" : Util.ConvertToDisplay(stock.Symbol, stock.HighPrice);
                                    globalUserControl.mCommon.target.LowPrice = stock.LowPrice == long.MinValue ? "-" : Util.ConvertToDisplay(stock.Symbol, stock.LowPrice);
                                    globalUserControl.mCommon.target.Time = time;
                                    globalUserControl.mCommon.target.ColorAsk = un_askType;
                                    globalUserControl.mCommon.target.ColorBid = un_bidType;
                                    globalUserControl.mCommon.target.ColorTradingPrice = un_tradingPriceType;
                                    globalUserControl.mCommon.target.ColorHigh = un_highType;
                                    globalUserControl.mCommon.target.ColorLow = un_lowType;
                                }
                            }

                            if (stock.Symbol == globalUserControl.mCommon.target_symbol_future)
                            {
                                // The point value is read once, while it is still 0; an empty
                                // value counts as "1".
                                if (globalUserControl.mCommon.target_point_value == 0)
                                {
                                    string pointvalue = info.PointValue;
                                    if (pointvalue == "")
                                        pointvalue = "1";
                                    decimal.TryParse(pointvalue, out globalUserControl.mCommon.target_point_value);
                                }
                                // For a stock future symbol the future fields copy the underlying
                                // strings just written.
                                globalUserControl.mCommon.target.TradingPrice_Future = globalUserControl.mCommon.target.TradingPrice_Underlying;
                                globalUserControl.mCommon.target.ReferencePrice_Future = globalUserControl.mCommon.target.ReferencePrice_Underlying;
                                globalUserControl.mCommon.target.BestBuyPrice_Future = globalUserControl.mCommon.target.BestBuyPrice_Underlying;
                                globalUserControl.mCommon.target.BestSellPrice_Future = globalUserControl.mCommon.target.BestSellPrice_Underlying;
                            }

                            // SetATM is queued on this control's dispatcher at Loaded priority, so
                            // it runs on the UI thread after the current dispatcher work rather
                            // than inside this callback.
                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, (System.Threading.ThreadStart)(() =>
                            {
                                try
                                {
                                    globalUserControl.TQuoteControl.SetATM();
                                }
                                catch (Exception ex)
                                {
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                                     ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                            // A pending option-data request is handled on this tick and cleared,
                            // so the timer callback skips it.
                            if (needSetTQuoteData)
                            {
                                needSetTQuoteData = false;
                                globalUserControl.OptionSelectorControl.SetOptionData();
                            }
                            break;
                        case 2: //期貨
                            QuoteDataFuture future = (QuoteDataFuture)QuoteData;
                            // Only the hot, underlying, future and current-contract symbols are
                            // handled; ticks for any other future return.
                            if ((future.Symbol != globalUserControl.mCommon.target_symbol_hot) &&
                                (future.Symbol != globalUserControl.mCommon.target_symbol_underlying) &&
                                (future.Symbol != globalUserControl.mCommon.target_symbol_future) &&
                                (future.Symbol != globalUserControl.mCommon.target_symbol_future_current))
                            {
                                return;
                            }
                            // Copies go into locals so the simulated values below can replace
                            // trade price, volume and change without touching the tick object.
                            long UpperLimitPrice = future.UpperLimitPrice;
                            long LowerLimitPrice = future.LowerLimitPrice;
                            long BestBidPrice = future.Bid;
                            long BestAskPrice = future.Ask;
                            long TradingPrice = future.TradingPrice;
                            long TradeVolume = future.TradeVolume;
                            long Change = future.Change;
                            long HighPrice = future.HighPrice;
                            long LowPrice = future.LowPrice;
                            // For ".TWF." symbols the better of two quote fields is taken: the
                            // higher bid, and the lower ask when BestAsk is positive. A Bid of 100
                            // with a BestBid of 101 gives 101.
                            if (future.Symbol.Contains(".TWF."))
                            {
                                if (future.BestBid > BestBidPrice)
                                {
                                    BestBidPrice = future.BestBid;
                                }
                                if (future.BestAsk > 0 && future.BestAsk < BestAskPrice)
                                {
                                    BestAskPrice = future.BestAsk;
                                }
                            }
                            // For the current-contract tick the group status is one digit of the
                            // string at index 13, picked by the value at index 125 minus one as a
                            // zero-based position: status string "0213" with value 3 picks '1'.
                            if ((future.GetStringFromIndex(2) == "TWF") && (future.Symbol == globalUserControl.mCommon.target_symbol_future_current))
                            {
                                //分盤試撮
                                string groupstatus = future.GetStringFromIndex(13);
                                if (groupstatus != "")
                                {
                                    int i = (int)future.GetValueFromIndex(125) - 1;
                                    globalUserControl.mCommon.currentFutureGroupStatus = (int)Char.GetNumericValue(groupstatus[i]);
                                    globalUserControl.mCommon.currentFutureContractStatus = (int)future.GetValueFromIndex(121);

                                    // Uses the status that the future-symbol block below stores;
                                    // while that is -1 this step is skipped.
                                    int productStatus = globalUserControl.mCommon.currentFutureStatus;
                                    if (productStatus != -1)
                                    {
                                        productStatus = calculateFutureProductStatus(globalUserControl.mCommon.currentFutureStatus);
                                        // In status 1 or 3 the stored simulated price replaces the
                                        // future trade price.
                                        if (productStatus == 1 || productStatus == 3)
                                        {
                                            globalUserControl.mCommon.target.TradingPrice_Future = globalUserControl.mCommon.currentFutureSimPrice == long.MinValue ? "-" : Util.ConvertToDisplay(globalUserControl.mCommon.target_symbol_future, globalUserControl.mCommon.currentFutureSimPrice);
                                            // While futureMonthShift is set, target_price_future
                                            // is left as it was.
                                            if (!globalUserControl.mCommon.futureMonthShift)
                                            {
                                                if (globalUserControl.mCommon.target.TradingPrice_Future != "-")
                                                {//切期，會被兩處計算程序進行計算，造成價格震盪
                                                    globalUserControl.mCommon.target_price_future = (decimal)Util.ConvertToTrade(globalUserControl.mCommon.target_symbol_future, globalUserControl.mCommon.target.TradingPrice_Future);
                                                    globalUserControl.mCommon.target_price_future /= 10000000000;
                                                }
                                                else
                                                {
                                                    globalUserControl.mCommon.target_price_future = 0;
                                                }
                                            }
                                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, (System.Threading.ThreadStart)(() =>
                                            {
                                                try
                                                {
                                                    globalUserControl.TQuoteControl.SetATM();
                                                }
                                                catch (Exception ex)
                                                {
                                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                                                     ex.Message + Environment.NewLine + ex.StackTrace);
                                                }
                                            }));

                                            if (globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.S.") || globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.F."))
                                            {
                                                //分盤試撮狀態Hot Month不填入資訊
                                                if (globalUserControl.mCommon.currentFutureSimPrice == long.MinValue)
                                                    globalUserControl.mCommon.target.TradingPrice = "-";
                                                else
                                                    globalUserControl.mCommon.target.TradingPrice = Util.ConvertToDisplay(globalUserControl.mCommon.target_symbol_future, globalUserControl.mCommon.currentFutureSimPrice);

                                                bool needsend = false;
                                                // OptionTrader_ChangeTargetPrice is sent only when
                                                // target_price was 0 before this update, so only the
                                                // first price after a reset triggers it.
                                                if (globalUserControl.mCommon.target_price == 0)
                                                    needsend = true;
                                                if (globalUserControl.mCommon.target.TradingPrice != "-")
                                                {                                               //分盤試撮成交價的跳動通道
                                                    globalUserControl.mCommon.target_price = (decimal)Util.ConvertToTrade(globalUserControl.mCommon.target.Symbol, globalUserControl.mCommon.target.TradingPrice);
                                                    globalUserControl.mCommon.target_price /= 10000000000;
                                                }
                                                else
                                                {
                                                    globalUserControl.mCommon.target_price = 0;
                                                }

                                                if (needsend)
                                                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.LEVEL1, "", "OptionTrader_ChangeTargetPrice");

                                                string change2 = "-";
                                                // Same change and percent rules as the stock branch,
                                                // using the stored simulated change and reference
                                                // price.
                                                if (globalUserControl.mCommon.currentFutureSimChange != long.MinValue)
                                                {                                         //分盤試撮成交漲價
                                                    change2 = globalUserControl.mCommon.currentFutureSimChange < 0 ?
                                                        string.Format("▼{0}", Util.ConvertToDisplay(globalUserControl.mCommon.target_symbol_future, Math.Abs(globalUserControl.mCommon.currentFutureSimChange))) : globalUserControl.mCommon.currentFutureSimChange > 0 ?
                                                            string.Format("▲{0}", Util.ConvertToDisplay(globalUserControl.mCommon.target_symbol_future, globalUserControl.mCommon.currentFutureSimChange)) : "";
                                                }

                                                string changePercent2 = "0.00%";
                                                if (globalUserControl.mCommon.currentFutureSimChange != long.MinValue && globalUserControl.mCommon.currentFutureReferencePrice != long.MinValue)
                                                {                                         //分盤試撮成交漲跌幅
                                                    if (globalUserControl.mCommon.currentFutureReferencePrice == 0)
                                                    {
                                                        changePercent2 = "-";
                                                    }
                                                    else
                                                    {
                                                        changePercent2 = string.Format("{0:0.00}%", ((double)globalUserControl.mCommon.currentFutureSimChange / (double)globalUserControl.mCommon.currentFutureReferencePrice) * 100);
                                                    }
                                                }

                                                globalUserControl.mCommon.target.Change = change2;
                                                globalUserControl.mCommon.target.ChangePercent = changePercent2;
                                                globalUserControl.mCommon.target.TradingVolume = globalUserControl.mCommon.currentFutureSimVolume;

                                                // The color uses the stored simulated price,
                                                // reference and limits.
                                                int simTradingPriceType = Common.getColorType(1, globalUserControl.mCommon.currentFutureSimPrice, globalUserControl.mCommon.currentFutureReferencePrice, globalUserControl.mCommon.currentFutureUpperLimitPrice, globalUserControl.mCommon.currentFutureLowerLimitPrice);
                                                globalUserControl.mCommon.target.ColorTradingPrice = simTradingPriceType;
                                            }
                                        }
                                    }
                                }
                            }
                            // On the future-symbol tick, the value at index 121 is stored as the
                            // status, and those at 122 to 124 as simulated price, volume and
                            // change, together with reference and limits, for the current-contract
                            // branch above to use on later ticks.
                            if ((future.GetStringFromIndex(2) == "TWF") && (future.Symbol == globalUserControl.mCommon.target_symbol_future))
                            {
                                int productStatus = (int)future.GetValueFromIndex(121);
                                globalUserControl.mCommon.currentFutureStatus = (int)future.GetValueFromIndex(121);
                                // The group status is applied only once it is known, through
                                // calculateFutureProductStatus.
                                if (globalUserControl.mCommon.currentFutureGroupStatus != -1)
                                {
                                    productStatus = calculateFutureProductStatus(productStatus);
                                }

                                long simPrice = future.GetValueFromIndex(122);
                                long simVolume = future.GetValueFromIndex(123);
                                long simChange = future.GetValueFromIndex(124);
                                globalUserControl.mCommon.currentFutureSimPrice = simPrice;
                                globalUserControl.mCommon.currentFutureSimVolume = simVolume;
                                globalUserControl.mCommon.currentFutureSimChange = simChange;
                                globalUserControl.mCommon.currentFutureReferencePrice = future.ReferencePrice;
                                globalUserControl.mCommon.currentFutureUpperLimitPrice = UpperLimitPrice;
                                globalUserControl.mCommon.currentFutureLowerLimitPrice = LowerLimitPrice;
                                // In status 1 or 3 this tick's own trade price, volume and change
                                // are replaced by the simulated values.
                                if (productStatus == 1 || productStatus == 3)
                                {
                                    TradingPrice = simPrice;
                                    TradeVolume = simVolume;
                                    Change = simChange;
                                }
                            }

                            // tradedate was declared in the stock case; a switch body is one
                            // scope, so the variable is reused here.
                            tradedate = future.TradeDate.ToString();
                            string time2 = "";

                            try
                            {
                                if (tradedate.Length >= 8)
                                {
                                    tradedate = tradedate.Substring(0, 4) + "/" + tradedate.Substring(4, 2) + "/" + tradedate.Substring(6, 2);
                                }

                                // Same date and time handling as the stock branch, including the
                                // UTC-to-local conversion and the empty time on failure.
                                time2 = string.Format("{0:00}:{1:00}:{2:00}.{3:000}", future.FilledTime / 10000 % 100, future.FilledTime / 100 % 100, future.FilledTime % 100, future.PreciseTime / 1000 % 1000);

                                DateTime dt = DateTime.Parse(tradedate + " " + time2); //因為TWSE/OTC 都傳台灣時間過來，這樣會有時間差，所以要強制加入時區資訊
                                DateTime dtUtc = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
                                DateTime ldt = dtUtc.ToLocalTime();
                                tradedate = ldt.ToString("yyyy/MM/dd");
                                time2 = ldt.ToString("HH:mm:ss.fff");
                            }
                            catch (Exception)
                            {
                                time2 = "";
                            }

                            // Built from the Change local, which may hold the simulated change.
                            string change2b = "-";
                            if (Change != long.MinValue)
                            {
                                change2b = Change < 0 ?
                                    string.Format("▼{0}", Util.ConvertToDisplay(future.Symbol, Math.Abs(Change))) : Change > 0 ?
                                        string.Format("▲{0}", Util.ConvertToDisplay(future.Symbol, Change)) : "";
                            }

                            string changePercent2b = "0.00%";
                            if (Change != long.MinValue && future.ReferencePrice != long.MinValue)
                            {
                                if (future.ReferencePrice == 0)
                                {
                                    changePercent2b = "-";
                                }
                                else
                                {
                                    changePercent2b = string.Format("{0:0.00}%", ((double)Change / (double)future.ReferencePrice) * 100);
                                }

                            }

                            // The reference falls back to yesterday's close when missing.
                            long ReferencePrice = future.ReferencePrice == long.MinValue ? future.YClosedPrice : future.ReferencePrice;
                            int bidType = Common.getColorType(1, BestBidPrice, ReferencePrice, UpperLimitPrice, LowerLimitPrice);
                            int askType = Common.getColorType(1, BestAskPrice, ReferencePrice, UpperLimitPrice, LowerLimitPrice);
                            int tradingPriceType = Common.getColorType(1, TradingPrice, ReferencePrice, UpperLimitPrice, LowerLimitPrice);
                            // Best-quote colors use the raw BestBid and BestAsk fields, not the
                            // merged bid and ask.
                            int bestBuyType = Common.getColorType(1, future.BestBid, ReferencePrice, UpperLimitPrice, LowerLimitPrice);
                            int bestSellType = Common.getColorType(1, future.BestAsk, ReferencePrice, UpperLimitPrice, LowerLimitPrice);
                            int highType = Common.getColorType(1, HighPrice, ReferencePrice, UpperLimitPrice, LowerLimitPrice);
                            int lowType = Common.getColorType(1, LowPrice, ReferencePrice, UpperLimitPrice, LowerLimitPrice);
                            // A future used as the underlying fills the underlying row.
                            if (future.Symbol == globalUserControl.mCommon.target_symbol_underlying)
                            {
                                globalUserControl.mCommon.target.BidAskVisibility_Underlying = Visibility.Visible;
                                globalUserControl.mCommon.target.Time_Underlying = time2;
                                globalUserControl.mCommon.target.TradingPrice_Underlying = TradingPrice == long.MinValue ? "-" : Util.ConvertToDisplay(future.Symbol, TradingPrice);
                                if (globalUserControl.mCommon.target.TradingPrice_Underlying != "-")
                                {
                                    if (globalUserControl.mCommon.target.TradingPrice_Underlying.Contains('/'))
                                    {
                                        // A slash display is turned into a decimal straight from
                                        // the raw trade price.
                                        globalUserControl.mCommon.target_price_underlying = (decimal)TradingPrice / 10000000000M;
                                    }
                                    else
                                    {
                                        decimal.TryParse(globalUserControl.mCommon.target.TradingPrice_Underlying, out globalUserControl.mCommon.target_price_underlying);
                                    }
                                }
                                else
                                {
                                    globalUserControl.mCommon.target_price_underlying = 0;
                                }

                                // With no usable trade price the reference price is used instead,
                                // parsed the same way.
                                if (globalUserControl.mCommon.target_price_underlying <= 0)
                                {
                                    string referencePrice_underlying = future.ReferencePrice == long.MinValue ? "-" : Util.ConvertToDisplay(future.Symbol, future.ReferencePrice);
                                    if (referencePrice_underlying.Contains('/'))
                                    {
                                        globalUserControl.mCommon.target_price_underlying = (decimal)Util.ConvertToTrade(future.Symbol, referencePrice_underlying);
                                        globalUserControl.mCommon.target_price_underlying /= 10000000000M;
                                    }
                                    else
                                    {
                                        decimal.TryParse(referencePrice_underlying, out globalUserControl.mCommon.target_price_underlying);
                                    }
                                }
                                // Bid and ask show only when their volume is positive.
                                globalUserControl.mCommon.target.BestBuyPrice_Underlying = future.BidVolume > 0 ? Util.ConvertToDisplay(future.Symbol, BestBidPrice) : "-";
                                globalUserControl.mCommon.target.BestSellPrice_Underlying = future.AskVolume > 0 ? Util.ConvertToDisplay(future.Symbol, BestAskPrice) : "-";
                                globalUserControl.mCommon.target.BuyVolume_Underlying = future.BidVolume;
                                globalUserControl.mCommon.target.SellVolume_Underlying = future.AskVolume;
                                // A best price of +999999999000 or -999999999000 is shown as
                                // TQuoteControl.strMarketPrice; this runs after the volume check,
                                // so it replaces a "-".
                                if (BestAskPrice == 999999999000 || BestAskPrice == -999999999000)
                                {
                                    globalUserControl.mCommon.target.BestSellPrice_Underlying = globalUserControl.TQuoteControl.strMarketPrice;
                                }
                                if (BestBidPrice == 999999999000 || BestBidPrice == -999999999000)
                                {
                                    globalUserControl.mCommon.target.BestBuyPrice_Underlying = globalUserControl.TQuoteControl.strMarketPrice;
                                }
                                if (globalUserControl.mCommon.target.BestSellPrice_Underlying.StartsWith("-"))
                                {
                                    globalUserControl.mCommon.target.BidAskVisibility_Underlying = Visibility.Hidden;
                                }
                                else
                                {
                                    globalUserControl.mCommon.target.BidAskVisibility_Underlying = Visibility.Visible;
                                }
                                string futureReferencePrice_underlying = future.ReferencePrice == long.MinValue ? "-" : Util.ConvertToDisplay(future.Symbol, future.ReferencePrice);
                                // Converted from the display string back to raw with the
                                // underlying's symbol, then scaled down.
                                globalUserControl.mCommon.target_reference_underlying = (decimal)Util.ConvertToTrade(globalUserControl.mCommon.target.Symbol_Underlying, futureReferencePrice_underlying) / 10000000000M;

                                decimal.TryParse(Util.GetInstrumentInfo(future.Symbol).TickSize, out globalUserControl.mCommon.target_tick_underlying);
                                if (globalUserControl.mCommon.target_tick_underlying <= 0)
                                {
                                    if (globalUserControl.mCommon.Underlying.StartsWith("TC.F.") &&
                                        !globalUserControl.mCommon.Underlying.StartsWith("TC.F.TWF."))
                                    {
                                        decimal.TryParse(Util.GetInstrumentInfo(globalUserControl.mCommon.target_symbol_hot).TickSize, out globalUserControl.mCommon.target_tick_underlying);
                                    }
                                    else
                                    {
                                        decimal.TryParse(Util.GetInstrumentInfo(globalUserControl.mCommon.target_symbol_future).TickSize, out globalUserControl.mCommon.target_tick_underlying);
                                    }
                                }

                                globalUserControl.mCommon.tick_size_len_underlying = globalUserControl.mCommon.target_tick_underlying.ToString().Length - globalUserControl.mCommon.target_tick_underlying.ToString().IndexOf('.') - 1;
                                if (globalUserControl.mCommon.tick_size_len_underlying < 0)
                                {
                                    globalUserControl.mCommon.tick_size_len_underlying = 0;
                                }
                                // Yesterday's close shows only when yesterday's volume is
                                // positive.
                                globalUserControl.mCommon.target.YClosedPrice_Underlying = future.YTradeVolume > 0 ? Util.ConvertToDisplay(future.Symbol, future.YClosedPrice) : "-";
                                globalUserControl.mCommon.target.ReferencePrice_Underlying = future.ReferencePrice == long.MinValue ? "-" : Util.ConvertToDisplay(future.Symbol, future.ReferencePrice);
                                globalUserControl.mCommon.target.Change_Underlying = change2b;
                                globalUserControl.mCommon.target.ChangePercent_Underlying = changePercent2b;
                                globalUserControl.mCommon.target.TradingVolume_Underlying = TradeVolume;
                                // High/low show when today's volume is positive or when Split() of
                                // the future symbol gives at most four parts; Split() without
                                // arguments splits on whitespace, so a symbol without spaces gives
                                // one part.
                                globalUserControl.mCommon.target.HighPrice_Underlying = future.TradeVolume > 0 || globalUserControl.mCommon.target_symbol_future.Split().Length <= 4 ? Util.ConvertToDisplay(future.Symbol, HighPrice) : "";
                                globalUserControl.mCommon.target.LowPrice_Underlying = future.TradeVolume > 0 || globalUserControl.mCommon.target_symbol_future.Split().Length <= 4 ? Util.ConvertToDisplay(future.Symbol, LowPrice) : "";
                                decimal highValue, lowValue;
                                highValue = lowValue = 0;
                                // Same high/low handling as the stock branch.
                                GetHighLowPriceFromTargetUnderlying(globalUserControl.mCommon.target.HighPrice_Underlying, globalUserControl.mCommon.target.LowPrice_Underlying, out highValue, out lowValue);
                                if (globalUserControl.mCommon.list_price.Count > 0)
                                {//Ticks帶散戶端過來大小值問題
                                    if (m_high != highValue || m_low != lowValue)
                                    {
                                        m_high = highValue;
                                        m_low = lowValue;
                                        globalUserControl.TQuoteControl.SetHighLowPrice(m_high, m_low);
                                    }
                                }
                                else
                                {
                                    m_high = highValue;
                                    m_low = lowValue;
                                }
                                globalUserControl.mCommon.target.ColorAsk_Underlying = askType;
                                globalUserControl.mCommon.target.ColorBid_Underlying = bidType;
                                globalUserControl.mCommon.target.ColorTradingPrice_Underlying = tradingPriceType;
                                globalUserControl.mCommon.target.ColorHigh_Underlying = highType;
                                globalUserControl.mCommon.target.ColorLow_Underlying = lowType;

                                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, (System.Threading.ThreadStart)(() =>
                                {
                                    try
                                    {
                                        globalUserControl.TQuoteControl.SetATM();
                                    }
                                    catch (Exception ex)
                                    {
                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                                         ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }));
                                //每次價變計算寫這頻率有點高,但必要
                                if (needSetTQuoteData)
                                {
                                    needSetTQuoteData = false;
                                    globalUserControl.OptionSelectorControl.SetOptionData();
                                }
                            }
                            // Future symbol: fills the future fields and, for prefixed
                            // underlyings, the top row.
                            if (future.Symbol == globalUserControl.mCommon.target_symbol_future)
                            {
                                if (globalUserControl.mCommon.target_point_value == 0)
                                {
                                    info = Util.GetInstrumentInfo(future.Symbol);
                                    string pointvalue = info.PointValue;
                                    if (pointvalue == "")
                                        pointvalue = "1";
                                    decimal.TryParse(pointvalue, out globalUserControl.mCommon.target_point_value);
                                }
                                globalUserControl.mCommon.target.TradingPrice_Future = TradingPrice == long.MinValue ? "-" : Util.ConvertToDisplay(future.Symbol, TradingPrice);
                                globalUserControl.mCommon.target.ReferencePrice_Future = future.ReferencePrice == long.MinValue ? "-" : Util.ConvertToDisplay(future.Symbol, future.ReferencePrice);
                                // While futureMonthShift is set, the decimal future price is left
                                // unchanged.
                                if (!globalUserControl.mCommon.futureMonthShift)
                                {//切期，會被兩處計算程序進行計算，造成價格震盪
                                    if (globalUserControl.mCommon.target.TradingPrice_Future != "-")
                                    {
                                        globalUserControl.mCommon.target_price_future = (decimal)Util.ConvertToTrade(globalUserControl.mCommon.target_symbol_future, globalUserControl.mCommon.target.TradingPrice_Future);
                                        globalUserControl.mCommon.target_price_future /= 10000000000;
                                    }
                                    else
                                    {
                                        globalUserControl.mCommon.target_price_future = 0;
                                    }
                                }
                                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, (System.Threading.ThreadStart)(() =>
                                {
                                    try
                                    {
                                        globalUserControl.TQuoteControl.SetATM();
                                    }
                                    catch (Exception ex)
                                    {
                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                                         ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }));
                                // Same ±999999999000 replacement as the underlying row.
                                globalUserControl.mCommon.target.BestBuyPrice_Future = BestBidPrice == long.MinValue ? "-" : Util.ConvertToDisplay(future.Symbol, BestBidPrice);
                                globalUserControl.mCommon.target.BestSellPrice_Future = BestAskPrice == long.MinValue ? "-" : Util.ConvertToDisplay(future.Symbol, BestAskPrice);
                                if (BestAskPrice == 999999999000 || BestAskPrice == -999999999000)
                                {
                                    globalUserControl.mCommon.target.BestSellPrice_Future = globalUserControl.TQuoteControl.strMarketPrice;
                                }
                                if (BestBidPrice == 999999999000 || BestBidPrice == -999999999000)
                                {
                                    globalUserControl.mCommon.target.BestBuyPrice_Future = globalUserControl.TQuoteControl.strMarketPrice;
                                }
                                if ((globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.S.") || globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.F.")))
                                {
                                    globalUserControl.mCommon.target.Time = time2;
                                    globalUserControl.mCommon.target.BestBuyPrice = BestBidPrice == long.MinValue ? "-" : Util.ConvertToDisplay(future.Symbol, BestBidPrice);
                                    globalUserControl.mCommon.target.BestSellPrice = BestAskPrice == long.MinValue ? "-" : Util.ConvertToDisplay(future.Symbol, BestAskPrice);
                                    globalUserControl.mCommon.target.BuyVolume = future.BidVolume;
                                    globalUserControl.mCommon.target.SellVolume = future.AskVolume;
                                    if (TradingPrice == long.MinValue)
                                        globalUserControl.mCommon.target.TradingPrice = "-";
                                    else
                                        globalUserControl.mCommon.target.TradingPrice = Util.ConvertToDisplay(future.Symbol, TradingPrice);

                                    bool needsend = false;
                                    // needsend follows the same first-price rule as the simulated
                                    // branch.
                                    if (globalUserControl.mCommon.target_price == 0)
                                        needsend = true;
                                    if (globalUserControl.mCommon.target.TradingPrice != "-")
                                    {
                                        globalUserControl.mCommon.target_price = (decimal)Util.ConvertToTrade(globalUserControl.mCommon.target.Symbol, globalUserControl.mCommon.target.TradingPrice);
                                        globalUserControl.mCommon.target_price /= 10000000000;
                                    }
                                    else
                                    {
                                        globalUserControl.mCommon.target_price = 0;
                                    }
                                    if (needsend)
                                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.LEVEL1, "", "OptionTrader_ChangeTargetPrice");
                                    globalUserControl.mCommon.target.Change = change2b;
                                    globalUserControl.mCommon.target.ChangePercent = changePercent2b;
                                    globalUserControl.mCommon.target.TradingVolume = TradeVolume;
                                    globalUserControl.mCommon.target.HighPrice = HighPrice == long.MinValue ? "-" : Util.ConvertToDisplay(future.Symbol, HighPrice);
                                    globalUserControl.mCommon.target.LowPrice = LowPrice == long.MinValue ? "-" : Util.ConvertToDisplay(future.Symbol, LowPrice);
                                    // Yesterday's close and opening price show only when there is
                                    // volume for them.
                                    globalUserControl.mCommon.target.YClosedPrice = future.YTradeVolume > 0 ? Util.ConvertToDisplay(future.Symbol, future.YClosedPrice) : "-";
                                    globalUserControl.mCommon.target.OpeningPrice = future.TradeVolume > 0 ? Util.ConvertToDisplay(future.Symbol, future.OpeningPrice) : "-";
                                    globalUserControl.mCommon.target.ColorAsk = askType;
                                    globalUserControl.mCommon.target.ColorBid = bidType;
                                    globalUserControl.mCommon.target.ColorTradingPrice = tradingPriceType;
                                    globalUserControl.mCommon.target.ColorBestBuy = bestBuyType;
                                    globalUserControl.mCommon.target.ColorBestSell = bestSellType;
                                    globalUserControl.mCommon.target.ColorHigh = highType;
                                    globalUserControl.mCommon.target.ColorLow = lowType;

                                    //OptionSelector填完預設HV後,OrderData填HV
                                    if (globalUserControl.mCommon.defalut_hv.Equals(0d))
                                    {
                                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.LEVEL1, null, "OptionTrader_ChangeDefaultHV");
                                    }
                                }
                            }

                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                  ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 收到Framework或其他Dll傳來的事件，
        /// </summary>
        /// <param name="sender">發送端</param>
        /// <param name="MsgType">訊息型態</param>
        /// <param name="MsgData">訊息內容</param>
        /// <param name="Group">訊息名稱</param>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            // Matches the two registered groups by name. There is no try block, so a null Group or
            // owner throws back to the caller.
            if (Group.ToString() == "OptionTrader_TargetQuteChangeExange")
            {
                this.enddata.Text = ((String)I4Framework.Func.GetResource("OptionTQuote.k0405", "到期日(天数)")).ToString();
                // Binds both end-date texts to mTargetData rather than to the DataContext, so they
                // update from that object's properties.
                Binding bd = new Binding("EndDateString");
                bd.Source = globalUserControl.mTargetData;
                this.text_enddate.SetBinding(TextBlock.TextProperty, bd);      // TextBlock -> 到期日:xx/xx (xxx)
                Binding bd2 = new Binding("EndDateString_Underlying");
                bd2.Source = globalUserControl.mTargetData;
                this.text_enddate_underlying.SetBinding(TextBlock.TextProperty, bd2); //TextBlock ->, 到期日:xx/xx (xxx)
            }
            else if (Group.ToString() == "OptionTrader_ChangeTrageQuoteTitleString")
            {
                // The title text is the localized resource, or empty if none is found.
                this.text_title_name.Text = ((String)I4Framework.Func.GetResource("OptionTQuote.k0407", "")).ToString();
            }
        }

        public void UnSubFuture()
        {
            // Unsubscribes prices and greeks for the current contract and then for the future
            // symbol, removes them from both lists and blanks the fields. Clearing the future also
            // clears the top row.
            try
            {
                // An empty field means there is nothing to unsubscribe.
                if (globalUserControl.mCommon.target_symbol_future_current != "")
                {
                    string currentSymbol = globalUserControl.mCommon.target_symbol_future_current;
                    new Thread(new ThreadStart(() =>
                    {
                        // The symbol is captured before the field is blanked below, so the
                        // unsubscribe always receives the symbol that was subscribed.
                        Quote.UnSubSymbol(globalUserControl.QuoteAPI, 1, currentSymbol);
                    })).Start();
                    if (list_sub_quote.Contains(globalUserControl.mCommon.target_symbol_future_current))
                        list_sub_quote.Remove(globalUserControl.mCommon.target_symbol_future_current);

                    new Thread(new ThreadStart(() =>
                    {
                        Quote.UnSubGreeks(globalUserControl.QuoteAPI, currentSymbol, "");
                    })).Start();
                    if (list_sub_greek.Contains(globalUserControl.mCommon.target_symbol_future_current))
                        list_sub_greek.Remove(globalUserControl.mCommon.target_symbol_future_current);

                    globalUserControl.mCommon.target_symbol_future_current = "";
                }

                if (globalUserControl.mCommon.target_symbol_future != "")
                {
                    string futureSymbol = globalUserControl.mCommon.target_symbol_future;
                    new Thread(new ThreadStart(() =>
                    {
                        Quote.UnSubSymbol(globalUserControl.QuoteAPI, 1, futureSymbol);
                    })).Start();
                    if (list_sub_quote.Contains(globalUserControl.mCommon.target_symbol_future))
                        list_sub_quote.Remove(globalUserControl.mCommon.target_symbol_future);

                    new Thread(new ThreadStart(() =>
                    {
                        Quote.UnSubGreeks(globalUserControl.QuoteAPI, futureSymbol, "");
                    })).Start();
                    if (list_sub_greek.Contains(globalUserControl.mCommon.target_symbol_future))
                        list_sub_greek.Remove(globalUserControl.mCommon.target_symbol_future);

                    globalUserControl.mCommon.target_symbol_future = "";

                    // Both clears set target.Symbol to "".
                    ClearData_Future();
                    ClearData_Hot();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);

            }
        }

        public void UnSubUnderlying()
        {
            // Same pattern for the underlying, without a try block; ClearData_Underlying also
            // resets the high/low pair.
            if (globalUserControl.mCommon.target_symbol_underlying != "")
            {
                string underlyingSymbol = globalUserControl.mCommon.target_symbol_underlying;
                new Thread(new ThreadStart(() =>
                {
                    Quote.UnSubSymbol(globalUserControl.QuoteAPI, 1, underlyingSymbol);
                })).Start();
                if (list_sub_quote.Contains(globalUserControl.mCommon.target_symbol_underlying))
                    list_sub_quote.Remove(globalUserControl.mCommon.target_symbol_underlying);

                new Thread(new ThreadStart(() =>
                {
                    Quote.UnSubGreeks(globalUserControl.QuoteAPI, underlyingSymbol, "");
                })).Start();
                if (list_sub_greek.Contains(globalUserControl.mCommon.target_symbol_underlying))
                    list_sub_greek.Remove(globalUserControl.mCommon.target_symbol_underlying);

                globalUserControl.mCommon.target_symbol_underlying = "";

                ClearData_Underlying();
            }
        }

        public void SubFuture(string symbol)
        {
            // Runs only when the symbol differs from the current one and the API is connected;
            // otherwise no state changes. It looks up the name, stores the future and
            // current-contract symbols, subscribes both unless already listed, and computes the
            // expiry and days left.
            try
            {
                if (globalUserControl.mCommon.target_symbol_future != symbol)
                {
                    if (!IsQuoteAPIConnected) return;
                    // The lookup is skipped for "TC.F.U_" symbols, and then the name keeps
                    // LookUpName_Future's previous value, as it also does when the lookup returns
                    // nothing. Lookup results are "symbol,name" strings.
                    if (!(symbol.StartsWith("TC.F.U_")))
                    {
                        List<string> symbollist = Quote.SymbolLookup(globalUserControl.QuoteAPI, 0, symbol);
                        if (symbollist.Count > 0)
                        {
                            string[] s = symbollist[0].Split(new char[] { ',' });
                            if (s.Length > 1)
                                globalUserControl.mCommon.target.LookUpName_Future = s[1];
                        }
                    }

                    globalUserControl.mCommon.target.Name_Future = globalUserControl.mCommon.target.LookUpName_Future;
                    globalUserControl.mCommon.target_symbol_future = symbol;

                    // The current-contract symbol is built from the first four dot fields, with
                    // TX1, TX2, TX4 and TX5 in the fourth field mapped to TXO:
                    // "TC.F.TWF.TX4.<more>" gives "TC.F.TWF.TXO". A symbol with fewer than four
                    // fields throws, and the outer catch logs it after the future symbol is
                    // already stored.
                    string[] splitstr = globalUserControl.mCommon.target_symbol_future.Split(new char[] { '.' });
                    if (splitstr[3] == "TX1" || splitstr[3] == "TX2" || splitstr[3] == "TX4" || splitstr[3] == "TX5")
                        splitstr[3] = "TXO";
                    globalUserControl.mCommon.target_symbol_future_current = splitstr[0] + "." + splitstr[1] + "." + splitstr[2] + "." + splitstr[3];

                    // When the current contract equals the underlying it is unsubscribed and
                    // dropped from both lists, so the checks below subscribe it again on new
                    // threads.
                    if (globalUserControl.mCommon.target_symbol_future_current == globalUserControl.mCommon.target_symbol_underlying)
                    {
                        new Thread(new ThreadStart(() =>
                        {
                            Quote.UnSubSymbol(globalUserControl.QuoteAPI, 1, globalUserControl.mCommon.target_symbol_future_current);
                            Quote.UnSubGreeks(globalUserControl.QuoteAPI, globalUserControl.mCommon.target_symbol_future_current, "");
                        })).Start();
                        if (list_sub_quote.Contains(globalUserControl.mCommon.target_symbol_future_current))
                            list_sub_quote.Remove(globalUserControl.mCommon.target_symbol_future_current);
                        if (list_sub_greek.Contains(globalUserControl.mCommon.target_symbol_future_current))
                            list_sub_greek.Remove(globalUserControl.mCommon.target_symbol_future_current);
                    }
                    if (!list_sub_quote.Contains(globalUserControl.mCommon.target_symbol_future_current))
                    {
                        new Thread(new ThreadStart(() =>
                        {
                            Quote.SubSymbol(globalUserControl.QuoteAPI, 1, globalUserControl.mCommon.target_symbol_future_current);
                        })).Start();
                        list_sub_quote.Add(globalUserControl.mCommon.target_symbol_future_current);
                    }
                    if (!list_sub_greek.Contains(globalUserControl.mCommon.target_symbol_future_current))
                    {
                        new Thread(new ThreadStart(() =>
                        {
                            Quote.SubGreeks(globalUserControl.QuoteAPI, globalUserControl.mCommon.target_symbol_future_current, "");
                        })).Start();
                        list_sub_greek.Add(globalUserControl.mCommon.target_symbol_future_current);
                    }

                    // Same handling for the future symbol itself.
                    if (globalUserControl.mCommon.target_symbol_future == globalUserControl.mCommon.target_symbol_underlying)
                    {
                        new Thread(new ThreadStart(() =>
                        {
                            Quote.UnSubSymbol(globalUserControl.QuoteAPI, 1, globalUserControl.mCommon.target_symbol_future);
                            Quote.UnSubGreeks(globalUserControl.QuoteAPI, globalUserControl.mCommon.target_symbol_future, "");
                        })).Start();

                        if (list_sub_quote.Contains(globalUserControl.mCommon.target_symbol_future))
                            list_sub_quote.Remove(globalUserControl.mCommon.target_symbol_future);
                        if (list_sub_greek.Contains(globalUserControl.mCommon.target_symbol_future))
                            list_sub_greek.Remove(globalUserControl.mCommon.target_symbol_future);
                    }
                    if (!list_sub_quote.Contains(globalUserControl.mCommon.target_symbol_future))
                    {
                        new Thread(new ThreadStart(() =>
                        {
                            Quote.SubSymbol(globalUserControl.QuoteAPI, 1, globalUserControl.mCommon.target_symbol_future);
                        })).Start();
                        list_sub_quote.Add(globalUserControl.mCommon.target_symbol_future);
                    }
                    if (!list_sub_greek.Contains(globalUserControl.mCommon.target_symbol_future))
                    {
                        new Thread(new ThreadStart(() =>
                        {
                            Quote.SubGreeks(globalUserControl.QuoteAPI, globalUserControl.mCommon.target_symbol_future, "");
                        })).Start();
                        list_sub_greek.Add(globalUserControl.mCommon.target_symbol_future);
                    }

                    // The expiry string is read as digits; characters 2 to 7 become "yy/MM/dd",
                    // and "20" is put back in front when parsing.
                    string enddate = globalUserControl.QuoteAPI.GetExpirationDate(symbol);
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this,
                                  "[SubFuture] GetExpirationDate " + symbol + " enddate=" + enddate);
                    try
                    {
                        if (enddate.Length >= 8)
                        {
                            string symbol_enddate = enddate.Substring(2, 2) + "/" + enddate.Substring(4, 2) + "/" + enddate.Substring(6, 2);
                            globalUserControl.mCommon.target.EndDate_Future = symbol_enddate;
                            // End date and days left are recomputed only when the end date
                            // changes.
                            if (globalUserControl.mCommon.end_date_future != symbol_enddate)
                            {
                                globalUserControl.mCommon.end_date_future = symbol_enddate;
                                DateTime dt_now;
                                DateTime now = DateTime.Now;
                                now = now.AddSeconds(globalUserControl.mCommon.diff_servertime);
                                // The server-adjusted time (now plus diff_servertime seconds) is
                                // cut to midnight through a string round trip, so Days counts
                                // whole days: an expiry five calendar days ahead gives 5.
                                dt_now = Convert.ToDateTime(now.ToString("yyyy/MM/dd"));


                                DateTime dt_enddate = Convert.ToDateTime("20" + symbol_enddate);
                                globalUserControl.mCommon.left_day_future = dt_enddate.Subtract(dt_now).Days;
                                if ((globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.S.") || globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.F.")))
                                {
                                    globalUserControl.mCommon.target.EndDate = symbol_enddate;
                                    globalUserControl.mCommon.target.LeftDay = dt_enddate.Subtract(dt_now).Days.ToString();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A bad date resets end date and days left, and both the error and the
                        // inputs are logged.
                        globalUserControl.mCommon.end_date_future = "";
                        globalUserControl.mCommon.left_day_future = 0;
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                          ex.Message + Environment.NewLine + ex.StackTrace);
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                                  "Symbol=" + symbol + " EndDate=" + enddate);
                    }
                    // Top-row name: the looked-up name, or for "TC.F.TWF." underlyings a product
                    // name from Util.
                    if ((globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.S.") || globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.F.")))
                    {
                        if (globalUserControl.mCommon.target.LookUpName_Future != "")
                            globalUserControl.mCommon.target.Name = globalUserControl.mCommon.target.LookUpName_Future;
                        else
                        {
                            if (globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.F.TWF."))
                            {
                                globalUserControl.mCommon.target.Name = Util.GetProductShowName(globalUserControl.mCommon.target_symbol_future);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                  ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void SubUnderlying(string symbol)
        {
            // Stores the new underlying before the connection check, so when disconnected only the
            // field changes. When connected it subscribes prices and greeks unless listed, fills
            // expiry and days left, resolves the display name and broadcasts the change.
            try
            {
                if (globalUserControl.mCommon.target_symbol_underlying != symbol)
                {
                    globalUserControl.mCommon.target_symbol_underlying = symbol;
                    if (!IsQuoteAPIConnected) return;

                    if (!list_sub_quote.Contains(globalUserControl.mCommon.target_symbol_underlying))
                    {
                        new Thread(new ThreadStart(() =>
                        {
                            Quote.SubSymbol(globalUserControl.QuoteAPI, 1, globalUserControl.mCommon.target_symbol_underlying);
                        })).Start();
                        list_sub_quote.Add(globalUserControl.mCommon.target_symbol_underlying);
                    }
                    if (!list_sub_greek.Contains(globalUserControl.mCommon.target_symbol_underlying))
                    {
                        new Thread(new ThreadStart(() =>
                        {
                            Quote.SubGreeks(globalUserControl.QuoteAPI, globalUserControl.mCommon.target_symbol_underlying, "");
                        })).Start();
                        list_sub_greek.Add(globalUserControl.mCommon.target_symbol_underlying);
                    }

                    string enddate = globalUserControl.QuoteAPI.GetExpirationDate(symbol);
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this,
                                "[SubUnderlying] GetExpirationDate " + symbol + " enddate=" + enddate);
                    try
                    {
                        // Expiry parsing matches SubFuture, but here it runs on every change of
                        // underlying.
                        if (enddate.Length >= 8)
                        {
                            string symbol_enddate = enddate.Substring(2, 2) + "/" + enddate.Substring(4, 2) + "/" + enddate.Substring(6, 2);

                            DateTime dt_now;
                            DateTime now = DateTime.Now;
                            now = now.AddSeconds(globalUserControl.mCommon.diff_servertime);
                            dt_now = Convert.ToDateTime(now.ToString("yyyy/MM/dd"));

                            DateTime dt_enddate = Convert.ToDateTime("20" + symbol_enddate);
                            globalUserControl.mCommon.target.EndDate_Underlying = symbol_enddate;
                            globalUserControl.mCommon.target.LeftDay_Underlying = dt_enddate.Subtract(dt_now).Days.ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                        globalUserControl.mCommon.target.EndDate_Underlying = "";
                        globalUserControl.mCommon.target.LeftDay_Underlying = "0";
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                          ex.Message + Environment.NewLine + ex.StackTrace);
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                                  "Symbol=" + symbol + " EndDate=" + enddate);
                    }
                    if ((globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.S.") || globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.F.")))
                    {
                        // Each lookup entry "symbol,name" is visited: an exact symbol match sets
                        // the name, other entries set the name plus "*" unless the underlying is
                        // "TC.F.TWF.", and later entries overwrite earlier ones.
                        List<string> symbollist2 = Quote.SymbolLookup(globalUserControl.QuoteAPI, 0, globalUserControl.mCommon.target_symbol_underlying);
                        if (symbollist2.Count > 0)
                        {
                            foreach (string m in symbollist2)
                            {
                                string[] n = m.Split(new char[] { ',' });
                                if (n.Length > 1)
                                {
                                    if (n[0] == globalUserControl.mCommon.target_symbol_underlying)
                                    {
                                        globalUserControl.mCommon.target.Name_Underlying = n[1];
                                    }
                                    else
                                    {
                                        if (!globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.F.TWF."))
                                        {
                                            globalUserControl.mCommon.target.Name_Underlying = n[1] + "*";
                                        }
                                    }
                                }
                            }
                            // A name still at "-", the value ClearData_Underlying leaves, means no
                            // entry set one, so Util.GetProductShowName fills it.
                            if (globalUserControl.mCommon.target.Name_Underlying == "-")
                            {
                                globalUserControl.mCommon.target.Name_Underlying = Util.GetProductShowName(globalUserControl.mCommon.target_symbol_underlying);
                            }
                        }
                        else
                        {
                            globalUserControl.mCommon.target.Name_Underlying = Util.GetProductShowName(globalUserControl.mCommon.target_symbol_underlying);
                        }
                    }
                    else
                    {
                        globalUserControl.mCommon.target.Name_Underlying = Util.GetProductShowName(globalUserControl.mCommon.target_symbol_underlying);
                    }

                    DataObject msg = new DataObject();
                    msg.Symbol = globalUserControl.mCommon.target_symbol_underlying;
                    msg.SecurityName = globalUserControl.mCommon.target.Name_Underlying;
                    msg.StrParam = globalUserControl.m_sMyLayoutName;
                    // ChangeSymbol1 and ChangeSymbol2 are sent with ContextIdle priority and carry
                    // the same payload.
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.LEVEL1, msg,
                        System.Windows.Threading.DispatcherPriority.ContextIdle, "ChangeSymbol1");
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.LEVEL1, msg,
                        System.Windows.Threading.DispatcherPriority.ContextIdle, "ChangeSymbol2");
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                  ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 清除Hot Month資料
        /// </summary>
        public void ClearData_Hot()
        {
            // Resets the top-row fields to "-" placeholders, volumes and colors to 0, and Symbol
            // to "", which also disables the top-row name click.
            try
            {
                globalUserControl.mCommon.target.BestBuyPrice = "-";
                globalUserControl.mCommon.target.BestSellPrice = "-";
                globalUserControl.mCommon.target.Change = "-";
                globalUserControl.mCommon.target.ChangePercent = "-";
                globalUserControl.mCommon.target.Delta = "-";
                globalUserControl.mCommon.target.HighPrice = "-";
                globalUserControl.mCommon.target.LowPrice = "-";
                globalUserControl.mCommon.target.MarketPosition = "-";
                globalUserControl.mCommon.target.Month = "-";
                globalUserControl.mCommon.target.Name = "-";
                globalUserControl.mCommon.target.Position = "-";

                globalUserControl.mCommon.target.Time = "-";
                globalUserControl.mCommon.target.TradingPrice = "-";
                globalUserControl.mCommon.target.YClosedPrice = "-";
                globalUserControl.mCommon.target.TradingVolume = 0;
                globalUserControl.mCommon.target.EndDate = "-";
                globalUserControl.mCommon.target.LeftDay = "-";
                globalUserControl.mCommon.target.BuyVolume = 0;
                globalUserControl.mCommon.target.SellVolume = 0;
                globalUserControl.mCommon.target.IV = "-";
                globalUserControl.mCommon.target.HV20 = "-";
                globalUserControl.mCommon.target.Symbol = "";
                globalUserControl.mCommon.target.ColorAsk = 0;
                globalUserControl.mCommon.target.ColorBid = 0;
                globalUserControl.mCommon.target.ColorTradingPrice = 0;
                globalUserControl.mCommon.target.ColorBestBuy = 0;
                globalUserControl.mCommon.target.ColorBestSell = 0;
                globalUserControl.mCommon.target.ColorHigh = 0;
                globalUserControl.mCommon.target.ColorLow = 0;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                  ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 清除Target Underlying資料
        /// </summary>
        private void ClearData_Underlying()
        {
            // Resets the underlying fields the same way and pushes a 0/0 high-low pair to
            // TQuoteControl; Name_Underlying becomes "-", the value SubUnderlying tests for a
            // missing name.
            try
            {
                globalUserControl.mCommon.target.Change_Underlying = "-";
                globalUserControl.mCommon.target.ChangePercent_Underlying = "-";
                globalUserControl.mCommon.target.HighPrice_Underlying = "-";
                globalUserControl.mCommon.target.LowPrice_Underlying = "-";
                globalUserControl.mCommon.target.Name_Underlying = "-";
                globalUserControl.mCommon.target.Time_Underlying = "-";
                globalUserControl.mCommon.target.TradingPrice_Underlying = "-";
                globalUserControl.mCommon.target.TradingVolume_Underlying = 0;
                globalUserControl.mCommon.target.EndDate_Underlying = "-";
                globalUserControl.mCommon.target.LeftDay_Underlying = "-";
                globalUserControl.mCommon.target.BuyVolume_Underlying = 0;
                globalUserControl.mCommon.target.SellVolume_Underlying = 0;
                globalUserControl.mCommon.target.IV_Underlying = "-";
                globalUserControl.mCommon.target.HV20_Underlying = "-";
                globalUserControl.mCommon.target.Symbol_Underlying = "";
                m_high = 0;
                m_low = 0;
                globalUserControl.TQuoteControl.SetHighLowPrice(m_high, m_low);
                globalUserControl.mCommon.target.ColorAsk_Underlying = 0;
                globalUserControl.mCommon.target.ColorBid_Underlying = 0;
                globalUserControl.mCommon.target.ColorTradingPrice_Underlying = 0;
                globalUserControl.mCommon.target.ColorBestBuy_Underlying = 0;
                globalUserControl.mCommon.target.ColorBestSell_Underlying = 0;
                globalUserControl.mCommon.target.ColorHigh_Underlying = 0;
                globalUserControl.mCommon.target.ColorLow_Underlying = 0;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                  ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void ClearData_Future()
        {
            try
            {
                // Clears the future columns and target.Symbol; MarketPosition is cleared here as
                // well as in ClearData_Hot.
                globalUserControl.mCommon.target.BestBuyPrice_Future = "-";
                globalUserControl.mCommon.target.BestSellPrice_Future = "-";
                globalUserControl.mCommon.target.MarketPosition = "-";
                globalUserControl.mCommon.target.Name_Future = "-";
                globalUserControl.mCommon.target.TradingPrice_Future = "-";
                globalUserControl.mCommon.target.EndDate_Future = "-";
                globalUserControl.mCommon.target.ReferencePrice_Future = "-";
                globalUserControl.mCommon.target.Symbol = "";
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                  ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        private void image_techchart_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Called with null sender and args. btn_valletix_Click reads neither.
            btn_valletix_Click(null, null);
        }

        #region StartSubWCOption
        /// <summary>
        /// 訂閱台指選一個人的衍生 UD.AEQ
        /// </summary>
        /// <param name="symbol">UD.AEQ.原貨號</param>
        public void SubUDQuote(string symbol)
        {
            // With enableSubUDQuote set, stores the symbol and, when it is non-empty, subscribes
            // data type 7 for "UD.AEQ." plus the symbol, security type 9, on a new thread.
            // UnSubUDQuote builds the same ExtParam string, so subscribe and unsubscribe send
            // identical parameters.
            try
            {
                if (globalUserControl.mCommon.enableSubUDQuote)
                {
                    globalUserControl.mCommon.target_symbol_hotMonth = symbol;
                    if (globalUserControl.mCommon.target_symbol_hotMonth != "")
                    {
                        DataParameters DataParam = new DataParameters();

                        DataParam.Symbol = "UD.AEQ." + globalUserControl.mCommon.target_symbol_hotMonth;
                        DataParam.SecurityType = 9;
                        DataParam.ExtParam = "TargetSymbol=" + globalUserControl.mCommon.target_symbol_hotMonth +
                             ";HV=1,20,3,5,10;IVAge=1,3,5,10;PRICE=1,5,10,20;POC=1;VWAP=1;VA=1,0.65";
                        new Thread(new ThreadStart(() =>
                        {
                            globalUserControl.QuoteAPI.SubQuote(7, DataParam);
                        })).Start();
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "SubQuote DATA_USEDEF_QUOTE " + globalUserControl.mCommon.target_symbol_hotMonth);
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                                ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void UnSubUDQuote()
        {
            // Unsubscribes the same request, zeroes the moving-average fields and blanks the
            // stored symbol; nothing happens unless the feature is enabled and a symbol is stored.
            try
            {
                if (globalUserControl.mCommon.enableSubUDQuote && globalUserControl.mCommon.target_symbol_hotMonth != "")
                {
                    DataParameters DataParam = new DataParameters();

                    DataParam.Symbol = "UD.AEQ." + globalUserControl.mCommon.target_symbol_hotMonth;
                    DataParam.SecurityType = 9;
                    DataParam.ExtParam = "TargetSymbol=" + globalUserControl.mCommon.target_symbol_hotMonth +
                         ";HV=1,20,3,5,10;IVAge=1,3,5,10;PRICE=1,5,10,20;POC=1;VWAP=1;VA=1,0.65";
                    new Thread(new ThreadStart(() =>
                    {
                        globalUserControl.QuoteAPI.UnsubQuote(7, DataParam);
                    })).Start();
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "UnsubQuote DATA_USEDEF_QUOTE " + globalUserControl.mCommon.target_symbol_hotMonth);
                    globalUserControl.mCommon.target.MA5_Underlying = 0;
                    globalUserControl.mCommon.target.MA10_Underlying = 0;
                    globalUserControl.mCommon.target.MA20_Underlying = 0;
                    globalUserControl.mCommon.target.GVX_MA3_Underlying = 0;
                    globalUserControl.mCommon.target.GVX_MA5_Underlying = 0;
                    globalUserControl.mCommon.target.GVX_MA10_Underlying = 0;
                    globalUserControl.mCommon.target_symbol_hotMonth = "";
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this,
                                ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// A fontSize of 0 keeps the XAML sizes; any other value goes to every header, value text
        /// and button in both rows.
        /// </summary>
        private void FontSizeInitial()
        {
            //大小
            if (globalUserControl.mCommon.fontSize != 0)
            {
                this.text_title_name.FontSize = globalUserControl.mCommon.fontSize;
                this.text_title_price.FontSize = globalUserControl.mCommon.fontSize;
                this.text_title_updown.FontSize = globalUserControl.mCommon.fontSize;
                this.text_title_iv.FontSize = globalUserControl.mCommon.fontSize;
                this.text_title_buy.FontSize = globalUserControl.mCommon.fontSize;
                this.text_title_sell.FontSize = globalUserControl.mCommon.fontSize;
                this.text_title_value.FontSize = globalUserControl.mCommon.fontSize;
                this.text_title_highest.FontSize = globalUserControl.mCommon.fontSize;
                this.text_title_lowest.FontSize = globalUserControl.mCommon.fontSize;
                this.text_title_done.FontSize = globalUserControl.mCommon.fontSize;
                this.enddata.FontSize = globalUserControl.mCommon.fontSize;
                this.text_title_time.FontSize = globalUserControl.mCommon.fontSize;
                this.text_title_techchart.FontSize = globalUserControl.mCommon.fontSize;
                this.text_name.FontSize = globalUserControl.mCommon.fontSize;
                this.text_tradingprice.FontSize = globalUserControl.mCommon.fontSize;
                this.text_change.FontSize = globalUserControl.mCommon.fontSize;
                this.text_iv.FontSize = globalUserControl.mCommon.fontSize;
                this.text_hv20.FontSize = globalUserControl.mCommon.fontSize;
                this.text_buyprice.FontSize = globalUserControl.mCommon.fontSize;
                this.btn_bid.FontSize = globalUserControl.mCommon.fontSize;
                this.btn_ask.FontSize = globalUserControl.mCommon.fontSize;
                this.text_sellprice.FontSize = globalUserControl.mCommon.fontSize;
                this.text_bidaskvolume.FontSize = globalUserControl.mCommon.fontSize;
                this.text_highprice.FontSize = globalUserControl.mCommon.fontSize;
                this.text_lowprice.FontSize = globalUserControl.mCommon.fontSize;
                this.text_tradingvolume.FontSize = globalUserControl.mCommon.fontSize;
                this.text_enddate.FontSize = globalUserControl.mCommon.fontSize;
                this.text_time.FontSize = globalUserControl.mCommon.fontSize;
                this.text_leftday.FontSize = globalUserControl.mCommon.fontSize;
                this.text_name_underlying.FontSize = globalUserControl.mCommon.fontSize;
                this.text_tradingprice_underlying.FontSize = globalUserControl.mCommon.fontSize;
                this.text_change_underlying.FontSize = globalUserControl.mCommon.fontSize;
                this.text_iv_underlying.FontSize = globalUserControl.mCommon.fontSize;
                this.text_hv20_underlying.FontSize = globalUserControl.mCommon.fontSize;
                this.text_buyprice_underlying.FontSize = globalUserControl.mCommon.fontSize;
                this.btn_bid_underlying.FontSize = globalUserControl.mCommon.fontSize;
                this.text_sellprice_underlying.FontSize = globalUserControl.mCommon.fontSize;
                this.btn_ask_underlying.FontSize = globalUserControl.mCommon.fontSize;
                this.text_bidaskvolume_underlying.FontSize = globalUserControl.mCommon.fontSize;
                this.text_highprice_underlying.FontSize = globalUserControl.mCommon.fontSize;
                this.text_lowprice_underlying.FontSize = globalUserControl.mCommon.fontSize;
                this.text_tradingvolume_underlying.FontSize = globalUserControl.mCommon.fontSize;
                this.text_enddate_underlying.FontSize = globalUserControl.mCommon.fontSize;
                this.text_time_underlying.FontSize = globalUserControl.mCommon.fontSize;
            }
        }

        /// <summary>
        /// Records each configurable column's XAML width twice (as current and as original)
        /// together with its index. Columns 0, 1 and 5 are left out, so the dialog cannot hide
        /// them. Keys are the header texts at construction, so two equal texts would make Add throw
        /// here.
        /// </summary>
        private void TargetColumnInitial()   //初始化Target標題
        {
            //將主table各欄位現在及原始對應伸縮之寬度儲存於map
            target_columnLength_map.Add(this.text_title_price.Text, grid.ColumnDefinitions[2].Width);
            ori_target_columnLength_map.Add(this.text_title_price.Text, grid.ColumnDefinitions[2].Width);
            target_name_columnIdx_map.Add(this.text_title_price.Text, 2);

            target_columnLength_map.Add(this.text_title_updown.Text, grid.ColumnDefinitions[3].Width);
            ori_target_columnLength_map.Add(this.text_title_updown.Text, grid.ColumnDefinitions[3].Width);
            target_name_columnIdx_map.Add(this.text_title_updown.Text, 3);

            target_columnLength_map.Add(this.text_title_iv.Text, grid.ColumnDefinitions[4].Width);
            ori_target_columnLength_map.Add(this.text_title_iv.Text, grid.ColumnDefinitions[4].Width);
            target_name_columnIdx_map.Add(this.text_title_iv.Text, 4);

            target_columnLength_map.Add(this.text_title_buy.Text, grid.ColumnDefinitions[6].Width);
            ori_target_columnLength_map.Add(this.text_title_buy.Text, grid.ColumnDefinitions[6].Width);
            target_name_columnIdx_map.Add(this.text_title_buy.Text, 6);

            target_columnLength_map.Add(this.text_title_sell.Text, grid.ColumnDefinitions[7].Width);
            ori_target_columnLength_map.Add(this.text_title_sell.Text, grid.ColumnDefinitions[7].Width);
            target_name_columnIdx_map.Add(this.text_title_sell.Text, 7);

            target_columnLength_map.Add(this.text_title_value.Text, grid.ColumnDefinitions[8].Width);
            ori_target_columnLength_map.Add(this.text_title_value.Text, grid.ColumnDefinitions[8].Width);
            target_name_columnIdx_map.Add(this.text_title_value.Text, 8);

            target_columnLength_map.Add(this.text_title_highest.Text, grid.ColumnDefinitions[9].Width);
            ori_target_columnLength_map.Add(this.text_title_highest.Text, grid.ColumnDefinitions[9].Width);
            target_name_columnIdx_map.Add(this.text_title_highest.Text, 9);

            target_columnLength_map.Add(this.text_title_lowest.Text, grid.ColumnDefinitions[10].Width);
            ori_target_columnLength_map.Add(this.text_title_lowest.Text, grid.ColumnDefinitions[10].Width);
            target_name_columnIdx_map.Add(this.text_title_lowest.Text, 10);

            target_columnLength_map.Add(this.text_title_done.Text, grid.ColumnDefinitions[11].Width);
            ori_target_columnLength_map.Add(this.text_title_done.Text, grid.ColumnDefinitions[11].Width);
            target_name_columnIdx_map.Add(this.text_title_done.Text, 11);

            target_columnLength_map.Add(this.enddata.Text, grid.ColumnDefinitions[12].Width);
            ori_target_columnLength_map.Add(this.enddata.Text, grid.ColumnDefinitions[12].Width);
            target_name_columnIdx_map.Add(this.enddata.Text, 12);

            target_columnLength_map.Add(this.text_title_time.Text, grid.ColumnDefinitions[13].Width);
            ori_target_columnLength_map.Add(this.text_title_time.Text, grid.ColumnDefinitions[13].Width);
            target_name_columnIdx_map.Add(this.text_title_time.Text, 13);
        }

        /// <summary>
        /// Resolves the trading status: the group status when it is AFTER_HOUR, otherwise the given
        /// product status if positive, else the stored contract status if positive, else the group
        /// status. With a group status other than AFTER_HOUR, product 0 and contract 3, the result
        /// is 3.
        /// </summary>
        private int calculateFutureProductStatus(int productStatus)
        {
            int currentTime = globalUserControl.mCommon.currentFutureGroupStatus;
            if (currentTime != (int)CommonInfoIndex.FutureGroupStatusType.AFTER_HOUR)
            {
                //盤後不能使用groupstatus,要只有盤後交易時段會傳!!
                if (productStatus > 0)
                {
                    currentTime = productStatus;
                }
                else if (globalUserControl.mCommon.currentFutureContractStatus > 0)
                {
                    currentTime = globalUserControl.mCommon.currentFutureContractStatus;
                }
            }
            return currentTime;
        }

        /// <summary>
        /// Lets a click anywhere on a grid row act like a click on that row's name: row 1 behaves
        /// as the top-row name and row 2 as the underlying name. The row is read from the element
        /// that raised the event.
        /// </summary>
        private void Grid_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            //跟g2相同，因為看不到，所以很難弄，但讓使用者習慣一致特處理此部份
            object originalSource = e.Source;
            FrameworkElement child = originalSource as FrameworkElement;
            FrameworkElement parent = child;

            // Walks up the parents until reaching the grid's direct child.
            while (parent.Parent != grid)
            {
                parent = parent.Parent as FrameworkElement;
            }

            int row = Grid.GetRow(child);
            if (row == 1)
            {
                text_MouseLeftButtonUp(null, null);
            }
            else if (row == 2)
            {
                text_underlying_MouseLeftButtonUp(null, null);
            }
        }
        /// <summary>
        /// Parses a high/low pair into decimals. If either string has '/', both go through
        /// ConvertToTrade and are scaled down by 10,000,000,000; otherwise both use decimal.Parse,
        /// so "18520.5" gives 18520.5. Any exception, including from a "-" placeholder, sets both
        /// to 0 and returns false; callers here use only the out values.
        /// </summary>
        public bool GetHighLowPriceFromTargetUnderlying(string HighPrice, string LowPrice, out decimal high, out decimal low)
        {
            try
            {
                if (HighPrice.Contains('/') || LowPrice.Contains('/'))
                {
                    high = (Decimal)Util.ConvertToTrade(globalUserControl.mCommon.target.Symbol_Underlying, HighPrice);
                    high /= 10000000000M;
                    low = (Decimal)Util.ConvertToTrade(globalUserControl.mCommon.target.Symbol_Underlying, LowPrice);
                    low /= 10000000000M;
                }
                else
                {
                    high = decimal.Parse(HighPrice);
                    low = decimal.Parse(LowPrice);
                }
                return true;
            }
            catch
            {
                high = low = 0;
                return false;
            }
        }
    }
}
