/*
 * Drives a chain of six combo boxes (root, exchange and four group levels) from the quote API's
 * symbol classification queries, and hands the resulting symbol list to the owning MainControl.
 * SetMainControl must run before the Loaded event, which restores saved choices from the main
 * control's user setting. Quote API callbacks set the connection and update flags.
 * UpdateGroupCombo then sends the selected codes to GetSymbolClassification, which either fills
 * the first level left empty or, once the answer is a symbol list, publishes that list. Filling a
 * level selects an item; that combo's SelectionChanged handler clears the lower levels and calls
 * UpdateGroupCombo again, so the chain walks down level by level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;
using I4Framework;
using TCoreAPI;
using GarviRex;

namespace TWFutureQuote
{
  /// <summary>
  /// FutureSelector.xaml 的互動邏輯
  /// </summary>
  public partial class FutureSelector : UserControl
  {
    /// <summary>
    /// Assigned by the owner. The callbacks below use it for the EXCHANGES queries, and
    /// GetSymbolClassification uses it for the classification lookups.
    /// </summary>
    public LormeLinAPIEx QuoteAPI;
    /// <summary>
    /// Set true on the center-connected message and false on disconnect. UpdateGroupCombo and
    /// GetSymbolClassification do nothing while it is false.
    /// </summary>
    public bool IsQuoteConnected = false;

    /// <summary>
    /// Comma-separated root codes taken from the main control's Tag in the Loaded handler. Only
    /// root entries whose code appears here are offered. While it is empty, a classification update
    /// notice is ignored.
    /// </summary>
    private string DefaultKey = "";
    /// <summary>
    /// Remembered code per level: root, exchange, and groups 1 to 4. They are restored from the
    /// user setting and refreshed from each combo's selected Tag in UpdateGroupCombo. They are used
    /// to re-select the same entry when a level is refilled, and UpdateUserSetting writes them
    /// back.
    /// </summary>
    private string SelectRoot = "";
    private string SelectExchange = "";
    private string SelectGroup1 = "";
    private string SelectGroup2 = "";
    private string SelectGroup3 = "";
    private string SelectGroup4 = "";

    /// <summary>
    /// Static, so every instance shares it. Holds the value read back after the EXCHANGES query,
    /// and falls back to "0" when that value is empty.
    /// </summary>
    public static string QuoteExgType = "0";
    /// <summary>
    /// Only the value 1 lets UpdateGroupCombo proceed. It starts at -1 and is assigned from outside
    /// this class.
    /// </summary>
    public int nRetQuoteAPIConnect = -1;
    /// <summary>
    /// Becomes true only after a classification update notice. Until then UpdateGroupCombo returns
    /// at once, so connecting alone does not fill the combos.
    /// </summary>
    public bool bClassificationsUpdate = false;

    /// <summary>
    /// Subscribed symbols set through SetSymbolList. An exchange-clear message rebuilds the combos
    /// only when one of these contains the cleared exchange code between dots.
    /// </summary>
    public List<string> list_sub_symbols = new List<string>();

    private MainControl m_MainCtrl;

    /// <summary>
    /// Guards the Loaded handler, which WPF can raise again when the control re-enters the visual
    /// tree, so saved choices are restored only once.
    /// </summary>
    private bool IsLoadedRunOnce = false;
    /// <summary>
    /// Last symbol list accepted from GetSymbolClassification. Each new answer is compared with it
    /// so that SetFutureData and the main control update run only on a change.
    /// </summary>
    public string m_strSymbolList = "";
    /// <summary>
    /// This instance's hash code, written into log lines so messages from several selectors can be
    /// told apart.
    /// </summary>
    private string m_hashCode = "";

    public FutureSelector()
    {
      InitializeComponent();

      // All six combos start hidden; SetFutureData later shows those that hold items.
      combobox_root.Visibility = Visibility.Hidden;
      combobox_exchange.Visibility = Visibility.Hidden;
      combobox_group1.Visibility = Visibility.Hidden;
      combobox_group2.Visibility = Visibility.Hidden;
      combobox_group3.Visibility = Visibility.Hidden;
      combobox_group4.Visibility = Visibility.Hidden;

      // Handlers are attached here, detached before every Items.Clear, and re-attached just before
      // a level is given its selected index. Clearing therefore never starts the cascade, but
      // filling does.
      combobox_root.SelectionChanged += new SelectionChangedEventHandler(combobox_root_SelectionChanged);
      combobox_exchange.SelectionChanged += new SelectionChangedEventHandler(combobox_exchange_SelectionChanged);
      combobox_group1.SelectionChanged += new SelectionChangedEventHandler(combobox_group1_SelectionChanged);
      combobox_group2.SelectionChanged += new SelectionChangedEventHandler(combobox_group2_SelectionChanged);
      combobox_group3.SelectionChanged += new SelectionChangedEventHandler(combobox_group3_SelectionChanged);
      combobox_group4.SelectionChanged += new SelectionChangedEventHandler(combobox_group4_SelectionChanged);

      btn_test.Visibility = Visibility.Hidden;
      m_hashCode = this.GetHashCode().ToString();
    }

    /// <summary>
    /// Set to true when a non-empty symbol list is replaced by a different one, as opposed to the
    /// first list received. It is not cleared in this class.
    /// </summary>
    public bool bChangeClass = false;

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      if (IsLoadedRunOnce) return;
      IsLoadedRunOnce = true;

      // Without a main control nothing is restored and all saved codes stay empty, so
      // SetMainControl has to be called before the control loads.
      if (m_MainCtrl != null)
      {
        DefaultKey = m_MainCtrl.Tag.ToString();

        if (!string.IsNullOrEmpty(m_MainCtrl.m_UserSetting))
        {
          // The setting has the form root,exchange,group1,group2,group3,group4;tabIndex. Only the
          // part before the first ';' is read here.
          string[] splitSetting = m_MainCtrl.m_UserSetting.Split(';');
          if (!string.IsNullOrEmpty(splitSetting[0]))
          {
            string[] parameters = splitSetting[0].Split(',');
            // At least six comma-separated fields are needed; a shorter first part leaves all
            // saved codes empty. For example, "FUT,X,G1,,," splits into six fields: SelectRoot
            // "FUT", SelectExchange "X", SelectGroup1 "G1", and empty lower levels.
            if (parameters.Count() > 5)
            {
              SelectRoot = parameters[0];
              SelectExchange = parameters[1];
              SelectGroup1 = parameters[2];
              SelectGroup2 = parameters[3];
              SelectGroup3 = parameters[4];
              SelectGroup4 = parameters[5];
            }
          }
        }
      }
    }

    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
      // Teardown is queued at ContextIdle priority. It only happens when the main control is gone
      // or has no parent, so an unload while the main control still sits in a parent keeps the
      // items, handlers and grid as they are.
      Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
      {
        try
        {
          if (m_MainCtrl is null || m_MainCtrl.Parent is null)
          {
            list_sub_symbols.Clear();
            combobox_root.SelectionChanged -= new SelectionChangedEventHandler(combobox_root_SelectionChanged);
            combobox_exchange.SelectionChanged -= new SelectionChangedEventHandler(combobox_exchange_SelectionChanged);
            combobox_group1.SelectionChanged -= new SelectionChangedEventHandler(combobox_group1_SelectionChanged);
            combobox_group2.SelectionChanged -= new SelectionChangedEventHandler(combobox_group2_SelectionChanged);
            combobox_group3.SelectionChanged -= new SelectionChangedEventHandler(combobox_group3_SelectionChanged);
            combobox_group4.SelectionChanged -= new SelectionChangedEventHandler(combobox_group4_SelectionChanged);
            combobox_root.Items.Clear();
            combobox_exchange.Items.Clear();
            combobox_group1.Items.Clear();
            combobox_group2.Items.Clear();
            combobox_group3.Items.Clear();
            combobox_group4.Items.Clear();
            MainGrid.Children.Clear();
          }
        }
        catch (Exception ex)
        {
          Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
        }
      }));
    }

    /// <summary>
    /// Stores the owner used for the default key, the user setting, the parameter copies and the
    /// symbol list hand-off, and copies its font size to the combos and the button.
    /// </summary>
    public void SetMainControl(MainControl mainCtrl)
    {
      m_MainCtrl = mainCtrl;
      this.FontSize = m_MainCtrl.FontSize;
      combobox_root.FontSize = this.FontSize;
      combobox_exchange.FontSize = this.FontSize;
      combobox_group1.FontSize = this.FontSize;
      combobox_group2.FontSize = this.FontSize;
      combobox_group3.FontSize = this.FontSize;
      combobox_group4.FontSize = this.FontSize;
      btn_Height.FontSize = this.FontSize;
    }

    /// <summary>
    /// Takes a copy of the given list, so later changes to the caller's list are not seen here. A
    /// null list makes ToList throw.
    /// </summary>
    public void SetSymbolList(List<string> list)
    {
      list_sub_symbols = list.ToList<string>();
    }

    /// <summary> QuoteAPI API CallBack/Delegate Event </summary>
    /// <param name="MsgType">回傳顯示的Log類型</param>
    /// <param name="MsgCode">回傳的MessageID</param>
    /// <param name="MsgString">回傳的MessageString</param>
    public void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
    {
      try
      {
        // MsgType 0x02 carries connection states in MsgCode. MsgType 0x04 reports finished
        // DoSomething work, named by MsgString.
        switch (MsgType)
        {
          case 0x02: // CONNECT-中心狀態
            switch (MsgCode)
            {
              case 1: // CENTER_CONNECTED
                // The flag is set before UpdateGroupCombo, which would otherwise return at once.
                // The combos still fill only if the other two gate flags are already set.
                IsQuoteConnected = true;
                UpdateGroupCombo();
                object rtnExgRawData = null;
                // The EXCHANGES list is queried right after connecting. A later 0x04 message named
                // EXCHANGES leads to reading QuoteExgType below.
                QuoteAPI.DoSomething(2, 0, "EXCHANGES", ref rtnExgRawData);
                Logger.Debug(this, "QuoteAPI query EXCHANGES");
                break;
              case 0: // CENTER_DISCONNECTED
                IsQuoteConnected = false;
                break;
              case 4: // EXCHANGE_CLEAR (交易所行情推送斷線, 交易所有回傳此訊息)
                // 查看是否有此交易所
                Func.SystemLogger(Define.LogStatus.DEBUG_LOG, this, "CONNECTION_STATUS_EXCHANGE_CLEAR " + MsgString);
                // MsgString may name several exchanges separated by commas. A subscribed symbol
                // matches when it contains the code between dots: code X matches A.X.B but not
                // AX.B.
                string[] parameter = MsgString.Split(',');
                bool enable_update = false;
                // With no subscriptions nothing can be affected, so the case ends without touching
                // the combos.
                if (list_sub_symbols == null || list_sub_symbols.Count == 0) break;
                foreach (string s in parameter)
                {
                  foreach (string ss in list_sub_symbols)
                  {
                    if (ss.Contains("." + s + "."))
                    {
                      enable_update = true;
                      break;
                    }
                  }
                  // One match is enough, so the remaining codes are not scanned.
                  if (enable_update) break;
                }
                if (!enable_update) break;

                // The rebuild is queued on the control's dispatcher at Background priority. Every
                // level is emptied with its handler detached, so UpdateGroupCombo sees no
                // selection and asks for the root list again. The saved codes, left untouched
                // here, steer the refill back to the same path.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate ()
                {
                  try
                  {
                    combobox_root.SelectionChanged -= new SelectionChangedEventHandler(combobox_root_SelectionChanged);
                    combobox_root.Items.Clear();
                    combobox_exchange.SelectionChanged -= new SelectionChangedEventHandler(combobox_exchange_SelectionChanged);
                    combobox_exchange.Items.Clear();
                    combobox_group1.SelectionChanged -= new SelectionChangedEventHandler(combobox_group1_SelectionChanged);
                    combobox_group1.Items.Clear();
                    combobox_group2.SelectionChanged -= new SelectionChangedEventHandler(combobox_group2_SelectionChanged);
                    combobox_group2.Items.Clear();
                    combobox_group3.SelectionChanged -= new SelectionChangedEventHandler(combobox_group3_SelectionChanged);
                    combobox_group3.Items.Clear();
                    combobox_group4.SelectionChanged -= new SelectionChangedEventHandler(combobox_group4_SelectionChanged);
                    combobox_group4.Items.Clear();
                    Func.SystemLogger(Define.LogStatus.DEBUG_LOG, this, "CLEAR EXCHANGE " + SelectExchange);
                    UpdateGroupCombo();
                  }
                  catch (Exception ex1)
                  {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex1.Message + Environment.NewLine + ex1.StackTrace);
                  }
                }));
                break;
              default:
                break;
            }
            break;
          case 0x04: // DO-完成工作通知
            // An empty MsgString triggers the EXCHANGES query again. A completion named EXCHANGES
            // is followed by reading QuoteExgType.
            if (MsgString == "")
            {
              object rtnExgRawData = null;
              QuoteAPI.DoSomething(2, 0, "EXCHANGES", ref rtnExgRawData);
              Logger.Debug(this, "QuoteAPI query EXCHANGES");
            }
            else if (MsgString == "EXCHANGES")
            {
              // The ref object goes in holding the key name and comes back holding the value. A
              // null result leaves the previous QuoteExgType in place.
              object getExgRawData = "QuoteExgType";
              Logger.Debug(this, "QuoteAPI get EXCHANGES QuoteExgType");
              QuoteAPI.DoSomething(3, 0, "EXCHANGES", ref getExgRawData);
              if (getExgRawData != null)
              {
                QuoteExgType = getExgRawData.ToString();
                Logger.Debug(this, "EXCHANGES QuoteExgType=" + QuoteExgType);
                if (string.IsNullOrEmpty(QuoteExgType))
                {
                  QuoteExgType = "0";
                }
              }
            }
            break;
          default:
            break;
        }
      }
      catch (Exception ex)
      {
        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
      }
    }

    /// <summary>
    /// QuoteAPI 通知分類表有更新通知
    /// </summary>
    public void QuoteAPI_OnSymbolClassificationsUpdate()
    {
      Func.SystemLogger(Define.LogStatus.DEBUG_LOG, this, "[QuoteAPI_OnSymbolClassificationsUpdate]");

      // Runs on the dispatcher at Background priority. Every level is emptied with its handler
      // detached, bClassificationsUpdate is raised to open the gate, and UpdateGroupCombo restarts
      // the chain from the root using the saved codes.
      Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate ()
      {
        try
        {
          // With no default key, no root entry could pass the filter, so the refresh is skipped.
          if (DefaultKey != "")
          {
            combobox_root.SelectionChanged -= new SelectionChangedEventHandler(combobox_root_SelectionChanged);
            combobox_root.Items.Clear();
            combobox_exchange.SelectionChanged -= new SelectionChangedEventHandler(combobox_exchange_SelectionChanged);
            combobox_exchange.Items.Clear();
            combobox_group1.SelectionChanged -= new SelectionChangedEventHandler(combobox_group1_SelectionChanged);
            combobox_group1.Items.Clear();
            combobox_group2.SelectionChanged -= new SelectionChangedEventHandler(combobox_group2_SelectionChanged);
            combobox_group2.Items.Clear();
            combobox_group3.SelectionChanged -= new SelectionChangedEventHandler(combobox_group3_SelectionChanged);
            combobox_group3.Items.Clear();
            combobox_group4.SelectionChanged -= new SelectionChangedEventHandler(combobox_group4_SelectionChanged);
            combobox_group4.Items.Clear();

            Func.SystemLogger(Define.LogStatus.DEBUG_LOG, this, "TWFutureQuote = " + DefaultKey);
            bClassificationsUpdate = true;
            UpdateGroupCombo();
          }
        }
        catch (Exception ex1)
        {
          Func.SystemLogger(Define.LogStatus.ERROR, this, ex1.Message + Environment.NewLine + ex1.StackTrace);
        }
      }));
    }

    /// <summary>
    /// 根據combobox值得到連動合約分群表
    /// </summary>
    public void UpdateGroupCombo()
    {
      // Three gates apply: connected, connect result 1, and at least one classification update
      // received. If any one is missing, nothing is queried.
      if (!IsQuoteConnected || nRetQuoteAPIConnect != 1 || !bClassificationsUpdate)
        return;

      try
      {
        string p1 = "";
        string p2 = "";
        string p3 = "";
        string p4 = "";
        string p5 = "";
        string p34 = "";
        // Each level contributes the Tag of its selected item, or stays empty when it has no
        // selection. A selected Tag also refreshes the matching saved code.
        if (p1 == "" && combobox_root.SelectedIndex >= 0)
        {
          p1 = (combobox_root.SelectedItem as ComboBoxItem).Tag.ToString();
          SelectRoot = p1;
        }
        if (p2 == "" && combobox_exchange.SelectedIndex >= 0)
        {
          p2 = (combobox_exchange.SelectedItem as ComboBoxItem).Tag.ToString();
          SelectExchange = p2;
        }
        if (p3 == "" && combobox_group1.SelectedIndex >= 0)
        {
          p3 = (combobox_group1.SelectedItem as ComboBoxItem).Tag.ToString();
          SelectGroup1 = p3;
        }
        if (p4 == "" && combobox_group2.SelectedIndex >= 0)
        {
          p4 = (combobox_group2.SelectedItem as ComboBoxItem).Tag.ToString();
          SelectGroup2 = p4;
        }
        if (p5 == "" && combobox_group3.SelectedIndex >= 0)
        {
          p5 = (combobox_group3.SelectedItem as ComboBoxItem).Tag.ToString();
          SelectGroup3 = p5;
        }
        if (p34 == "" && combobox_group4.SelectedIndex >= 0)
        {
          p34 = (combobox_group4.SelectedItem as ComboBoxItem).Tag.ToString();
          SelectGroup4 = p34;
        }
        // Groups 3 and 4 share the fifth query argument. With group 3 "G3" and group 4 "G4" it
        // becomes "G3.G4"; otherwise it is group 3's code alone. The dot is how
        // GetSymbolClassification tells that group 4 is already chosen.
        string param5 = p5;
        if (p34.Length > 0)
        {
          param5 = p5 + "." + p34;
        }
        // Levels are read independently, but only the first empty argument decides which combo
        // GetSymbolClassification fills.
        GetSymbolClassification(p1, p2, p3, p4, param5);
      }
      catch (Exception ex)
      {
        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
      }
    }

    /// <summary>
    /// 取得下拉式選單之分類表相關回傳值
    /// </summary>
    /// <param name="param1"></param>
    /// <param name="param2"></param>
    /// <param name="param3"></param>
    /// <param name="param4"></param>
    /// <param name="param5"></param>
    private void GetSymbolClassification(string param1, string param2, string param3, string param4, string param5)
    {
      try
      {
        Func.SystemLogger(Define.LogStatus.DEBUG_LOG, this, "[GetSymbolClassification][" + m_hashCode + "] Call");

        if (IsQuoteConnected == false)
        {
          return;
        }

        Func.SystemLogger(Define.LogStatus.DEBUG_LOG, this, "[GetSymbolClassification] Begin");
        // The answer is handled either as a symbol list, recognised by its prefix, or as
        // '|'-separated "code,name" entries for the next level.
        string rtn = QuoteAPI.GetSymbolClassifications(param1, param2, param3, param4, param5);
        Func.SystemLogger(Define.LogStatus.DEBUG_LOG, this, string.Format("[GetSymbolClassification] {0},{1},{2},{3},{4} result={5}", param1, param2, param3, param4, param5, rtn));

        // A symbol-list answer ends the chain. The query arguments are copied to the main control,
        // with null becoming "", and the list is published only if it differs from the last one.
        if (rtn.StartsWith("TC.F.") || rtn.StartsWith("TC.F2."))
        {
          m_MainCtrl.m_strParam1 = (param1 == null || param1.Equals(string.Empty)) ? "" : param1;
          m_MainCtrl.m_strParam2 = (param2 == null || param2.Equals(string.Empty)) ? "" : param2;
          m_MainCtrl.m_strParam3 = (param3 == null || param3.Equals(string.Empty)) ? "" : param3;
          m_MainCtrl.m_strParam4 = (param4 == null || param4.Equals(string.Empty)) ? "" : param4;
          m_MainCtrl.m_strParam5 = (param5 == null || param5.Equals(string.Empty)) ? "" : param5;

          if (!m_strSymbolList.Equals(rtn))
          {
            if (!string.IsNullOrEmpty(m_strSymbolList))
            {
              Func.SystemLogger(Define.LogStatus.DEBUG_LOG, this, "[GetSymbolClassification][" + m_hashCode + "] 分類表有變更");
              Func.SystemLogger(Define.LogStatus.DEBUG_LOG, this, "[GetSymbolClassification][" + m_hashCode + "] 原本 " + m_strSymbolList);
              Func.SystemLogger(Define.LogStatus.DEBUG_LOG, this, "[GetSymbolClassification][" + m_hashCode + "] 新的 " + rtn);
              bChangeClass = true;
            }
            else
            {
              Func.SystemLogger(Define.LogStatus.DEBUG_LOG, this, "[GetSymbolClassification][" + m_hashCode + "] 第一次取分類表");
            }
            m_strSymbolList = rtn;

            // SetFutureData runs only for a changed list, so combo visibility is refreshed only
            // then.
            SetFutureData();
          }
          else
          {
            Func.SystemLogger(Define.LogStatus.DEBUG_LOG, this, "[GetSymbolClassification][" + m_hashCode + "] 分類表沒有變更");
          }
        }
        else if (param1 == "")
        {
          // Root level: entries are kept only if their code is in DefaultKey, so the combo index
          // can differ from the entry index and the return value of Add is used. For example,
          // DefaultKey "FUTURE" with the answer "OPTION,Opt|FUTURE,Fut" adds a single item at
          // index 0.
          combobox_root.Items.Clear();
          string[] user_parameters = DefaultKey.Split(',');  // 自訂關連動表格 "FUTURE,OPTION"
          List<string> selected_parameters = new List<string>();
          for (int i = 0; i < user_parameters.Length; i++)
          {
            selected_parameters.Add(user_parameters[i]);
          }
          string[] parameters = rtn.Split('|');
          int intSelectedIndex = -1;
          for (int i = 0; i < parameters.Length; i++)
          {
            ComboBoxItem item = new ComboBoxItem();
            if (selected_parameters.Contains(parameters[i].Split(',')[0]))
            {
              item.Tag = parameters[i].Split(',')[0];
              item.Content = parameters[i].Split(',')[1];
              int index = combobox_root.Items.Add(item);
              // The first entry matching the saved root code wins. With no match, the first item
              // is selected.
              if (intSelectedIndex < 0 && SelectRoot != "" && item.Tag.ToString() == SelectRoot)
              {
                intSelectedIndex = index;
              }
            }
          }
          // The items were just cleared, so setting the index moves it from -1 and raises
          // SelectionChanged. Re-attaching first lets that event fill the next level.
          combobox_root.SelectionChanged += new SelectionChangedEventHandler(combobox_root_SelectionChanged);
          if (combobox_root.Items.Count > 0)
          {
            if (intSelectedIndex >= 0)
            {
              combobox_root.SelectedIndex = intSelectedIndex;
            }
            else
            {
              combobox_root.SelectedIndex = 0;
            }
          }
        }
        else if (param2 == "")
        {
          // Exchange level: every entry is added, so the loop index equals the combo index.
          combobox_exchange.Items.Clear();
          string[] parameters = rtn.Split('|');
          int intSelectedIndex = -1;
          for (int i = 0; i < parameters.Length; i++)
          {
            ComboBoxItem item = new ComboBoxItem();
            item.Tag = parameters[i].Split(',')[0];
            // Each entry must be "code,name". An entry without a comma throws here; the outer
            // catch logs it, and the combo keeps what was added before, with its handler not
            // re-attached.
            item.Content = parameters[i].Split(',')[1];
            combobox_exchange.Items.Add(item);
            if (intSelectedIndex < 0 && SelectExchange != "" && item.Tag.ToString() == SelectExchange)
            {
              intSelectedIndex = i;
            }
          }
          combobox_exchange.SelectionChanged += new SelectionChangedEventHandler(combobox_exchange_SelectionChanged);
          if (combobox_exchange.Items.Count > 0)
          {
            if (intSelectedIndex >= 0)
            {
              combobox_exchange.SelectedIndex = intSelectedIndex;
            }
            else
            {
              combobox_exchange.SelectedIndex = 0;
            }
          }
        }
        else if (param3 == "")
        {
          // Group 1 level, filled and re-selected the same way as the exchange level.
          combobox_group1.Items.Clear();
          string[] parameters = rtn.Split('|');
          int intSelectedIndex = -1;
          for (int i = 0; i < parameters.Length; i++)
          {
            ComboBoxItem item = new ComboBoxItem();
            item.Tag = parameters[i].Split(',')[0];
            item.Content = parameters[i].Split(',')[1];
            combobox_group1.Items.Add(item);
            if (intSelectedIndex < 0 && SelectGroup1 != "" && item.Tag.ToString() == SelectGroup1)
            {
              intSelectedIndex = i;
            }
          }
          combobox_group1.SelectionChanged += new SelectionChangedEventHandler(combobox_group1_SelectionChanged);
          if (combobox_group1.Items.Count > 0)
          {
            if (intSelectedIndex >= 0)
            {
              combobox_group1.SelectedIndex = intSelectedIndex;
            }
            else
            {
              combobox_group1.SelectedIndex = 0;
            }
          }
        }
        else if (param4 == "")
        {
          // Group 2 level, filled and re-selected the same way as the exchange level.
          combobox_group2.Items.Clear();
          string[] parameters = rtn.Split('|');
          int intSelectedIndex = -1;
          for (int i = 0; i < parameters.Length; i++)
          {
            ComboBoxItem item = new ComboBoxItem();
            item.Tag = parameters[i].Split(',')[0];
            item.Content = parameters[i].Split(',')[1];
            combobox_group2.Items.Add(item);
            if (intSelectedIndex < 0 && SelectGroup2 != "" && item.Tag.ToString() == SelectGroup2)
            {
              intSelectedIndex = i;
            }
          }
          combobox_group2.SelectionChanged += new SelectionChangedEventHandler(combobox_group2_SelectionChanged);
          if (combobox_group2.Items.Count > 0)
          {
            if (intSelectedIndex >= 0)
            {
              combobox_group2.SelectedIndex = intSelectedIndex;
            }
            else
            {
              combobox_group2.SelectedIndex = 0;
            }
          }
        }
        else if (param5 == "")
        {
          // Group 3 level, reached when groups 1 and 2 are chosen but group 3 is not.
          combobox_group3.Items.Clear();
          string[] parameters = rtn.Split('|');
          int intSelectedIndex = -1;
          for (int i = 0; i < parameters.Length; i++)
          {
            ComboBoxItem item = new ComboBoxItem();
            item.Tag = parameters[i].Split(',')[0];
            item.Content = parameters[i].Split(',')[1];
            combobox_group3.Items.Add(item);
            if (intSelectedIndex < 0 && SelectGroup3 != "" && item.Tag.ToString() == SelectGroup3)
            {
              intSelectedIndex = i;
            }
          }
          combobox_group3.SelectionChanged += new SelectionChangedEventHandler(combobox_group3_SelectionChanged);
          if (combobox_group3.Items.Count > 0)
          {
            if (intSelectedIndex >= 0)
            {
              combobox_group3.SelectedIndex = intSelectedIndex;
            }
            else
            {
              combobox_group3.SelectedIndex = 0;
            }
          }
        }        
        else if (param5 != "" && !param5.Contains('.'))
        {
          #region combobox_group4
          // Reached when group 3 is chosen but group 4 is not. When param5 already holds a dot,
          // group 4 is chosen, and an answer that is not a symbol list matches no branch, so
          // nothing is filled.
          combobox_group4.Items.Clear();
          string[] parameters = rtn.Split('|');
          int intSelectedIndex = -1;
          for (int i = 0; i < parameters.Length; i++)
          {
            ComboBoxItem item = new ComboBoxItem();
            item.Tag = parameters[i].Split(',')[0];
            item.Content = parameters[i].Split(',')[1];
            combobox_group4.Items.Add(item);
            if (intSelectedIndex < 0 && SelectGroup4 != "" && item.Tag.ToString() == SelectGroup4)
            {
              intSelectedIndex = i;
            }
          }
          combobox_group4.SelectionChanged += new SelectionChangedEventHandler(combobox_group4_SelectionChanged);
          if (combobox_group4.Items.Count > 0)
          {
            if (intSelectedIndex >= 0)
            {
              combobox_group4.SelectedIndex = intSelectedIndex;
            }
            else
            {
              combobox_group4.SelectedIndex = 0;
            }
          }
          #endregion combobox_group4
        }
      }
      catch (Exception ex)
      {
        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
      }
    }

    /// <summary>
    /// Writes the six saved codes back into the main control's setting, in the form the Loaded
    /// handler reads, and sends it on. Nothing happens until the main control reports its setting
    /// as loaded.
    /// </summary>
    private void UpdateUserSetting(string from)
    {
      if (m_MainCtrl.IsUserSettingLoaded)
      {
        string[] ParaSetting = { SelectRoot, SelectExchange, SelectGroup1, SelectGroup2, SelectGroup3, SelectGroup4 };
        string mergeSet = String.Join(",", ParaSetting);
        // Ampersands in codes are replaced with the full-width ampersand before saving.
        mergeSet = mergeSet.Replace("&", "＆");

        // The tab index after the first ';' is kept, defaulting to "0" when the setting has none.
        string appendTabIndex = "0";
        string[] splitSetting = m_MainCtrl.m_UserSetting.Split(';');
        if (splitSetting.Length > 1)
        {
          appendTabIndex = splitSetting[1];
        }

        m_MainCtrl.m_UserSetting = mergeSet + ";" + appendTabIndex;
        Func.SystemLogger(Define.LogStatus.DEBUG_LOG, this, string.Format("[{0}][UpdateUserSetting] UserSetting = {1}", from, m_MainCtrl.m_UserSetting));
        Func.SendMessage(m_MainCtrl, Define.MessageType.SEND_DATATABLE, m_MainCtrl.m_UserSetting, "DockTrader_WriteUserSetting");
      }
    }

    /// <summary>
    /// 組合連動下拉式選單
    /// </summary>
    private void combobox_root_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        // Saved lower codes are cleared only if the exchange combo already held items, that is,
        // when an established root was changed. During the first fill that combo is empty, so
        // restored codes survive and steer the refill.
        if (combobox_exchange.Items.Count > 0)
        {
          SelectExchange = "";
          SelectGroup1 = "";
          SelectGroup2 = "";
          SelectGroup3 = "";
          SelectGroup4 = "";
        }
        // Lower levels are emptied with handlers detached so clearing does not re-enter this
        // cascade; UpdateGroupCombo then fills the exchange level.
        combobox_exchange.SelectionChanged -= new SelectionChangedEventHandler(combobox_exchange_SelectionChanged);
        combobox_exchange.Items.Clear();
        combobox_group1.SelectionChanged -= new SelectionChangedEventHandler(combobox_group1_SelectionChanged);
        combobox_group1.Items.Clear();
        combobox_group2.SelectionChanged -= new SelectionChangedEventHandler(combobox_group2_SelectionChanged);
        combobox_group2.Items.Clear();
        combobox_group3.SelectionChanged -= new SelectionChangedEventHandler(combobox_group3_SelectionChanged);
        combobox_group3.Items.Clear();
        combobox_group4.SelectionChanged -= new SelectionChangedEventHandler(combobox_group4_SelectionChanged);
        combobox_group4.Items.Clear();
        UpdateGroupCombo();
      }
      catch (Exception ex)
      {
        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
      }
    }

    private void combobox_exchange_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        // Same rule one level down: the group codes reset only when group 1 was already filled.
        if (combobox_group1.Items.Count > 0)
        {
          SelectGroup1 = "";
          SelectGroup2 = "";
          SelectGroup3 = "";
          SelectGroup4 = "";
        }
        combobox_group1.SelectionChanged -= new SelectionChangedEventHandler(combobox_group1_SelectionChanged);
        combobox_group1.Items.Clear();
        combobox_group2.SelectionChanged -= new SelectionChangedEventHandler(combobox_group2_SelectionChanged);
        combobox_group2.Items.Clear();
        combobox_group3.SelectionChanged -= new SelectionChangedEventHandler(combobox_group3_SelectionChanged);
        combobox_group3.Items.Clear();
        combobox_group4.SelectionChanged -= new SelectionChangedEventHandler(combobox_group4_SelectionChanged);
        combobox_group4.Items.Clear();
        UpdateGroupCombo();
      }
      catch (Exception ex)
      {
        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
      }
    }

    private void combobox_group1_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        if (combobox_group2.Items.Count > 0)
        {
          SelectGroup2 = "";
          SelectGroup3 = "";
          SelectGroup4 = "";
        }
        combobox_group2.SelectionChanged -= new SelectionChangedEventHandler(combobox_group2_SelectionChanged);
        combobox_group2.Items.Clear();
        combobox_group3.SelectionChanged -= new SelectionChangedEventHandler(combobox_group3_SelectionChanged);
        combobox_group3.Items.Clear();
        combobox_group4.SelectionChanged -= new SelectionChangedEventHandler(combobox_group4_SelectionChanged);
        combobox_group4.Items.Clear();
        // UpdateGroupCombo runs first, so the deeper levels are refilled and their codes settled
        // before the setting is written. Root and exchange changes reach the setting only through
        // these group handlers.
        UpdateGroupCombo();
        UpdateUserSetting("combobox_group1_SelectionChanged");
      }
      catch (Exception ex)
      {
        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
      }
    }

    private void combobox_group2_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        if (combobox_group3.Items.Count > 0)
        {
          SelectGroup3 = "";
          SelectGroup4 = "";
        }
        combobox_group3.SelectionChanged -= new SelectionChangedEventHandler(combobox_group3_SelectionChanged);
        combobox_group3.Items.Clear();
        combobox_group4.SelectionChanged -= new SelectionChangedEventHandler(combobox_group4_SelectionChanged);
        combobox_group4.Items.Clear();
        UpdateGroupCombo();
        UpdateUserSetting("combobox_group2_SelectionChanged");
      }
      catch (Exception ex)
      {
        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
      }
    }

    private void combobox_group3_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        if (combobox_group4.Items.Count > 0)
        {
          SelectGroup4 = "";
        }
        combobox_group4.SelectionChanged -= new SelectionChangedEventHandler(combobox_group4_SelectionChanged);
        combobox_group4.Items.Clear();
        UpdateGroupCombo();
        UpdateUserSetting("combobox_group3_SelectionChanged");
      }
      catch (Exception ex)
      {
        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
      }
    }

    private void combobox_group4_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        // The last level has nothing below it to clear. Re-querying with group 4 set passes the
        // dotted fifth argument.
        UpdateGroupCombo();
        UpdateUserSetting("combobox_group4_SelectionChanged");
      }
      catch (Exception ex)
      {
        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
      }
    }

    /// <summary>
    /// 設定連動表格到User_Setting
    /// </summary>
    private void SetFutureData()
    {
      // The root combo is shown only with two or more choices; the other levels show with any
      // item.
      if (combobox_root.Items.Count > 1)
      {
        combobox_root.Visibility = Visibility.Visible;
      }
      else
      {
        combobox_root.Visibility = Visibility.Hidden;
      }
      if (combobox_exchange.Items.Count > 0)
      {
        combobox_exchange.Visibility = Visibility.Visible;
      }
      else
      {
        combobox_exchange.Visibility = Visibility.Hidden;
      }
      if (combobox_group1.Items.Count > 0)
      {
        combobox_group1.Visibility = Visibility.Visible;
      }
      else
      {
        combobox_group1.Visibility = Visibility.Hidden;
      }
      if (combobox_group2.Items.Count > 0)
      {
        combobox_group2.Visibility = Visibility.Visible;
      }
      else
      {
        combobox_group2.Visibility = Visibility.Hidden;
      }
      if (combobox_group3.Items.Count > 0)
      {
        combobox_group3.Visibility = Visibility.Visible;
      }
      else
      {
        combobox_group3.Visibility = Visibility.Hidden;
      }
      if (combobox_group4.Items.Count > 0)
      {
        combobox_group4.Visibility = Visibility.Visible;
      }
      else
      {
        combobox_group4.Visibility = Visibility.Hidden;
      }

      // Hands the accepted symbol list to the main control.
      m_MainCtrl.SetSymbolList(m_strSymbolList);
      Func.SystemLogger(Define.LogStatus.DEBUG_LOG, this, "[SetFutureData] FutureSymbolList=" + m_strSymbolList);
    }

    public bool CheckHotGroup()
    {
      // Returns true when any group level's saved code is "HOT". The deepest level is checked
      // first, but the order does not change the result. Saved codes may be restored values not
      // yet shown in a combo.
      if(SelectGroup4 == "HOT")
      {
        return true;
      }
      else if(SelectGroup3 == "HOT")
      {
        return true;
      }
      else if (SelectGroup2 == "HOT")
      {
        return true;
      }
      else if (SelectGroup1 == "HOT")
      {
        return true;
      }
      return false;
    }

    private void btn_test_Click(object sender, RoutedEventArgs e)
    {
    }
  }
}
