/*
 * Shows a product picker in which the user browses a lazily loaded tree of quote classifications
 * or types into a symbol search box. The chosen key and name are then sent as a framework message
 * whose target depends on m_type. GetSymbolClassification asks QuoteAPI for one level of the tree
 * and posts dispatcher callbacks that build TreeViewItems. Each node's Tag holds a comma-joined
 * path of codes, which GetChildItem splits back into the five query parameters when the node is
 * selected or expanded. Closing is cancelled and the window is hidden instead, so one instance per
 * showType keeps its state between uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Threading;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Microsoft.Win32;
using TCoreAPI;
using CommonControl;

namespace APPManager.SystemManager
{
    /// <summary>
    /// RiskSettingProductSelectWindow.xaml 的互動邏輯
    /// </summary>
    public partial class RiskSettingProductSelectWindow : Window
    {
        /// <summary>
        /// Each constructor call stores the new instance in the static field that matches its
        /// showType (1 to 4). A later instance with the same showType replaces the earlier one in
        /// that field.
        /// </summary>
        public static RiskSettingProductSelectWindow self;
        public static RiskSettingProductSelectWindow self2;
        public static RiskSettingProductSelectWindow self3;
        public static RiskSettingProductSelectWindow self4;
        /// <summary>
        /// Shared by every instance of this window. It is created once from a background thread
        /// started in the Loaded handler and is then reused for all classification queries and
        /// symbol lookups.
        /// </summary>
        public static GarviRex.LormeLinAPIEx QuoteAPI;
        /// <summary>
        /// select_key and select_name hold the current pick. The OK button is enabled only when
        /// both are non-empty, and btn_ok_Click sends them joined by a comma, for example
        /// "KEY,Name".
        /// </summary>
        public string select_key = "";
        public string select_name = "";
        /// <summary>
        /// Bound as the DataContext of the Text_Contract search box. DoSymbolLookup refills it for
        /// each search.
        /// </summary>
        private ObservableCollection<SymbolLookupData> symbolList = new ObservableCollection<SymbolLookupData>();
        /// <summary>
        /// Written only by the drop-down selection handler; nothing else in this class reads it.
        /// </summary>
        private string strSymbolName = "";
        /// <summary>
        /// Caps how many raw lookup results DoSymbolLookup examines per search.
        /// </summary>
        private int listResultCount = 20;
        /// <summary>
        /// Static, so once any instance has received the classification update, later instances can
        /// build their tree directly in their Loaded handler.
        /// </summary>
        static bool symbolClassisifationsReady = false;
        /// <summary>
        /// The node whose children are currently being loaded. GetSymbolClassification uses its Tag
        /// as the prefix for child keys and adds new child nodes under it. When it is null, keys
        /// are the bare codes.
        /// </summary>
        private TreeViewItem m_treeViewItem;
        /// <summary>
        /// Must be set before the window becomes visible. Positioning and every hide path read it,
        /// and a null value there is caught and logged only in the handlers that have a try block.
        /// </summary>
        public Window parent_win;
        /// <summary>
        /// Selects the message sent by btn_ok_Click. The constructor sets 3, 4 or 5 for showType 2,
        /// 3 or 4 and leaves the default of 0 for showType 1. Because the field is public, a caller
        /// can set another value such as 1 or 2.
        /// </summary>
        public int m_type = 0;  // 0:風控設定,1:進場單管理中的商品設定
        /// <summary>
        /// Drives the tree filtering: 2 drops STK and rewrites HOT nodes, 4 stops at the product
        /// level and filters markets by orderExchange, and only types other than 2 and 4 get the
        /// "ALL" nodes.
        /// </summary>
        private int m_showType = 1;  // 1:風控挑選商品,2:預設交易商品,3:交割與委託-指定倉轉讓,4:手續費
        /// <summary>
        /// The whitelist of top-level classification keys that may appear as root nodes of the
        /// tree.
        /// </summary>
        private List<string> RiskSettingSymbolClassifications;
        /// <summary>
        /// A colon-separated list of exchange fragments. When non-empty in showType 4, it limits
        /// which market nodes are shown.
        /// </summary>
        public string orderExchange = "";
        /// <summary>
        /// Filled for every level queried without a third parameter. The OPT branch uses it to
        /// prefix leaf names with the display name of the third path element.
        /// </summary>
        private Dictionary<string, string> dict_param3_key_name = new Dictionary<string, string>();   // 找出param3對應的名稱
        /// <summary>
        /// Maps a node tag of the form "param1,param2,param3" to a four-segment product code.
        /// btn_ok_Click reads it when m_type is 5.
        /// </summary>
        private Dictionary<string, string> dict_level_key_product = new Dictionary<string, string>();   // 保存api傳回的商品key
        /// <summary>
        /// showType defaults to 1. Values outside 1 to 4 register no static instance and keep
        /// m_type at 0, but they are still stored in m_showType.
        /// </summary>
        public RiskSettingProductSelectWindow(int showType = 1)
        {
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);
            // showType 1 leaves m_type at 0. The other branches give it the value that
            // btn_ok_Click maps to their message.
            if (showType == 1)
            {
                self = this;
            }
            else if (showType == 2)
            {
                self2 = this;
                m_type = 3;
            }
            else if (showType == 3)
            {
                self3 = this;
                m_type = 4;
            }
            else if (showType == 4)
            {
                self4 = this;
                m_type = 5;
            }
            m_showType = showType;

            // Collapses the second grid row to zero height for showType 4, which hides whatever
            // that row holds in the XAML.
            if (m_showType == 4) // 如果是指定成交價設定
            {
                this.myGrid.RowDefinitions[1].Height = new System.Windows.GridLength(0);
            }

            // The search box binds to the same collection object for its whole lifetime.
            // DoSymbolLookup only clears and refills it and never replaces it.
            this.Text_Contract.DataContext = symbolList;

            // 深色主題時套用深色視窗樣式
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = I4Framework.Func.GetResource("BlackWindow", null) as Style;
            }

            // This explicit call hooks the template's PART_Close button if the template is already
            // available. If GetTemplateChild returns null at this point, nothing is hooked.
            this.OnApplyTemplate();
            this.Loaded += RiskSettingProductSelectWindow_Loaded;
            // Tree selection triggers lazy loading through GetChildItem. The OK, cancel and close
            // paths all end in Hide plus reactivating parent_win.
            this.treeView.SelectedItemChanged += new System.Windows.RoutedPropertyChangedEventHandler<object>(treeView_SelectedItemChanged);
            this.btn_ok.Click += new System.Windows.RoutedEventHandler(this.btn_ok_Click);
            this.btn_cancel.Click += new System.Windows.RoutedEventHandler(btn_cancel_Click);
            this.Closing += RiskSettingProductSelectWindow_Closing;
            this.IsVisibleChanged += RiskSettingProductSelectWindow_IsVisibleChanged;

            // 載入中 gif檔
            DownloadIndicator1.GifSource = I4Framework.Prop.AppDictionariesAPath + "Images\\loading.gif";
            

            // Reads a comma-separated app property with the default "FUT,OPT,STK". Only these keys
            // are accepted as root nodes in GetSymbolClassification.
            RiskSettingSymbolClassifications = I4Framework.Func.GetAppCommonProperty("RiskSettingSymbolClassifications", "FUT,OPT,STK").ToString().Split(',').ToList();
            // showType 2 drops STK, and showType 4 drops both STK and FUT. With the default list,
            // that leaves FUT and OPT, or only OPT.
            if (m_showType == 2)
            {
                RiskSettingSymbolClassifications.Remove("STK");
                
            }else if (m_showType == 4)
            {
                RiskSettingSymbolClassifications.Remove("STK");
                RiskSettingSymbolClassifications.Remove("FUT");
                
            }
        }

        /// <summary>
        /// 改變顯示狀態時的動作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RiskSettingProductSelectWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Aligns the top edges and centres the window horizontally over parent_win. For
                // example, a parent at Left 100 with width 800 and this window at width 400 gives
                // Left = 100 + 400 - 200 = 300.
                this.Top = this.parent_win.Top;
                this.Left = this.parent_win.Left + this.parent_win.ActualWidth / 2 - this.ActualWidth / 2;
                // Re-derives the OK button state each time visibility changes, because select_key
                // and select_name persist across Hide and Show.
                if (select_key != "" && select_name != "")
                {
                    this.btn_ok.IsEnabled = true;
                }
                else
                {
                    this.btn_ok.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 監聽視窗關閉按鈕
        public override void OnApplyTemplate()
        {
            // PART_Close is the name the window style is expected to give its title-bar close
            // button. Without such a button, only the Closing handler covers closing.
            Button button = this.GetTemplateChild("PART_Close") as Button;
            if (button != null)
            {
                button.Click += new RoutedEventHandler(this.btn_close_Click);
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Hides instead of closing, so the instance, its tree and any selection stay alive for
            // the next Show.
            Hide();
            parent_win.Activate();
        }

        /// <summary>
        /// Cancelling the close keeps the window object usable. Every close request from the system
        /// or from code turns into Hide plus reactivating the parent.
        /// </summary>
        private void RiskSettingProductSelectWindow_Closing(object sender, CancelEventArgs e)
        {
            Hide();
            parent_win.Activate();
            e.Cancel = true;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            Hide();

            parent_win.Activate();
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // With an empty key or name, nothing is sent or saved, but the search box is still
            // cleared and the window is hidden.
            if (this.select_key != "" && this.select_name != "")
            {
                if (m_type == 0) // 風控設定
                {
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.MSG_TARGET, this.select_key + "," + select_name, "APPM_AddRiskProduct");
                }
                else if (m_type == 1)    // 進場單管理中的商品設定
                {
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.MSG_TARGET, this.select_key + "," + select_name, "APPM_AddSlicedProduct");
                }
                else if (m_type == 2)    // 交易偏好設定
                {
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.MSG_TARGET, this.select_key + "," + select_name, "APPM_AddTradePreferenceProduct");
                }
                else if (m_type == 3)    // 交割與委託-倉位轉讓
                {
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.MSG_TARGET, this.select_key + "," + select_name, "APPM_AddPositionTransferProduct");
                }
                else if (m_type == 4)    // 指定成交價設定
                {
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.MSG_TARGET, this.select_key + "," + select_name, "APPM_AddChasingProduct");
                }
                else if (m_type == 5)    // 手續費設定
                {
                    // For m_type 5, the selected node's tag is mapped through
                    // dict_level_key_product to the four-segment product code. That code is sent
                    // and saved under the chosen name. The tag itself is also saved by the common
                    // call below.
                    string symbolKey = dict_level_key_product[this.select_key];
                    Common.SaveProductName(symbolKey, select_name);
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.MSG_TARGET, symbolKey + "," + select_name, "APPM_AddCommissionProduct");
                }
                // Runs for every m_type, so the selected key is always stored against its display
                // name once the guard passes.
                Common.SaveProductName(this.select_key, this.select_name);
            }

            // 放在這避免關視窗後按enter又彈出此視窗
            Text_Contract.SelectedItem = null;
            Text_Contract.Text = "";
            // 點擊確定之後要隱藏
            Hide();

            parent_win.Activate();
        }

        private void RiskSettingProductSelectWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The first load of any instance starts QuoteAPI initialization on a separate
                // thread running InitializeQuoteAPI. Later loads reuse the static instance and, if
                // classifications are already ready, build the root level directly.
                if (QuoteAPI == null)
                {
                    new Thread(new ThreadStart(InitializeQuoteAPI)).Start();
                }
                else if (symbolClassisifationsReady)
                {
                    // Passing five empty parameters asks for the root level.
                    // GetSymbolClassification then clears the tree before adding roots.
                    GetSymbolClassification("", "", "", "", "");
                }

                this.Top = this.parent_win.Top;
                this.Left = this.parent_win.Left + this.parent_win.ActualWidth / 2 - this.ActualWidth / 2;
                if (select_key != "" && select_name != "")
                {
                    this.btn_ok.IsEnabled = true;
                }
                else
                {
                    this.btn_ok.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 當報價商品類型更新時
        /// </summary>
        private void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            try
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, "[QuoteAPI_OnSymbolClassificationsUpdate]");

                // The flag is set before the tree is built, so instances loaded afterwards build
                // their own tree in their Loaded handler.
                symbolClassisifationsReady = true;

                // Rebuilds the root level of this instance's tree each time classifications are
                // reported as updated.
                GetSymbolClassification("", "", "", "", "");
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 當命令訊息時
        /// </summary>
        /// <param name="MsgType">100: 伺服器連線 相關訊息 200: 登入 / 登出 相關訊息 300: 報價商品相關訊息 301: 取得報價商品分類的訊息 (PS:這個比較難,先訂在 300)</param>
        /// <param name="MsgCode">1001: 連線成功 比如說: 斷線時,會通知連線要斷掉.. 然後會通知正在重新連線.. 最後會通知連線成功</param>
        /// <param name="MsgString"></param>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // Only logs the message type, code and text. No state in this window changes on these
            // messages.
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, "[QuoteAPI_OnCommandMsg] MsgType=" + MsgType + " MsgCode=" + MsgCode + " MsgString=" + MsgString);
        }

        private GifImage GenerateGif()
        {
            // Builds a loading GifImage that spans 3 rows and 2 columns of myGrid. The second
            // SetRow call below overrides the first, so it starts in row 2. It is added to the
            // grid and returned, and on failure the exception is logged and the unplaced image is
            // still returned.
            GifImage gif = new GifImage();
            try
            {
                Grid.SetRow(gif, 0);
                Grid.SetColumn(gif, 0);
                Grid.SetRowSpan(gif, 3);
                Grid.SetColumnSpan(gif, 2);
                gif.Style = (Style)I4Framework.Func.GetResource("LoadingIndicator");
                string appDictionaryRPath = I4Framework.Prop.AppDictionariesRPath;
                gif.GifSource = "pack://siteoforigin:,,,/" + appDictionaryRPath + "Images/" + "loading.gif";
                Grid.SetRow(gif, 2);
                myGrid.Children.Add(gif);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return gif;
        }

        /// <summary>
        /// 呼叫API抓出國家市場資料
        /// </summary>
        /// <param name="param1"></param>
        /// <param name="param2"></param>
        /// <param name="param3"></param>
        /// <param name="param4"></param>
        /// <param name="param5"></param>
        public void GetSymbolClassification(string param1, string param2, string param3, string param4, string param5)
        {
            try
            {
                // Splitting by ':' turns "A:B" into ["A","B"]. An empty orderExchange gives a
                // single empty string, which the market filter skips.
                List<string> list_orderExchange = orderExchange.Split(':').ToList();      // 指定成交價設定時使用；用來判斷是否將商品放入樹狀列表中
                
                // The classification query runs synchronously on the calling thread. Only the tree
                // work is posted to the dispatcher, so this method can be called from a non-UI
                // thread.
                string ret = QuoteAPI.GetSymbolClassifications(param1, param2, param3, param4, param5);
                Trace.WriteLine(ret);

                // Normal priority runs before the two ContextIdle callbacks posted below. This
                // guarantees that the root clear and the loading indicator happen before any nodes
                // are added.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        // Only a root query wipes the tree and forgets the current parent node.
                        // Deeper queries append under m_treeViewItem.
                        if (param1 == "")
                        {
                            this.treeView.Items.Clear();
                            this.m_treeViewItem = null;
                        }
                        this.DownloadIndicator1.Visibility = System.Windows.Visibility.Visible;
                        this.treeView.IsEnabled = false;
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                    return;
                }));

                // The result string is a '|'-separated list of "code,name" records. Each record
                // becomes at most one child node (plus an optional ALL node) under m_treeViewItem,
                // or a root node when param1 is empty.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    try
                    {
                        if (ret != "")
                        {
                            string[] items = ret.Split('|');
                            for (int i = 0; i < items.Length; i++)
                            {
                                // The first comma field is the code, referred to here as mayohr.
                                // Records whose code is exactly "FutIndex00" are skipped at every
                                // level.
                                string mayohr = items[i].Split(',')[0];
                                if (mayohr != "FutIndex00")
                                {
                                    if (!(m_showType == 4 && mayohr.StartsWith("HOT")))    // 商品清單比較亂，HOT開頭的商品先不顯示出來
                                    {
                                        // Records with fewer than two comma fields have no display
                                        // name and are skipped.
                                        if (items[i].Split(',').Length >= 2)
                                        {
                                            string show = items[i].Split(',')[1];
                                            string key = "";
                                            // Keys accumulate the path. Under a node tagged "FUT",
                                            // code "X" gets key "FUT,X", and under "FUT,X", code
                                            // "Y" gets "FUT,X,Y". GetChildItem later splits these
                                            // keys back into query parameters.
                                            if (this.m_treeViewItem != null)
                                            {
                                                key = this.m_treeViewItem.Tag.ToString() + "," + mayohr;
                                            }
                                            else
                                            {
                                                key = mayohr;
                                            }
                                            
                                            // Stores names only for levels queried with an empty
                                            // param3. These are keys with up to three parts, which
                                            // the OPT branch looks up by its first three key
                                            // parts.
                                            if (param3 == "")
                                            {
                                                dict_param3_key_name[key] = show;
                                            }

                                            // At the root, a record becomes a node only if its key
                                            // is in RiskSettingSymbolClassifications. Because
                                            // m_treeViewItem is null here, that key is the bare
                                            // code.
                                            if (param1 == "")
                                            {
                                                // 將列表第一層放入[風控設定--選擇商品]的下拉列表中
                                                if (RiskSettingSymbolClassifications.Contains(key))
                                                {
                                                    TreeViewItem item = new TreeViewItem();
                                                    item.Header = show;
                                                    item.Tag = key;

                                                    // The blank placeholder child makes the expander
                                                    // arrow appear. GetChildItem recognises it by its
                                                    // empty Tag and replaces it with real children.
                                                    TreeViewItem subitem = new TreeViewItem();
                                                    subitem.Tag = "";
                                                    subitem.Header = "";
                                                    item.Items.Add(subitem);

                                                    this.treeView.Items.Add(item);
                                                }
                                            }
                                            else
                                            {
                                                // getData decides whether a node gets a placeholder,
                                                // which makes it expandable. getAll asks for an
                                                // "ALL" sibling before the first record of a level.
                                                bool getData = true;
                                                bool getAll = false;
                                                // Under OPT, any record of a query that has a third
                                                // parameter becomes a leaf whose tag is its code (or
                                                // the wildcard built below) instead of the comma
                                                // path.
                                                if (key.ToUpper().StartsWith("OPT"))
                                                {
                                                    if (param3 != "")
                                                    {
                                                        getData = false;
                                                        // 增加第一層的全選項目
                                                        if (i == 0)
                                                        {
                                                            getAll = true;
                                                        }

                                                        // 第一轉讓商品代碼一律要用FOPODD ACTUAL或是CURRENT顯示出來
                                                        // 但當使用Current或Actual被var另一bVar過，但因CURRENT, ACTUAL只有價平有值，將看到Odd商品資訊
                                                        // 所以如果不是odd，在此要轉換成odd   
                                                        if (!mayohr.StartsWith("TC.O") && param4 == "")
                                                        {
                                                            // For non-"TC.O" codes at this level, the code
                                                            // drills two levels down. It queries with the code
                                                            // as param4 and takes the first record, then queries
                                                            // again with that record's code as param5 and takes
                                                            // that first record as key5.
                                                            string item5 = QuoteAPI.GetSymbolClassifications(param1, param2, param3, mayohr, "");
                                                            Trace.WriteLine("GetSymbolClassifications " + param1 + " " + param2 + " " + param3 + " " + mayohr + " ret=" + item5);
                                                            string[] items2 = item5.Split('|');     // odd或一般選項
                                                            if (items2.Length > 0)
                                                            {
                                                                string odd = items2[0].Split(',')[0];   // FOP or TC.O.TWO
                                                                string odd_show = items2[0].Split(',')[1];
                                                                string ret2 = QuoteAPI.GetSymbolClassifications(param1, param2, param3, mayohr, odd);
                                                                string[] items3 = ret2.Split('|');      // 年月日
                                                                if (items3.Length > 0)
                                                                {
                                                                    string key5 = items3[0].Split(',')[0];  // 20150922
                                                                    string show5 = items3[0].Split(',')[1];
                                                                    // 使用GetSymbolClassifications並不會顯示convertSymbol，所以參考indexSelectedForm.cs中的商品清單公式(SYM函式)
                                                                    string priadj = TCoreAPI.Util.GetSingleInstrumentInfo("SetPRIADJ", key5);
                                                                    string tmpStr = "";
                                                                    // The wildcard keeps at most segments 0 to 4 of
                                                                    // key5, never the last one. For example,
                                                                    // "A.B.C.D.E.F" with an empty suffix becomes
                                                                    // "A.B.C.D.E.*", and "A.B.C.D" becomes "A.B.C.*".
                                                                    string[] array = key5.Split('.');
                                                                    for (int j = 0; j < array.Length - 1; j++)
                                                                    {
                                                                        if (tmpStr != "")
                                                                        {
                                                                            tmpStr += ".";
                                                                        }
                                                                        if (priadj != "" && array[3].EndsWith(priadj))
                                                                        {
                                                                            tmpStr += array[j].Replace(priadj, "");
                                                                        }
                                                                        else
                                                                        {
                                                                            tmpStr += array[j];
                                                                        }
                                                                        if (j == 4)
                                                                        {
                                                                            break;
                                                                        }
                                                                    }
                                                                    tmpStr += ".*";
                                                                    mayohr = tmpStr;

                                                                    // The leaf name is prefixed with the stored name of
                                                                    // the first three key parts, or with the raw third
                                                                    // part when no name was stored. For example, name
                                                                    // "Y" becomes "<name of part 3> Y".
                                                                    string[] keySub = key.Split(',');
                                                                    string showSub = "";
                                                                    if (keySub.Length >= 3 && dict_param3_key_name.ContainsKey(keySub[0] + "," + keySub[1] + "," + keySub[2]))
                                                                    {
                                                                        showSub = dict_param3_key_name[keySub[0] + "," + keySub[1] + "," + keySub[2]];
                                                                    }
                                                                    if (showSub == "")
                                                                        showSub = keySub[2];
                                                                    show = showSub + " " + show;
                                                                }
                                                            }
                                                        }
                                                        // From here on, the OPT leaf's tag is the bare code
                                                        // or the wildcard, so selecting it sends that code
                                                        // rather than the tree path.
                                                        key = mayohr;
                                                    }
                                                }
                                                else if (key.ToUpper().StartsWith("FUT"))
                                                {
                                                    // FUT records under a third parameter become leaves
                                                    // tagged with their bare code. An ALL node is
                                                    // requested only for the first record, and only when
                                                    // the path has no ",HOT" part.
                                                    if (param3 != "")
                                                    {
                                                        getData = false;
                                                        if (!key.ToUpper().Contains(",HOT"))
                                                        {
                                                            // 增加第一層的全選項目
                                                            if (i == 0)
                                                            {
                                                                getAll = true;
                                                            }
                                                        }
                                                        key = mayohr;
                                                    }
                                                }
                                                else if (key.ToUpper().StartsWith("STK"))
                                                {
                                                    // Under STK, codes containing "TC.S." are leaves
                                                    // tagged with the bare code. All other STK records
                                                    // stay expandable with their comma path.
                                                    if (mayohr.ToUpper().Contains("TC.S."))
                                                    {
                                                        getData = false;
                                                        key = mayohr;
                                                    }
                                                    else
                                                    {
                                                        getData = true;
                                                    }
                                                }

                                                // ALL nodes are built only outside showTypes 2 and
                                                // 4, and only when there is a parent node to attach
                                                // them to.
                                                if (m_showType != 2 && m_showType != 4)
                                                {
                                                    if (getAll)
                                                    {
                                                        TreeViewItem ALLitem = new TreeViewItem();
                                                        if (m_treeViewItem != null)
                                                        {
                                                            // When the parent's header is a bare "C" or "P", the
                                                            // parent and grandparent headers are prepended. For
                                                            // example, "C" under "X" under "W" yields "WXC",
                                                            // which is then used in the ALL label.
                                                            if (m_treeViewItem.Header.ToString().ToUpper() == "C" || m_treeViewItem.Header.ToString().ToUpper() == "P")      // 預設交易商品帶出來新增的商品時，header未必有帶完整字首
                                                            {
                                                                string header_str = "";
                                                                header_str = m_treeViewItem.Header.ToString();

                                                                TreeViewItem parent_str = m_treeViewItem.Parent as TreeViewItem;
                                                                if (parent_str != null)
                                                                {
                                                                    header_str = parent_str.Header.ToString() + header_str;
                                                                    TreeViewItem parent2_str = parent_str.Parent as TreeViewItem;
                                                                    if (parent2_str != null)
                                                                    {
                                                                        header_str = parent2_str.Header.ToString() + header_str;

                                                                    }
                                                                }

                                                                // The label comes from resource "APPM.k3704", with
                                                                // "[NAME] ALL" as the fallback. [NAME] is replaced
                                                                // by the header built above.
                                                                ALLitem.Header = I4Framework.Func.GetResource("APPM.k3704", "[NAME] ALL").ToString().Replace("[NAME]", header_str);
                                                            }
                                                            else
                                                            {
                                                                ALLitem.Header = I4Framework.Func.GetResource("APPM.k3704", "[NAME] ALL").ToString().Replace("[NAME]", m_treeViewItem.Header.ToString());
                                                            }

                                                            // tmpStr becomes the ALL node's wildcard tag. priadj
                                                            // is the same "SetPRIADJ" suffix used in the OPT
                                                            // branch, looked up here for the current code.
                                                            string priadj = TCoreAPI.Util.GetSingleInstrumentInfo("SetPRIADJ", mayohr);
                                                            string tmpStr = "";
                                                            string[] array = mayohr.Split('.');
                                                            bool older_than_2012 = false;
                                                            // The first record is compared with the second. When
                                                            // the level returns only one record, these checks
                                                            // are skipped and the ALL node is always added.
                                                            if (i < items.Length - 1)     // 當此item含有下階層時才顯示All選項
                                                            {
                                                                string[] nextitem = items[i + 1].Split(',')[0].Split('.');
                                                                // For "TC.O." codes, segment 4 of this item and
                                                                // segment 4 of the next must both start with "20"
                                                                // and parse as int; otherwise no ALL item is added.
                                                                if (mayohr.StartsWith("TC.O."))
                                                                {
                                                                    string yymmdd = "";
                                                                    if (array.Length > 4)
                                                                    {
                                                                        yymmdd = array[4];
                                                                    }
                                                                    string nextyymmdd = "";
                                                                    if (nextitem.Length > 4)
                                                                    {
                                                                        nextyymmdd = nextitem[4];
                                                                    }
                                                                    if (!yymmdd.StartsWith("20") || !nextyymmdd.StartsWith("20"))
                                                                    {
                                                                        older_than_2012 = true;
                                                                    }
                                                                    else
                                                                    {
                                                                        int x;
                                                                        if (!int.TryParse(yymmdd, out x) || !int.TryParse(nextyymmdd, out x))
                                                                        {
                                                                            older_than_2012 = true;
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // For codes other than "TC.O.", segment 3 of this
                                                                    // record and of the next must be equal once any
                                                                    // trailing priadj suffix is removed. For example,
                                                                    // "A.B.C.M1" and "A.B.C.M1x" with suffix "x" match.
                                                                    string yymmdd = "";     // 201206W1
                                                                    if (array.Length > 3)
                                                                    {
                                                                        yymmdd = array[3];
                                                                    }

                                                                    string nextyymmdd = "";     // 201206W1
                                                                    if (nextitem.Length > 3)
                                                                    {
                                                                        nextyymmdd = nextitem[3];
                                                                    }

                                                                    // Replace removes every occurrence of the suffix
                                                                    // within the segment, not only the trailing one.
                                                                    if (priadj != "")
                                                                    {
                                                                        if (yymmdd.EndsWith(priadj))
                                                                        {
                                                                            yymmdd = yymmdd.Replace(priadj, "");
                                                                        }
                                                                        if (nextyymmdd.EndsWith(priadj))
                                                                        {
                                                                            nextyymmdd = nextyymmdd.Replace(priadj, "");
                                                                        }
                                                                    }
                                                                    if (yymmdd != nextyymmdd)
                                                                    {
                                                                        older_than_2012 = true;
                                                                    }

                                                                }
                                                            }

                                                            // The ALL tag keeps segments 0 to 3, minus the last
                                                            // segment, plus ".*". For example, "TC.F.X.Y.Z"
                                                            // gives "TC.F.X.Y.*", and a four-segment code
                                                            // "A.B.C.D" gives "A.B.C.*".
                                                            if (!older_than_2012)
                                                            {
                                                                for (int j = 0; j < array.Length - 1; j++)
                                                                {
                                                                    if (tmpStr != "")
                                                                    {
                                                                        tmpStr += ".";
                                                                    }
                                                                    if (priadj != "" && array[3].EndsWith(priadj))
                                                                    {
                                                                        tmpStr += array[j].Replace(priadj, "");
                                                                    }
                                                                    else
                                                                    {
                                                                        tmpStr += array[j];
                                                                    }
                                                                    if (j == 3)
                                                                    {
                                                                        break;
                                                                    }
                                                                }

                                                                tmpStr += ".*";

                                                                ALLitem.Tag = tmpStr;
                                                                // The ALL node is added before the first record's
                                                                // node, so it appears at the top of the expanded
                                                                // level.
                                                                this.m_treeViewItem.Items.Add(ALLitem);
                                                            }
                                                        }
                                                    }
                                                }


                                                // By default, the node shows the record's name and
                                                // carries the key computed above. The showType
                                                // branches below may rewrite or withhold it.
                                                TreeViewItem subitem = new TreeViewItem();
                                                subitem.Header = show;
                                                subitem.Tag = key;

                                                if (m_showType == 2)   // 預設交易商品設定
                                                {
                                                    // 當選出來的不是odd，而且HOT都被濾掉
                                                    if (key.StartsWith("TC.F.") || key.StartsWith("TC.O."))
                                                    {
                                                        // 如果連月的情況下，param3會帶HOT
                                                        if (param3.StartsWith("HOT"))
                                                        {
                                                            // When param3 starts with "HOT", segment 4 of the
                                                            // code is replaced by param3. For example,
                                                            // "TC.F.X.Y.M1" with param3 "HOT" becomes
                                                            // "TC.F.X.Y.HOT". String.Replace swaps every ".M1"
                                                            // occurrence.
                                                            string str_symbol = key;
                                                            string[] strArr_symbol = str_symbol.Split('.');
                                                            string month = strArr_symbol[4];                  // HOT
                                                            string l_str_symbol = str_symbol.Replace("." + month, "." + param3);   // TC.F.TWF.MHI.MTX.HOT.*
                                                            List<string> list_symbol = TCoreAPI.Quote.SymbolLookup(QuoteAPI, 0, l_str_symbol);
                                                            // The rewritten symbol is used only if the lookup
                                                            // returns a first entry that does not contain
                                                            // "(null)" and has a name field. Otherwise the node
                                                            // keeps its original header and tag.
                                                            if (list_symbol != null && list_symbol.Count() != 0 && !(list_symbol[0].ToLower().Contains("(null)")) && list_symbol.Count() >= 1)
                                                            {
                                                                string[] one_list_symbol = list_symbol[0].Split(',');
                                                                if (one_list_symbol.Length > 1)
                                                                {
                                                                    string ch_name = one_list_symbol[1];
                                                                    ch_name = ch_name.Replace(month, param3);

                                                                    subitem.Header = ch_name;
                                                                    subitem.Tag = l_str_symbol;

                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (m_showType == 4)      // 手續費設定僅到商品那層 
                                                {
                                                    // In showType 4, records queried with a third
                                                    // parameter become leaves. Each is recorded as the
                                                    // first four dot segments of its code, for example
                                                    // "TC.O.X.Y.Z" as "TC.O.X.Y".
                                                    if (param3 != "")
                                                    {
                                                        getData = false;
                                                        // TC.O.TWF.TXO.*轉換成TC.O.TWF.TXO，因為與風控設定不同，此處僅到商品
                                                        string[] keyArr = mayohr.Split('.');
                                                        string strTmp = keyArr[0] + "." + keyArr[1] + "." + keyArr[2] + "." + keyArr[3];
                                                        // The key "param1,param2,param3" equals the tag of
                                                        // the product node created one level up, because
                                                        // that tag is the parent tag "param1,param2" plus
                                                        // the code. btn_ok_Click later finds the mapping
                                                        // under that tag.
                                                        dict_level_key_product[param1 + "," + param2 + "," + param3] = strTmp;

                                                    }
                                                    else if (param2 != "")
                                                    {
                                                        // At the second level, each record's children are
                                                        // fetched immediately by a nested query. That query
                                                        // only fills dict_level_key_product, because nodes
                                                        // whose query has a third parameter are not added to
                                                        // the tree in showType 4.
                                                        getData = false;
                                                        GetSymbolClassification(param1, param2, mayohr, "", "");
                                                    }
                                                }

                                                // Removing before adding guarantees a single
                                                // double-click handler per node, even if this code
                                                // reaches the same node object twice.
                                                subitem.MouseDoubleClick -= item_MouseDoubleClick;
                                                subitem.MouseDoubleClick += item_MouseDoubleClick;

                                                // Expandable nodes get a blank placeholder child.
                                                // Nodes without one are treated as leaves by
                                                // GetChildItem, which selects them.
                                                if (getData)
                                                {
                                                    TreeViewItem tagitem = new TreeViewItem();
                                                    tagitem.Tag = "";
                                                    tagitem.Header = "";
                                                    subitem.Items.Add(tagitem);
                                                }

                                                // showType 4 adds nodes only for queries without a
                                                // third parameter. Market-level nodes (param2 empty)
                                                // are further filtered by orderExchange.
                                                if (m_showType == 4)
                                                {
                                                    if (param3 == "")   // 商品那層
                                                    {
                                                        if( param2 == "")   // 市場那層
                                                        {
                                                            if (String.IsNullOrEmpty(orderExchange))
                                                            {
                                                                this.m_treeViewItem.Items.Add(subitem);     // 不指定特定市場，放入每個市場
                                                            }
                                                            else    // 一般下單時，指定成交價時，只會有一個成交價來源
                                                            {
                                                                // A market is kept when its code contains any
                                                                // non-empty orderExchange fragment, or a fragment
                                                                // contains the code. For example, with "A:B", code
                                                                // "XB" matches "B" and is added once.
                                                                foreach( string str_oe in list_orderExchange)
                                                                {
                                                                    if (!String.IsNullOrEmpty(str_oe))
                                                                    {
                                                                        if (mayohr.Contains(str_oe) || str_oe.Contains(mayohr))
                                                                        {
                                                                            this.m_treeViewItem.Items.Add(subitem);
                                                                            break;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            this.m_treeViewItem.Items.Add(subitem);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // For showTypes other than 4, every node that passed
                                                    // the filters is added under the current parent
                                                    // node.
                                                    this.m_treeViewItem.Items.Add(subitem);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Restores the tree and hides the indicator after the batch. The catch
                        // block below does the same, so a failed record does not leave the tree
                        // disabled.
                        this.DownloadIndicator1.Visibility = System.Windows.Visibility.Collapsed;
                        this.treeView.IsEnabled = true;
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        this.DownloadIndicator1.Visibility = System.Windows.Visibility.Collapsed;
                        this.treeView.IsEnabled = true;
                    }
                }));
                // Posted at the same ContextIdle priority after the build callback, so it runs
                // after the root nodes exist.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    if (m_showType == 4 && param1 == "")
                    {
                        foreach (TreeViewItem item4 in this.treeView.Items)
                        {
                            // Selecting each root raises SelectedItemChanged, which loads its
                            // children through GetChildItem. With several roots, the last one
                            // selected stays selected.
                            item4.IsSelected = true;
                            item4.IsExpanded = true;
                        }
                    }
                    return;
                }));
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 滑鼠在tree view雙擊事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void item_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A double-click confirms only when a leaf is already selected. Double-clicking a
                // branch node does nothing here.
                if (this.select_key != "" && this.select_name != "")
                {
                    btn_ok_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// tree view選擇變更時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            try
            {
                // The handler detaches itself while it works, so that selection changes made
                // during loading do not re-enter it. It is re-attached at the end, though an
                // exception in between leaves it detached.
                this.m_treeViewItem = null;
                treeView.SelectedItemChanged -= treeView_SelectedItemChanged;

                TreeViewItem tvitem = this.treeView.SelectedItem as TreeViewItem;
                if (tvitem != null)
                {
                    this.m_treeViewItem = tvitem;
                    if (tvitem.Tag != null)
                    {
                        GetChildItem(tvitem);
                    }
                }

                treeView.SelectedItemChanged += new System.Windows.RoutedPropertyChangedEventHandler<object>(treeView_SelectedItemChanged);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.StackTrace);
            }
        }

        /// <summary>
        /// 取得tree view的下階層項目
        /// </summary>
        /// <param name="tvItem"></param>
        private void GetChildItem(TreeViewItem tvItem)
        {
            try
            {
                // A node's state is read from its children. A blank-tagged first child means
                // children have not been loaded yet, a real first child means they have, and no
                // children at all means the node is a selectable leaf.
                if (tvItem != null && tvItem.Tag != null)
                {
                    string param1 = tvItem.Tag.ToString();

                    bool getData = true;
                    // Both branch cases clear the current pick, so selecting or expanding a branch
                    // always disables OK until a leaf is chosen.
                    if (tvItem.Items.Count > 0)
                    {
                        if ((tvItem.Items[0] as TreeViewItem).Tag.ToString() != "")
                        {
                            getData = false;
                        }
                        else
                        {
                            tvItem.Items.Clear();
                        }
                        this.select_key = "";
                        this.select_name = "";
                    }
                    else
                    {
                        // Leaves are never queried. Their tag and header become the pick, which
                        // enables OK.
                        getData = false;
                        this.select_key = tvItem.Tag.ToString();
                        this.select_name = tvItem.Header.ToString();
                    }
                    if (this.select_key != "" && this.select_name != "")
                    {
                        this.btn_ok.IsEnabled = true;
                    }
                    else
                    {
                        this.btn_ok.IsEnabled = false;
                    }

                    if (param1 != null && param1 != "")
                    {
                        if (getData)
                        {
                            // The tag's comma parts fill the parameters in order. For example,
                            // "OPT,X,Y" gives param1 "OPT", param2 "X" and param3 "Y". Tags with
                            // more than five parts match no branch and query with all parameters
                            // empty.
                            string[] tags = param1.Split(',');
                            string param1_tmp = "";
                            string param2 = "";
                            string param3 = "";
                            string param4 = "";
                            string param5 = "";
                            if (tags.Length <= 1)
                            {
                                param1_tmp = tags[0];
                            }
                            else if (tags.Length <= 2)
                            {
                                param1_tmp = tags[0];
                                param2 = tags[1];
                            }
                            else if (tags.Length <= 3)
                            {
                                param1_tmp = tags[0];
                                param2 = tags[1];
                                param3 = tags[2];
                            }
                            else if (tags.Length <= 4)
                            {
                                param1_tmp = tags[0];
                                param2 = tags[1];
                                param3 = tags[2];
                                param4 = tags[3];
                            }
                            else if (tags.Length <= 5)
                            {
                                param1_tmp = tags[0];
                                param2 = tags[1];
                                param3 = tags[2];
                                param4 = tags[3];
                                param5 = tags[4];
                            }

                            // This query's children are attached under m_treeViewItem, which the
                            // caller set to this node before the call.
                            GetSymbolClassification(param1_tmp, param2, param3, param4, param5);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 監聽treeview點選展開縮合狀態箭頭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Expander_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clicking the expander arrow loads children and selects the node, with the
                // selection handler detached so the load is not triggered twice.
                this.m_treeViewItem = null;
                ToggleButton tb = sender as ToggleButton;
                treeView.SelectedItemChanged -= treeView_SelectedItemChanged;
                // Checked means the arrow is opening. The TreeViewItem is found as the templated
                // parent of the toggle button.
                if (tb.IsChecked == true)
                {
                    TreeViewItem tvitem = tb.TemplatedParent as TreeViewItem;
                    if (tvitem != null)
                    {
                        this.m_treeViewItem = tvitem;
                        if (tvitem.Tag != null)
                        {
                            GetChildItem(tvitem);
                        }
                        this.m_treeViewItem.IsSelected = true;
                    }
                }
                else
                {
                    // When collapsing, the currently selected node is kept selected. If nothing is
                    // selected, the resulting exception is caught and logged.
                    this.m_treeViewItem = this.treeView.SelectedItem as TreeViewItem;
                    this.m_treeViewItem.IsSelected = true;
                }

                treeView.SelectedItemChanged += treeView_SelectedItemChanged;

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.StackTrace);
            }
        }

        /// <summary>
        /// 監聽Esc按鈕關閉視窗
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape sets DialogResult to false. No other key is handled here.
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                DialogResult = false;
            }
        }

        private void Text_Contract_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Double-clicking the search box selects all of its text. This works through the
                // AutoCompleteBox's inner TextBox, which the template names "Text".
                var ab = sender as AutoCompleteBox;
                if (ab != null)
                {
                    TextBox tb = FindVisualChildNamed<TextBox>(ab, "Text");
                    if (tb != null)
                        tb.SelectAll();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Text_Contract_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                // Gaining keyboard focus also selects all of the inner text, so typing replaces
                // the previous search.
                var ab = sender as AutoCompleteBox;
                if (ab != null)
                {
                    TextBox tb = FindVisualChildNamed<TextBox>(ab, "Text");
                    if (tb != null)
                        tb.SelectAll();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Text_Contract_TextChanged(object sender, RoutedEventArgs e)
        {
            // The textEmpty element is shown only while the search text is empty.
            if (Text_Contract.Text == string.Empty)
            {
                this.textEmpty.Visibility = Visibility.Visible;
            }
            else
            {
                this.textEmpty.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 監聽商品名稱查詢
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Text_Contract_Populating(object sender, PopulatingEventArgs e)
        {
            // Each populate request from the AutoCompleteBox reruns the lookup on the current text
            // and refills symbolList in place.
            DoSymbolLookup(Text_Contract.Text);
        }

        private void Text_Contract_DropDownClosing(object sender, RoutedPropertyChangingEventArgs<bool> e)
        {
            try
            {
                // Closing the drop-down without a chosen entry leaves the current pick unchanged.
                if (Text_Contract.SelectedItem == null)  // 當沒有內容時
                {
                    return;
                }
                var data = Text_Contract.SelectedItem as SymbolLookupData;

                // Choosing an entry confirms it at once. btn_ok_Click sends it, clears the box and
                // hides the window.
                strSymbolName = data.Name;

                this.select_key = data.ID;
                this.select_name = data.Name;

                btn_ok_Click(null, null);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Text_Contract_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void Text_Contract_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter reruns the lookup and confirms the first result, if any. When nothing
                // matches, the key press only updates the list.
                if (e.Key == System.Windows.Input.Key.Return)
                {
                    DoSymbolLookup(Text_Contract.Text);
                    if (symbolList.Count > 0)
                    {
                        this.select_key = symbolList[0].ID;
                        this.select_name = symbolList[0].Name;
                        btn_ok_Click(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Text_Contract_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Registers a handler for the next mouse-down outside the captured element. That
                // handler removes itself after one call.
                Mouse.AddPreviewMouseDownOutsideCapturedElementHandler(this, this.OnMouseDownOutsideElement);
                var ab = sender as AutoCompleteBox;
                if (ab != null)
                {
                    TextBox tb = FindVisualChildNamed<TextBox>(ab, "Text");
                    if (tb != null)
                        tb.Focus();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 商品搜尋
        /// </summary>
        /// <param name="symbol"></param>
        public void DoSymbolLookup(string symbol)
        {
            try
            {
                // A symbol containing ".HOT" is not searched. It becomes the only entry, named by
                // GetSymbolName or by the symbol itself when no name is found.
                if (symbol.Contains(".HOT"))
                {
                    this.symbolList.Clear();

                    string strTmp = TCoreAPI.Util.GetSymbolName(symbol);
                    if (strTmp == string.Empty)
                    {
                        strTmp = symbol;
                    }

                    // A HOT symbol starting with "TC.F2" leaves the list empty and confirms
                    // nothing.
                    if (symbol.StartsWith("TC.F2"))    // TCAP報價、LIVE02不會給HOT，TC.F2.TFE.*.HOT.* -> 大盤指數、XXX HOT(連續月)
                    {
                        // 有些消張無法選連續月
                        return;
                    }

                    TCoreAPI.Logger.Debug(this, "[DoSymbolLookup] 1 symbol=" + symbol + " strTmp=" + strTmp);
                    // The HOT entry is confirmed immediately through btn_ok_Click, so typing such
                    // a symbol selects it without any choice from the drop-down.
                    SymbolLookupData symbolItem = new SymbolLookupData(symbol, strTmp);
                    this.symbolList.Add(symbolItem);
                    select_key = symbolItem.ID;
                    select_name = symbolItem.Name;
                    btn_ok_Click(null, null);
                }
                else
                {
                    List<string> stringList = null;
                    // An empty search skips the API call and falls into the clearing branch below.
                    if (symbol != "")
                    {
                        stringList = TCoreAPI.Quote.SymbolLookup(QuoteAPI, 0, symbol);
                    }
                    // A null or empty result, or a first entry containing "(null)", counts as no
                    // match.
                    if (stringList == null || stringList.Count() == 0 || (stringList[0].ToLower().Contains("(null)")))
                    {
                        // On no match, the list is cleared in a later ContextIdle callback rather
                        // than immediately.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            try
                            {
                                this.symbolList.Clear();
                            }
                            catch (Exception ex)
                            {
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                    }
                    else
                    {
                        try
                        {

                            this.symbolList.Clear();

                            // The cap counts raw results, so filtered entries reduce what is
                            // shown. For example, 20 raw results with 3 HOT entries show 17.
                            for (int i = 0; i < stringList.Count && i < listResultCount; i++)
                            {
                                string[] str = stringList[i].Split(',');
                                if (str.Length > 1)
                                {
                                    string str_symbol = str[0];
                                    string str_name = str[1];

                                    // Only entries with at least a code and a name field are
                                    // added, and HOT codes and "TC.F2" codes are always excluded.
                                    if (!str_symbol.Contains(".HOT"))   // 不要顯示HOT，HOT開頭只有一筆
                                    {
                                        if (!str_symbol.StartsWith("TC.F2"))    // TCAP報價、LIVE02不會給HOT，TC.F2.TFE.*.HOT.* -> 大盤指數、XXX HOT(連續月)
                                        {
                                            // 有些消張無法選連續月
                                            TCoreAPI.Logger.Debug(this, "[DoSymbolLookup] 2 str_symbol=" + str_symbol + " str_name=" + str_name);
                                            SymbolLookupData item = new SymbolLookupData(str_symbol, str_name);
                                            this.symbolList.Add(item);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Walks the visual tree depth first and returns the first descendant of the requested type
        /// whose Name matches. It returns the type's default value when none is found or when the
        /// search throws.
        /// </summary>
        private childItem FindVisualChildNamed<childItem>(DependencyObject obj, string theName)
where childItem : DependencyObject
        {
            try
            {
                for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                    // A direct child is checked before its own subtree is searched, and earlier
                    // siblings are fully searched before later ones.
                    if (child != null && child is childItem && ((FrameworkElement)child).Name == theName)
                        return (childItem)child;

                    childItem item = FindVisualChildNamed<childItem>(child, theName);
                    if (item != null)
                        return (childItem)item;
                }

                return default(childItem);
            }
            catch (Exception)
            {
                // Any exception during the walk, such as a matching-type child that is not a
                // FrameworkElement, ends the search with the default value.
                return default(childItem);
            }

        }

        private void OnMouseDownOutsideElement(object sender, MouseButtonEventArgs e)
        {
            Trace.WriteLine("OnMouseDownOutsideElement");
            try
            {
                // Removing the handler first makes it fire once per mouse-down that was registered
                // in Text_Contract_PreviewMouseDown.
                Mouse.RemovePreviewMouseDownOutsideCapturedElementHandler(this, this.OnMouseDownOutsideElement);
                // 找到搜尋列父物件
                FrameworkElement ele = (FrameworkElement)this.Text_Contract.Parent;
                // Climbs from the search box's parent to the first focusable ancestor. The result
                // is null if there is none.
                while (ele != null && ele != null && !ele.Focusable)
                {
                    ele = (FrameworkElement)ele.Parent;
                }
                // Moves logical focus within the search box's focus scope to that ancestor, which
                // takes focus away from the search box.
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this.Text_Contract), ele);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
