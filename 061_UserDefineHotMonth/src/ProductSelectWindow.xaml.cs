/*
 * Shows a reusable picker that builds a tree of symbol classifications from SettingWindow.QuoteAPI
 * and lets the user confirm one product leaf. Choosing a class in the combo box loads the first
 * level. Selecting or expanding a node splits its comma-joined Tag into up to five parameters for
 * GetSymbolClassification, which queries the API and then fills that node through two queued
 * dispatcher callbacks. Loading the second level also starts a nested call for each entry, which
 * resolves a four-part product key into dict_level_key_product. m_treeViewItem is shared state
 * naming the node being filled, so it must be set before each load. Confirming a leaf sends its
 * product key and name as a message and rewrites the saved key;name file; the close button,
 * Cancel, OK and window closing all hide the window instead of closing it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using I4Framework;
using TCoreAPI;
using System.Windows.Input;
using Application = System.Windows.Application;
using Window = System.Windows.Window;
using System.Windows.Media;

namespace UserDefineHotMonth
{
    /// <summary>
    /// ProductSelectWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ProductSelectWindow : Window
    {
        #region Property
        /// <summary>
        /// Holds the most recently constructed instance; each constructor call overwrites it.
        /// </summary>
        public static ProductSelectWindow self;

        /// <summary>
        /// 選取的symbol
        /// </summary>
        public string select_key = "";
        /// <summary>
        /// Together with select_key, set by GetChildItem to the Tag and Header of a selected leaf
        /// and cleared when a node with children is selected; OK is enabled only while both are
        /// non-empty.
        /// </summary>
        public string select_name = "";

        #endregion

        #region Variable
        private ObservableCollection<SymbolLookupData> symbolList = new ObservableCollection<SymbolLookupData>();
        private string strSymbolName = "";
        private int listResultCount = 20;

        private static bool symbolClassisifationsReady;

        /// <summary>
        /// 選取nesteditem的資料 -->1.SymbolClassification 2.RelatedMonth
        /// </summary>
        private int m_showType = 2;
        /// <summary>
        /// Node whose children the next GetSymbolClassification pass fills; null sends results to
        /// the tree root with tags built from m_key. The queued callbacks read it when they run,
        /// not when the query is made.
        /// </summary>
        private TreeViewItem m_treeViewItem;
        /// <summary>
        /// Written by the OK handler and reset to empty on every hide.
        /// </summary>
        private string m_select_key = "";
        private string m_select_name = "";

        //儲存非起始的key value
        public Window parent_win;
        /// <summary>
        /// Maps a tag recorded while param3 is empty, such as "FUT,X,Y", to its display name; the
        /// option branch looks names up by the same three-part key.
        /// </summary>
        private Dictionary<string, string> dict_param3_key_name = new Dictionary<string, string>();
        private string TCSystemName;

        /// <summary>
        /// First Tag segment for root-level items, replaced by the Tag of the chosen combo box
        /// item; starts as "FUT".
        /// </summary>
        public string m_key = "FUT";

        /// <summary>
        /// Maps a leaf Tag "param1,param2,param3" to the first four dot parts of the symbol
        /// resolved for it; OK only acts on Tags found here, and the saved file is keyed by the
        /// mapped value.
        /// </summary>
        Dictionary<string, string> dict_level_key_product = new Dictionary<string, string>();
        #endregion

        #region Constructor

        /// <summary>
        /// Stores the system name and hooks the handlers; parent_win is not set here and must be
        /// assigned before the window is shown, because positioning and every hide path use it.
        /// </summary>
        public ProductSelectWindow(string TCSystemName)
        {
            InitializeComponent();

            self = this;

            this.TCSystemName = TCSystemName;

            // Called by hand so the close button part is hooked if the template is already
            // applied; WPF also calls this override when it applies the template.
            OnApplyTemplate();

            this.Loaded+= new System.Windows.RoutedEventHandler(ProductSelectWindow_Loaded);
            this.treeView.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(treeView_SelectedItemChanged);
            this.btn_ok.Click += new System.Windows.RoutedEventHandler(btn_ok_Click);
            this.btn_cancel.Click += new System.Windows.RoutedEventHandler(btn_cancel_Click);

            // The Closing handler cancels the close, so this instance and its loaded tree survive
            // to be shown again.
            this.Closing += new System.ComponentModel.CancelEventHandler(ProductSelectWindow_Closing);
            this.IsVisibleChanged += ProductSelectWindow_IsVisibleChanged;
        }
        #endregion

        /// <summary>
        /// Runs on both show and hide. It puts the window at the parent's top and centres it
        /// horizontally: parent Left 100 and width 800 with this width 300 gives 100 + 400 - 150 =
        /// 350. It then enables OK only if a leaf is still selected. A null parent_win is caught
        /// and logged, and the OK state is then left unchanged.
        /// </summary>
        private void ProductSelectWindow_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            try
            {
                this.Top = parent_win.Top;
                this.Left = parent_win.Left + parent_win.ActualWidth / 2 - this.ActualWidth / 2;

                if (this.select_key != "" && this.select_name != "")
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
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Looks up the template part "PART_Close" and attaches btn_close_Click; when the part is
        /// not found nothing is attached.
        /// </summary>
        public override void OnApplyTemplate()
        {
            var close_button = this.GetTemplateChild("PART_Close") as Button;

            //接上event handler
            if (close_button != null)
            {
                close_button.Click += new System.Windows.RoutedEventHandler(this.btn_close_Click);
            }
        }

        /// <summary>
        /// Clears the confirmed pair, hides and returns focus to parent_win; the tree and
        /// select_key/select_name are kept, so the visibility handler can re-enable OK on the next
        /// show.
        /// </summary>
        private void btn_close_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            m_select_key = "";
            m_select_name = "";
            this.Hide();
            parent_win.Activate();
        }


        private void ProductSelectWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            m_select_key = "";
            m_select_name = "";
            this.Hide();
            parent_win.Activate();
            // Cancelling turns every close request, including the system close, into a hide.
            e.Cancel = true;
        }

        private void btn_cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            m_select_key = "";
            m_select_name = "";
            this.Hide();
            parent_win.Activate();
        }


        /// <summary>
        /// Also called with null arguments from a double-click. A confirmed leaf is sent and saved;
        /// in every case the handler then clears the confirmed pair, hides and reactivates the
        /// parent.
        /// </summary>
        private void btn_ok_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Func.SystemLogger(Define.LogStatus.NORMAL, this, "[btn_ok_Click] " + select_key + " " + select_name);
            // A leaf whose product key was never resolved by the nested lookup fails the
            // ContainsKey check and is hidden without sending anything.
            if (select_key != "" && select_name != "" && m_select_key != select_key
                && m_select_name != select_name && dict_level_key_product.ContainsKey(select_key))
            {
                m_select_key = select_key;
                m_select_name = select_name;
                // Pairs the four-part product key, not the leaf Tag, with the display name.
                Tuple<string, string> Pair_key_value = new Tuple<string, string>(dict_level_key_product[select_key], select_name);
                Func.SendMessage(this, Define.MessageType.SYMBOL, Pair_key_value, "APPM_AddUserDefintHotMonthProduct");
                SaveProductName(select_key, select_name);
                
            }
            m_select_key = "";
            m_select_name = "";
            this.Hide();
            parent_win.Activate();
        }
        /// <summary>
        /// 儲存kv 切換視窗或tab時可續用
        /// </summary>
        /// <param name="select_key"></param>
        /// <param name="select_name"></param>
        private void SaveProductName(string select_key="",string select_name="")
        {
            // Stores the name under the product key in SettingWindow.dict_product_name, then
            // rewrites the whole file from that dictionary. A Tag missing from
            // dict_level_key_product throws here and is only logged, so nothing is written.
            try
            {
                Func.SystemLogger(Define.LogStatus.NORMAL, Application.Current, "[SaveProductName] start");
                string product_key = dict_level_key_product[select_key];

                // Only a non-empty pair updates the dictionary; the file is rewritten from the
                // dictionary either way.
                if (select_key != "" && select_name != "")
                {
                    SettingWindow.dict_product_name[product_key] = select_name;
                }

                // The file lives in the parent directory of the users root path; a StreamWriter
                // opened on a path overwrites any existing file.
                DirectoryInfo dir = new DirectoryInfo(I4Framework.Prop.AppUsersRootPath);
                StreamWriter sw1 = new StreamWriter(dir.Parent.FullName + "\\user_define_hot_month_product_key_name.txt");

                // Writes one "productKey;name" line per entry, in the dictionary's enumeration
                // order.
                foreach (string path in SettingWindow.dict_product_name.Keys.ToList())
                {
                    string value1 = path + ";" + SettingWindow.dict_product_name[path];
                    sw1.WriteLine(value1);
                }
                sw1.Close();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same placement and OK-button logic as the visibility handler, run once layout has given
        /// the window its ActualWidth.
        /// </summary>
        private void ProductSelectWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                this.Top = parent_win.Top;
                this.Left = parent_win.Left + parent_win.ActualWidth / 2 - this.ActualWidth / 2;

                if (this.select_key != "" && this.select_name != "")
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
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 取Symbol Classification
        /// </summary>
        public void GetSymbolClassification(string param1, string param2, string param3, string param4, string param5)
        {
            // Runs the API query on the calling thread, then queues two callbacks. The
            // Normal-priority one disables the tree, and clears it first when param1 is empty. The
            // ContextIdle one parses the result and fills the tree. Normal runs before
            // ContextIdle, so the disable always comes before the fill. Which params are set picks
            // the level: root nodes, class nodes, leaf nodes, or, with param3 set, a product-key
            // lookup only.
            try
            {
                //取得期交所分類 or 該類股symbol
                string symbolClassificationStr = SettingWindow.QuoteAPI.GetSymbolClassifications(param1, param2, param3, param4, param5);

                Trace.WriteLine(symbolClassificationStr);

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate ()
                {
                    try
                    {
                        // An empty param1 reloads from the root, so the tree and the current
                        // parent node are reset first.
                        if (param1 == "")
                        {
                            treeView.Items.Clear();
                            m_treeViewItem = null;
                        }
                        treeView.IsEnabled = false;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                });
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)delegate ()
                {
                    try
                    {
                        if (symbolClassificationStr != "")
                        {
                            // The result holds '|'-separated entries, each "key,name". An entry
                            // without a comma throws on the name lookup and ends the pass in the
                            // catch below.
                            string[] s_list = symbolClassificationStr.Split('|');

                            for (int i = 0; (i < s_list.Length); i++)
                            {
                                // 指數的族群不要顯示  
                                string symbol_key = s_list[i].Split(',')[0];
                                if (symbol_key == "FutIndex00" || symbol_key.StartsWith("HOT"))
                                    continue;

                                string Name = s_list[i].Split(',')[1];

                                // A child tag extends the parent's Tag with the entry key, so a
                                // Tag holds the whole key path: parent "FUT,X" with key Y gives
                                // "FUT,X,Y". With param3 set, the parent Tag is kept as is,
                                // because that pass only resolves a key for the parent. With no
                                // parent, the tag starts from m_key.
                                string tag = "";
                                if (m_treeViewItem != null)
                                {

                                    if (param3 == "")
                                    {
                                        tag = m_treeViewItem.Tag.ToString() + "," + symbol_key;
                                    }
                                    else
                                    {
                                        tag = m_treeViewItem.Tag.ToString();
                                    }

                                }
                                else
                                {
                                    tag = m_key + "," + symbol_key;
                                }

                                if (param3 == "")
                                    dict_param3_key_name[tag] = Name;

                                // Root nodes get an empty-tagged placeholder child so their
                                // expander shows; GetChildItem treats an empty-tagged first child
                                // as not yet loaded.
                                if (param1 == "")
                                {
                                    TreeViewItem tempTreeViewItem = new TreeViewItem();
                                    tempTreeViewItem.Header = Name;
                                    tempTreeViewItem.Tag = tag;

                                    TreeViewItem tempTreeViewItem2 = new TreeViewItem();
                                    tempTreeViewItem2.Tag = "";
                                    tempTreeViewItem2.Header = "";
                                    tempTreeViewItem.Items.Add(tempTreeViewItem2);

                                    treeView.Items.Add(tempTreeViewItem);

                                }
                                else
                                {
                                    // expander decides whether the new node gets a placeholder
                                    // child. It stays true only at the class level, where param1
                                    // is set and param2 and param3 are empty.
                                    bool expander = true;
                                    if (tag.ToUpper().Contains("OPT"))
                                    {
                                        if (param3 != "")
                                        {
                                            expander = false;
                                            // For option tags whose entry key does not start with
                                            // "TC.O", two more queries follow. The first entry one
                                            // level down, then the first entry of the level below
                                            // that, give a concrete symbol, third_key, from which
                                            // a wildcard group key is built.
                                            if (!symbol_key.StartsWith("TC.O") && param4 == "")
                                            {
                                                string[] t1 = SettingWindow.QuoteAPI.GetSymbolClassifications(param1, param2, param3, symbol_key, "").Split('|');

                                                if (t1.Length > 0)
                                                {
                                                    string second_key = t1[0].Split(',')[0];
                                                    string secondName = t1[0].Split(',')[1];

                                                    string[] t2 = SettingWindow.QuoteAPI.GetSymbolClassifications(param1, param2, param3, symbol_key, second_key).Split('|');

                                                    if (t2.Length > 0)
                                                    {
                                                        string third_key = t2[0].Split(',')[0];
                                                        string third_name = t2[0].Split(',')[1];

                                                        // The instrument info supplies SetPRIADJ, a suffix
                                                        // removed from each key part when the fourth part
                                                        // ends with it.
                                                        Util.InstrumentInfo i2 = TCoreAPI.Util.GetInstrumentInfo(third_key);

                                                        string setPRIADJ = i2.SetPRIADJ;

                                                        string group32 = "";

                                                        string[] symbolList = third_key.Split('.');
                                                        // Joins at most the first five dot parts, never the
                                                        // last part, then appends ".*": "A.B.C.D.E.F"
                                                        // becomes "A.B.C.D.E.*". symbolList[3] is read on
                                                        // every pass, so a key with two or three parts
                                                        // throws into the catch below.
                                                        for (int k = 0; k < symbolList.Length - 1; k++)
                                                        {
                                                            if (group32 != "")
                                                                group32 += ".";

                                                            if (setPRIADJ != "" && symbolList[3].EndsWith(setPRIADJ))
                                                            {
                                                                group32 += symbolList[k].Replace(setPRIADJ, "");
                                                            }
                                                            else
                                                                group32 += symbolList[k];

                                                            if (k == 4)
                                                                break;
                                                        }

                                                        group32 += ".*";

                                                        string param_0123 = param1 + "," + param2 + "," + param3;
                                                        // The wildcard key replaces symbol_key, so the
                                                        // product key stored below is cut from it.
                                                        symbol_key = group32;

                                                        string[] params2 = param_0123.Split(',');

                                                        // Uses the recorded name of the parent level from
                                                        // dict_param3_key_name, and falls back to the raw
                                                        // param3 key when none was recorded.
                                                        string name_3 = "";
                                                        if (params2.Length >= 3 && dict_param3_key_name.ContainsKey(params2[0] + "," + params2[1] + "," + params2[2]))
                                                        {
                                                            name_3 = dict_param3_key_name[params2[0] + "," + params2[1] + "," + params2[2]];
                                                        }

                                                        if (name_3 == "")
                                                        {
                                                            name_3 = params2[2];
                                                        }

                                                        Name = name_3 + " " + Name;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else if ((tag.ToUpper().Contains("FUT")) && param3 != "")
                                    {
                                        expander = false;
                                    }

                                    // Records the first four dot parts of symbol_key as the
                                    // product key for the Tag param1,param2,param3, which the OK
                                    // handler requires. A symbol_key with fewer than four parts
                                    // throws into the catch below.
                                    if (param3 != "")
                                    {
                                        expander = false;

                                        string[] group4 = symbol_key.Split('.');
                                        string product_key = group4[0] + "." + group4[1] + "." + group4[2] + "." + group4[3];

                                        dict_level_key_product[param1 + "," + param2 + "," + param3] = product_key;
                                    }
                                    else if (param2 != "")
                                    {
                                        // Each second-level entry starts a nested call with its
                                        // key as param3. That call queries the API now and queues
                                        // its own pair of callbacks, which run after this pass.
                                        // The tree is therefore disabled again and re-enabled only
                                        // by the last of them.
                                        expander = false;
                                        //第二層的展開，必須放到if判斷最外層，因為OPT的股票選擇權symbolclass是遞迴兩次
                                        GetSymbolClassification(param1, param2, symbol_key, "", "");
                                    }

                                    // Nodes are only added while param3 is empty; a pass with
                                    // param3 set only fills dict_level_key_product.
                                    if (param3 == "")
                                    {

                                        TreeViewItem tempTreeViewItem = new TreeViewItem();
                                        tempTreeViewItem.Header = Name;
                                        tempTreeViewItem.Tag = tag;

                                        if (m_showType == 2 && param3.StartsWith("HOT")) //Expiration month
                                        {
                                            if (tag.StartsWith("TC.F.") || tag.StartsWith("TC.O."))
                                            {
                                                string symbolKey = tag;
                                                string oldText = symbolKey.Split('.')[4];
                                                string newSymbolKey = symbolKey.Replace("." + oldText, "." + param3);

                                                List<string> results = Quote.SymbolLookup(SettingWindow.QuoteAPI, 0, newSymbolKey);
                                                if (results != null && results.Count() > 0 && !results[0].ToLower().Contains("(null)"))
                                                {
                                                    if (results.Count() >= 1)
                                                    {
                                                        string[] s = results[0].Split(',');
                                                        if (s.Length > 1)
                                                        {
                                                            string txt = s[1];
                                                            txt = txt.Replace(oldText, param3);
                                                            tempTreeViewItem.Header = txt;
                                                            tempTreeViewItem.Tag = newSymbolKey;
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // Every created node reacts to double-clicks;
                                        // item_MouseDoubleClick decides whether the click
                                        // confirms.
                                        tempTreeViewItem.MouseDoubleClick -= new MouseButtonEventHandler(item_MouseDoubleClick);
                                        tempTreeViewItem.MouseDoubleClick += new MouseButtonEventHandler(item_MouseDoubleClick);

                                        if (expander)
                                        {
                                            TreeViewItem tempTreeViewItem2 = new TreeViewItem();
                                            tempTreeViewItem2.Tag = "";
                                            tempTreeViewItem2.Header = "";
                                            tempTreeViewItem.Items.Add(tempTreeViewItem2);
                                        }
                                        // New nodes go under the node being filled, or to the root
                                        // when none is set.
                                        if (m_treeViewItem != null)
                                        {
                                            m_treeViewItem.Items.Add(tempTreeViewItem);
                                        }
                                        else
                                        {
                                            treeView.Items.Add(tempTreeViewItem);
                                        }
                                    }
                                }

                                //只抓第一個Symbol class
                                if (param3 != "")
                                {
                                    // The break comes after the skip check, so the first entry
                                    // that is not an index or HOT group is the one used.
                                    break;
                                }
                            }
                        }

                        // Re-enabled both here and in the catch, so a failed parse does not leave
                        // the tree disabled.
                        treeView.IsEnabled = true;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        treeView.IsEnabled = true;
                    }
                });
            }

            catch (Exception ex)
            {
                // Catches failures of the API query itself; no callbacks are queued in that case.
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        //item mouse double click
        private void item_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Func.SystemLogger(Define.LogStatus.NORMAL, this, "[item_MouseDoubleClick] " + select_key + " " + select_name);
            try
            {
                // Confirms only when a leaf is selected and the sender is that selected node;
                // ancestor items that also receive the double-click do nothing.
                if (this.select_key != "" && this.select_name != "" && sender == treeView.SelectedItem)
                {
                    this.btn_ok_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        //item 改變
        private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // m_treeViewItem is set to the newly selected node so loaded children land under
                // it. The handler unhooks itself during the load so any selection change raised
                // meanwhile does not re-enter it.
                m_treeViewItem = null;
                this.treeView.SelectedItemChanged -= new RoutedPropertyChangedEventHandler<object>(treeView_SelectedItemChanged);

                TreeViewItem tvItem = treeView.SelectedItem as TreeViewItem;
                if (tvItem != null)
                {
                    m_treeViewItem = tvItem;
                    if (tvItem.Tag != null)
                    {
                        GetChildItem(tvItem);
                    }
                }

                this.treeView.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(treeView_SelectedItemChanged);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.StackTrace);
            }
        }

        /// <summary>
        /// Decides from the node's children whether it is a leaf. No children makes it the selected
        /// leaf, its Tag and Header becoming select_key and select_name. A real first child means
        /// it is already loaded, so nothing is fetched. A placeholder first child is removed and
        /// the level is fetched. Any node with children clears the selection, so OK stays disabled.
        /// </summary>
        private void GetChildItem(TreeViewItem tvItem)
        {
            try
            {
                if (tvItem != null && tvItem.Tag != null)
                {
                    string param = tvItem.Tag.ToString();
                    bool expander = true;
                    if (tvItem.Items.Count > 0)
                    {
                        //若為0123保留子集
                        if ((tvItem.Items[0] as TreeViewItem).Tag.ToString() != "")
                        {
                            expander = false;
                        }
                        else
                            tvItem.Items.Clear();

                        select_key = "";
                        select_name = "";
                    }
                    else
                    {
                        expander = false;
                        select_key = tvItem.Tag.ToString();
                        select_name = tvItem.Header.ToString();
                    }

                    if (this.select_key != "" && this.select_name != "")
                    {
                        this.btn_ok.IsEnabled = true;
                    }
                    else
                    {
                        this.btn_ok.IsEnabled = false;
                    }

                    //0.FUT,OPT or FutIndex
                    //1.TC or TWF
                    //2.股票or分類組合or週選
                    //3.A or B or E or I or O or W
                    //4.0.0

                    //必須參數
                    //str_param0
                    //str_param1
                    //str_param2

                    if (param != null && param != "")
                    {
                        if (expander == true)
                        {
                            // Tag parts fill param1 onward in order, so "FUT,X" gives param1 FUT
                            // and param2 X. A Tag with more than five parts matches no branch,
                            // which leaves all params empty, and the call below then reloads the
                            // root.
                            string[] param_ary = param.Split(',');
                            string param1 = "";
                            string param2 = "";
                            string param3 = "";
                            string param4 = "";
                            string param5 = "";

                            //指數類
                            if (param_ary.Length <= 1)
                            {
                                param1 = (param_ary[0]);
                            }
                            else if (param_ary.Length <= 2)
                            {
                                param1 = (param_ary[0]);
                                param2 = (param_ary[1]);
                            }
                            else if (param_ary.Length <= 3)
                            {
                                param1 = (param_ary[0]);
                                param2 = (param_ary[1]);
                                param3 = (param_ary[2]);
                            }
                            else if (param_ary.Length <= 4)
                            {
                                param1 = (param_ary[0]);
                                param2 = (param_ary[1]);
                                param3 = (param_ary[2]);
                                param4 = (param_ary[3]);
                            }
                            else if (param_ary.Length <= 5)
                            {
                                param1 = (param_ary[0]);
                                param2 = (param_ary[1]);
                                param3 = (param_ary[2]);
                                param4 = (param_ary[3]);
                                param5 = (param_ary[4]);
                            }

                            GetSymbolClassification(param1, param2, param3, param4, param5);

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //展開
        private void Expander_Click(object sender, RoutedEventArgs e)
        {
            // Handles the expander toggle with the selection handler unhooked, so selecting a node
            // here does not trigger a second load. Expanding loads the node's children through
            // GetChildItem and selects it. Collapsing reselects the current selection; with
            // nothing selected, that throws on the null item and is only logged.
            try
            {
                m_treeViewItem = null;

                var tb = sender as System.Windows.Controls.Primitives.ToggleButton;

                this.treeView.SelectedItemChanged -= new RoutedPropertyChangedEventHandler<object>(treeView_SelectedItemChanged);

                if (tb.IsChecked == true)
                {
                    TreeViewItem tvItem = (tb.TemplatedParent as TreeViewItem);
                    if (tvItem != null)
                    {
                        m_treeViewItem = tvItem;
                        if (tvItem.Tag != null)
                        {
                            GetChildItem(tvItem);
                        }
                        m_treeViewItem.IsSelected = true;
                    }
                }
                else
                {
                    m_treeViewItem = treeView.SelectedItem as TreeViewItem;
                    m_treeViewItem.IsSelected = true;
                }
                this.treeView.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(treeView_SelectedItemChanged);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.StackTrace);
            }
        }

        /// <summary>
        /// Setting DialogResult is only allowed while the window was shown with ShowDialog.
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                this.DialogResult = false;
            }
        }

        /// <summary>
        /// When the AutoCompleteBox gets keyboard focus, selects all text of its inner TextBox
        /// named "Text".
        /// </summary>
        private void Text_Contract_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            try
            {
                var SearchBox = sender as AutoCompleteBox;

                if (SearchBox != null)
                {
                    var txtSearch = FindVisualChildNamed<TextBox>(SearchBox, "Text");
                    if (txtSearch != null)
                    {
                        txtSearch.SelectAll();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree for the first descendant of type childItem whose
        /// Name, read through a TextBox cast, equals theName. Returns null when none is found or
        /// when any exception occurs.
        /// </summary>
        private childItem FindVisualChildNamed<childItem>(DependencyObject obj, string theName)
            where childItem : DependencyObject
        {
            try
            {
                for (Int32 i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                    if ((child != null) && (child is childItem) && ((childItem)child as TextBox).Name == theName)
                    {
                        return (childItem)child;
                    }

                    else
                    {
                        childItem childOfChild = FindVisualChildNamed<childItem>(child, theName);
                        if (childOfChild != null)
                        {
                            return childOfChild;
                        }
                    }
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Takes the class key from the chosen item's Tag into m_key and clears the tree. Once
        /// SettingWindow reports classifications ready, it loads the class level with m_key as
        /// param1.
        /// </summary>
        public void comboBox_class_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            m_key = ((ComboBoxItem)comboBox_class.SelectedItem).Tag.ToString();
            // The null check covers a call made before treeView is assigned, such as one raised
            // while InitializeComponent builds the window.
            if (treeView != null)
            {
                treeView.Items.Clear();
            }
            if (SettingWindow.symbolClassisifationsReady)
            {
                GetSymbolClassification(m_key, "", "", "", "");
            }
        }
    }

}
