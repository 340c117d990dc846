/*
 * Routes framework messages, trade-API events and quote-API events into the alert-order control's
 * state. Framework messages carry symbol changes, account selection and docking-layout notices.
 * Most of them act only when their layout name matches m_sMyLayoutName, and visibility changes
 * pass through WidgetVisibleStatusQueue so that doStatus can apply only the latest one. Account
 * events run in two steps: raw accounts and groups are first collected into accountMap,
 * accountGroupMap and accountGroupDetail on the calling thread, then a dispatcher callback
 * rebuilds accountDataList and the combo selection on the UI thread. A classification walk over
 * the quote API fills the group and symbol lookup tables, and LoadGroupList then rebuilds
 * BaseGroup and both selectors from them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using I4Framework;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using TCoreAPI;

namespace TWAlertOrder
{
    public partial class TWAlertOrderControl
    {
        /// <summary>
        /// Chooses a branch from Group.ToString() and reads MsgData according to that group.
        /// Unknown groups fall through and do nothing. Any exception from a branch, including a
        /// null Group, is caught at the bottom and logged at ERROR level instead of reaching the
        /// framework.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                switch (Group.ToString())
                {
                    case "I4_ChangeSymbol": //從MarketCategory選契約
                        // The payload must be a TCoreAPI.DataObject whose StrParam equals this
                        // control's layout name. A symbol broadcast aimed at another docked layout
                        // is therefore ignored here.
                        TCoreAPI.DataObject oTransferObject = MsgData as TCoreAPI.DataObject;

                        if (oTransferObject == null || oTransferObject.StrParam != m_sMyLayoutName)
                            return;

                        string sTransferSymbol = oTransferObject.Symbol;
                        // A symbol containing '^' ends handling at once, so neither the selector
                        // nor the price boxes change.
                        if (sTransferSymbol.Contains('^'))
                        {
                            return;
                        }
                        // A ".HOT" symbol is swapped for the HotMonth reported by
                        // Util.GetInstrumentInfo, so the selector always receives that contract
                        // code and not the ".HOT" name.
                        if (sTransferSymbol.Contains(".HOT"))
                        {
                            sTransferSymbol = Util.GetInstrumentInfo(sTransferSymbol).HotMonth;
                        }

                        // The selector changes before the price fields are written. The price then
                        // overwrites whatever the selector change may have left in the text boxes.
                        FSelectorCtrl1.ChangeSymbol(sTransferSymbol);

                        // A non-empty Price fills the value boxes. An empty or null Price clears
                        // both boxes, so a stale price from the previous symbol is never kept.
                        if (!String.IsNullOrEmpty(oTransferObject.Price))
                        {
                            // When the fraction box is shown, the price is read as "whole
                            // numerator/denominator". For example, "105 12/32" puts "105" into
                            // TextBoxValue and "12" into the fraction box, and the denominator is
                            // dropped.
                            if (TextBoxValueFraction.IsVisible)
                            {
                                string strFraction = "0";

                                string[] arrayPrice = oTransferObject.Price.Split(' ');
                                // With no space, as in "105", the whole string becomes the value
                                // and the fraction defaults to "0". With a space but no slash, as
                                // in "105 12", the value is "105" and the fraction still stays
                                // "0".
                                if (arrayPrice.Length > 1)
                                {
                                    TextBoxValue.Text = arrayPrice[0];
                                    string[] arrayFraction = arrayPrice[1].Split('/');
                                    if (arrayFraction.Length > 1)
                                    {
                                        strFraction = arrayFraction[0];
                                    }

                                }
                                else
                                {
                                    TextBoxValue.Text = oTransferObject.Price;
                                }

                                TextBoxValueFraction.Text = strFraction;
                            }
                            else
                            {
                                // When the fraction box is hidden, the full price string goes into
                                // TextBoxValue unsplit, and the fraction box is left as it was.
                                TextBoxValue.Text = oTransferObject.Price;
                            }
                        }
                        else
                        {
                            TextBoxValue.Text = "";
                            TextBoxValueFraction.Text = "";
                        }

                        break;

                    case "DockTrader_SelectedAccount": //下單帳號選到契約單的帳號 
                        // Func.UnRegisterMessage is called for this group before the payload is
                        // used. The UI work below is only queued, so unregistering does not wait
                        // for it.
                        Func.UnRegisterMessage(this, "DockTrader_SelectedAccount");
                        // Combo work is marshalled to the dispatcher at Send priority because the
                        // message may arrive on a non-UI thread, and comboAccount may only be
                        // touched from the UI thread.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                                new ThreadStart(() =>
                                {

                                    // strDockAccount takes the payload only while the combo is
                                    // enabled. Otherwise the previously stored dock account is
                                    // compared below.
                                    if (comboAccount.IsEnabled)
                                    {
                                        strDockAccount = MsgData as String;
                                    }

                                    // Nothing changes unless the combo already has a selection and
                                    // items and that selection differs from the dock account. An
                                    // empty selection is left empty in this branch.
                                    if (comboAccount.SelectedItem != null && comboAccount.Items.Count > 0 && comboAccount.SelectedValue.ToString() != strDockAccount)
                                    {

                                        // Accounts are matched on "BrokerID-Account", the same key
                                        // shape used for accountMap. For example, broker "B1" and
                                        // account "123" match the payload "B1-123". The index
                                        // found in accountDataList is used directly as the combo
                                        // index, so the combo items must stay in the same order as
                                        // accountDataList.
                                        AccountData targetItem = accountDataList.FirstOrDefault(s => s.BrokerID + "-" + s.Account == strDockAccount);

                                        if (targetItem != null)
                                        {
                                            comboAccount.SelectedIndex = accountDataList.IndexOf(targetItem);
                                        }
                                        else
                                        {
                                            // An unknown dock account clears the selection rather
                                            // than leaving a different account selected.
                                            comboAccount.SelectedIndex = -1;
                                        }
                                    }

                                    return;
                                }));

                        break;
                    case "DockTrader_ChangeAccount"://下單員開啟可用帳號=>使用契約單的帳號
                        // This group is not unregistered, so every ChangeAccount message runs.
                        // Unlike SelectedAccount, it also picks an account when the combo has no
                        // selection yet.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                                new ThreadStart(() =>
                                {
                                    if (comboAccount.IsEnabled)
                                    {
                                        strDockAccount = MsgData as String;
                                    }

                                    // An empty combo is left untouched. With a selection, the
                                    // lookup runs only when the selected value differs from
                                    // strDockAccount. Without a selection, the lookup always runs.
                                    if (comboAccount.Items.Count > 0)
                                    {
                                        if (comboAccount.SelectedIndex != -1)
                                        {
                                            if (comboAccount.SelectedValue.ToString() != strDockAccount)
                                            {
                                                AccountData targetItem = accountDataList.FirstOrDefault(s => s.BrokerID + "-" + s.Account == strDockAccount);

                                                if (targetItem != null)
                                                {
                                                    comboAccount.SelectedIndex = accountDataList.IndexOf(targetItem);
                                                }
                                                else
                                                {
                                                    comboAccount.SelectedIndex = -1;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            AccountData targetItem = accountDataList.FirstOrDefault(s => s.BrokerID + "-" + s.Account == strDockAccount);

                                            if (targetItem != null)
                                            {
                                                comboAccount.SelectedIndex = accountDataList.IndexOf(targetItem);
                                            }
                                            else
                                            {
                                                comboAccount.SelectedIndex = -1;
                                            }
                                        }
                                    }

                                    return;
                                }));

                        break;
                    case "DockTrader_SetLayoutName": //設定視窗篩選器名稱
                        // The layout name is assigned at most once: only while it is still blank,
                        // only when the control has a parent, and only from a string payload.
                        if (String.IsNullOrWhiteSpace(m_sMyLayoutName) && this.Parent != null && MsgData != null && MsgData is string)
                        {
                            // The payload is "layoutName,hash". For example, "Layout1,12345" sets
                            // the name to "Layout1" only if 12345 equals this control's
                            // GetHashCode(), so several controls can share one broadcast. Any
                            // parts after the second one are ignored.
                            string[] strTmp = ((string)MsgData).Split(',');
                            if (strTmp.Length > 1)
                            {
                                if (strTmp[1] == this.GetHashCode().ToString())
                                {
                                    m_sMyLayoutName = strTmp[0];
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "DockTrader_SetLayoutName " + MsgData.ToString());
                                }
                            }
                        }

                        break;
                    case "DockTrader_Visible": //現出畫面要求更新畫面上的資料 (查詢處理也使用這個)
                        // A blank layout name is first looked up in the visual tree: parent Grid,
                        // then that grid's parent Control, then its Tag Grid, then that grid's Tag
                        // string. If the name is still blank after that, a
                        // DockTrader_GetLayoutName request is sent.
                        if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                        {
                            if (this.Parent is Grid parentGrid)
                            {
                                if (parentGrid.Parent is Control parentControl && parentControl.Tag is Grid parentControlTagGrid)
                                {
                                    string strTag = parentControlTagGrid.Tag as string;
                                    if (strTag != null)
                                        m_sMyLayoutName = strTag;
                                }
                            }

                            if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                            {
                                Func.SendMessage(this, I4Framework.Define.MessageType.DockTraderMsg, null, "DockTrader_GetLayoutName");
                            }
                        }

                        if (MsgData != null && MsgData is string)
                        {
                            string strLayoutName = MsgData as string;
                            // m_strVisibleLayout records the last layout reported visible,
                            // whichever layout it belongs to, before any filtering.
                            m_strVisibleLayout = strLayoutName;

                            // dictVisibleLayout acts as a set of visible layouts. A second Visible
                            // for a layout already in it is not queued again until an Invisible
                            // message removes that name. A blank name is never recorded and is
                            // never suppressed as a repeat.
                            bool bProcess = true;
                            if (!string.IsNullOrWhiteSpace(strLayoutName))
                            {
                                if (dictVisibleLayout.ContainsKey(strLayoutName))
                                {
                                    bProcess = false;
                                }
                                else
                                {
                                    dictVisibleLayout[strLayoutName] = strLayoutName;
                                }
                            }
                            // The visibility change is queued only once the control is loaded,
                            // while it has a parent, and only when the shown layout is this
                            // control's own layout.
                            if (isLoaded2 && this.Parent != null && strLayoutName == m_sMyLayoutName && bProcess)
                            {
                                // The status is queued first and the Widget_VisibleStatus worker
                                // is then created and started on first use, or resumed after that.
                                // doStatus drains this queue.
                                WidgetVisibleStatusQueue.Enqueue("Visible");
                                if (widget_VisibleStatus == null)
                                {
                                    widget_VisibleStatus = new Widget_VisibleStatus(this);
                                    widget_VisibleStatus.Start();
                                }
                                else
                                {
                                    widget_VisibleStatus.Resume();
                                }
                            }
                        }

                        break;
                    case "DockTrader_Invisible"://當畫面隱藏時 (新增處理也要用這個)
                        // This repeats the layout-name lookup from DockTrader_Visible, so a
                        // control that only ever receives Invisible messages can still learn its
                        // layout name.
                        if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                        {
                            if (this.Parent is Grid parentGrid)
                            {
                                if (parentGrid.Parent is Control parentControl && parentControl.Tag is Grid parentControlTagGrid)
                                {
                                    string strTag = parentControlTagGrid.Tag as string;
                                    if (strTag != null)
                                        m_sMyLayoutName = strTag;
                                }
                            }

                            if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                            {
                                Func.SendMessage(this, I4Framework.Define.MessageType.DockTraderMsg, null, "DockTrader_GetLayoutName");
                            }
                        }

                        if (MsgData != null && MsgData is string)
                        {
                            string strLayoutName = MsgData as string;

                            if (!string.IsNullOrWhiteSpace(strLayoutName))
                            {
                                // The name is removed without a membership check, so a later
                                // Visible for the same layout is processed again.
                                dictVisibleLayout.Remove(strLayoutName);
                            }

                            if (isLoaded2 && this.Parent != null && strLayoutName == m_sMyLayoutName)
                            {
                                // The exact text "InVisible" matters because doStatus compares
                                // against that spelling.
                                WidgetVisibleStatusQueue.Enqueue("InVisible");
                                if (widget_VisibleStatus == null)
                                {
                                    widget_VisibleStatus = new Widget_VisibleStatus(this);
                                    widget_VisibleStatus.Start();
                                }
                                else
                                {
                                    widget_VisibleStatus.Resume();
                                }
                            }
                        }

                        break;
                    case "DockTrader_PopupLayoutBegin": //(彈跳視窗)開始
                        if (MsgData != null && MsgData is string)
                        {
                            string strLayoutName = MsgData as string;
                            // IsPopup is set only for this control's own non-blank layout name. A
                            // popup of another layout leaves the flag alone.
                            if (!string.IsNullOrWhiteSpace(strLayoutName) && strLayoutName == m_sMyLayoutName)
                            {
                                IsPopup = true;
                            }
                        }

                        break;
                    case "DockTrader_PopupLayoutEnd": //(彈跳視窗)結束
                        if (MsgData != null && MsgData is string)
                        {
                            string strLayoutName = MsgData as string;
                            if (!string.IsNullOrWhiteSpace(strLayoutName) && strLayoutName == m_sMyLayoutName)
                            {
                                IsPopup = false;
                            }
                        }
                        break;
                    case "DockTrader_LayoutChanging": //改變畫面Layout，強迫取得一次Layout
                        // IsDockLayoutChanging is set and is not reset in this branch. Unlike the
                        // visibility branches, the tag lookup runs even if a name is already
                        // known, so a tag string overwrites the current layout name.
                        IsDockLayoutChanging = true;

                        if (this.Parent is Grid parentGrid2)
                        {
                            if (parentGrid2.Parent is Control parentControl && parentControl.Tag is Grid parentControlTagGrid)
                            {
                                string strTag = parentControlTagGrid.Tag as string;
                                if (strTag != null)
                                    m_sMyLayoutName = strTag;
                            }
                        }

                        // A DockTrader_GetLayoutName request is always sent here, even when the
                        // tag lookup above found a name.
                        Func.SendMessage(this, I4Framework.Define.MessageType.DockTraderMsg, null, "DockTrader_GetLayoutName");
                        break;
                }
            }
            catch (Exception ex)
            {
                // One catch covers every branch. A failure is logged and the message is dropped,
                // with no retry.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Its object parameter fits a timer or thread-pool callback. It empties the whole queue
        /// but keeps only the last status, so a burst such as Visible, InVisible, Visible collapses
        /// to "Visible".
        /// </summary>
        public void doStatus(object state)
        {
            try
            {
                string strService = null;

                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[" + this.GetHashCode().ToString() + "]" + string.Format("[doStatus] WidgetVisibleStatusQueue：{0}", WidgetVisibleStatusQueue.Count));
                if (WidgetVisibleStatusQueue.Count > 0)
                {
                    while (WidgetVisibleStatusQueue.TryDequeue(out var dequeuedItem))
                    {
                        strService = dequeuedItem;
                    }

                    // The one-second pause on the calling thread lets rapid docking changes
                    // settle. dictVisibleLayout is read after the pause, so a layout hidden during
                    // that second does not get a Visible update.
                    System.Threading.Thread.Sleep(1000);
                    // An action runs only when it changes m_bVisibleStatus and agrees with
                    // dictVisibleLayout for this control's layout. A repeated status, or one that
                    // conflicts with the current set, leaves everything as it is.
                    if (!m_bVisibleStatus && !string.IsNullOrWhiteSpace(strService) && strService.Equals("Visible") && dictVisibleLayout.ContainsKey(m_sMyLayoutName))
                    {
                        Widget_Visible();
                    }
                    else if (m_bVisibleStatus && !string.IsNullOrWhiteSpace(strService) && strService.Equals("InVisible") && !dictVisibleLayout.ContainsKey(m_sMyLayoutName))
                    {
                        Widget_InVisible();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Marks the control visible and, if alert reports were buffered while it was hidden and no
        /// update is running, starts or resumes the Widget_UpdateAlertReport worker. The worker is
        /// created on first use and resumed after that, in the same way as the visibility worker.
        /// </summary>
        public void Widget_Visible()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[" + this.GetHashCode().ToString() + "][DockTrader_Visible]");
                m_bVisibleStatus = true;
                //原來 Visible 是做的事
                if (!bAlertReportUpdating && listAlertReportDataBuffer.Count > 0)
                {
                    WidgetUpdateAlertReportQueue.Enqueue("Update");
                    if (widget_UpdateAlertReport == null)
                    {
                        widget_UpdateAlertReport = new Widget_UpdateAlertReport(this);
                        widget_UpdateAlertReport.Start();
                    }
                    else
                    {
                        widget_UpdateAlertReport.Resume();
                    }

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Only clears m_bVisibleStatus. Widget_Visible later uses the flag together with
        /// listAlertReportDataBuffer to decide whether a refresh is needed.
        /// </summary>
        public void Widget_InVisible()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[" + this.GetHashCode().ToString() + "][DockTrader_InVisible]");
                m_bVisibleStatus = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //取消連線
        private void TradeAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // Only MsgType 2 with MsgCode 0 clears state, and every other command message is
            // ignored. The clearing runs at ContextIdle priority on the UI thread, so it waits
            // until pending UI work is done.
            if (MsgType == 2 && MsgCode == 0)
            {
                this.Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        try
                        {
                            // The three account maps are cleared under the accountMap lock and the
                            // display list under its own lock. The report and alert dictionaries
                            // after them are cleared without a lock.
                            lock (accountMap)
                            {
                                accountMap.Clear();
                                accountGroupMap.Clear();
                                accountGroupDetail.Clear();
                            }
                            lock (accountDataList)
                            {
                                accountDataList.Clear();
                            }

                            //===== 交易下單的
                            dict_reportData.Clear();
                            dict_alertData.Clear();
                            dict_SaveData.Clear();
                            reportMap.Clear();
                            AlertReportDatas.Clear();
                            AlertReportTriggeredDatas.Clear();

                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
            }
        }


        /// <summary>
        /// dataType 1 carries individual accounts and dataType 31 carries account groups, and other
        /// types are ignored. In each case the API data is read on the calling thread, and the
        /// combo list is rebuilt in a later dispatcher callback.
        /// </summary>
        private void TradeAPI_OnAccountUpdate(int dataType, string AccMask, int itemCount)
        {
            if (dataType == 1)
            {
                try
                {
                    // accountMap is rebuilt from scratch, and only entries for which
                    // GetAccountData returns exactly 1 are kept.
                    accountMap.Clear();
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[TWAlertOrder][TradeAPI_OnAccountUpdate] itemCount=" + itemCount.ToString());
                    for (int i = 0; i < itemCount; i++)
                    {
                        TCTradeWrapperAPILib.ADIAccount objAccount = new TCTradeWrapperAPILib.ADIAccount();
                        int ret = TradeAPI.GetAccountData(dataType, i, "", objAccount);
                        if (ret == 1)
                        {
                            // MainAccount is taken from the LoginID of the first account read
                            // while MainAccount is still empty, and is not replaced by later
                            // updates here.
                            if (MainAccount == "")
                            {
                                //主帳號 (登入的帳號)
                                MainAccount = objAccount.LoginID;
                            }

                            accountMap[objAccount.BrokerID + "-" + objAccount.Account] = objAccount;

                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[TWAlertOrder][TradeAPI_OnAccountUpdate] account = " + objAccount.Account);
                        }
                    }

                    if (MainAccount != "")
                    {

                        // The alert file path is built from the main account. For example,
                        // MainAccount "A123" gives AppUsersRootPath + "AlertOrder_A123.ini".
                        AlertDataFilePath = Prop.AppUsersRootPath + "AlertOrder_" + MainAccount + ".ini";

                        if (NeedloadSaveAlertData == true)
                        {
                            // The flag is cleared before LoadAlertDataFile runs, so the saved
                            // alerts are loaded at most once even when account updates repeat or
                            // the load throws.
                            NeedloadSaveAlertData = false;
                            LoadAlertDataFile();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
                this.Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        try
                        {

                            // The loop iterates over a copy so that accountDataList can be changed
                            // safely inside it.
                            var accSourceList = accountDataList.ToList();
                            foreach (var accItem in accSourceList)
                            {
                                // Entries survive this pass only if their key is in
                                // accountGroupMap, so groups added by the dataType 31 pass remain.
                                // Individual accounts are removed and then re-added below if they
                                // still qualify.
                                if (!accountGroupMap.ContainsKey(accItem.BrokerID + "-" + accItem.Account))
                                {
                                    accountDataList.Remove(accItem);
                                }
                            }

                            foreach (var accNo in accountMap.Keys)
                            {
                                TCTradeWrapperAPILib.ADIAccount accData = accountMap[accNo];

                                //帳號狀態(有效) 
                                //帳號狀態(不可經紀)
                                //Status 帳號授權狀態
                                if (accData.Status == 2)
                                {
                                    string sCheck105 = accData.GetStringItem("Checks105");
                                    string sS105 = accData.GetStringItem("s105");  //确认签署文件
                                    //AccNeedCheckSignDoc 為 Y (同意末確認)則可下
                                    string sAccNeed = accData.GetStringItem("AccNeedCheckSignDoc");
                                    //AccEnableTouchOrder 為Y (同意有確認) 則下

                                    //新紀錄
                                    if (sCheck105 == "Y" && sS105 == "N")
                                    {
                                        //checks105,s105  暫時無開放交易功能
                                    }
                                    else if (sAccNeed == "Y" && accData.GetStringItem("AccEnableTouchOrder") != "Y")
                                    {
                                        //AccNeedCheckSignDoc 同意末確認 (無開放觸及單功能) 且 不同意有確認
                                    }
                                    else if (m_strTCSystemName == "CYVEMEX" || m_strTCSystemName == "CATHAYUAT")
                                    {
                                        if (accData.GetStringItem("Agreements") != "CLIENT_SMO")
                                        {
                                            //常規單帳號 要有 SMO 帳號 才可下 Alert
                                        }
                                        else
                                        {
                                            string strRegion = accData.GetStringItem("Region");
                                            AccountData newAccount = new AccountData(accData.Account, accData.AccountName, accData.BrokerID, accData.AccountType, strRegion, bShowRegion);
                                            accountDataList.Add(newAccount);
                                        }
                                    }
                                    else
                                    {
                                        // An account that passes every check is appended with its
                                        // Region, and bShowRegion decides whether that region is
                                        // shown.
                                        string strRegion = accData.GetStringItem("Region");
                                        AccountData newAccount = new AccountData(accData.Account, accData.AccountName, accData.BrokerID, accData.AccountType, strRegion, bShowRegion);
                                        accountDataList.Add(newAccount);
                                    }
                                }
                            }

                            //下下單員打開指定的交易帳號
                            if (strDockAccount != "")
                            {
                                if (accountMap.ContainsKey(strDockAccount))
                                {
                                    var targetDataMore = accountDataList.FirstOrDefault(p => p.BrokerID + "-" + p.Account == strDockAccount);

                                    if (targetDataMore != null)
                                    {
                                        // SelectedIndex is assigned only when it differs, so an
                                        // unchanged selection is not set again.
                                        if (comboAccount.SelectedIndex != accountDataList.IndexOf(targetDataMore))
                                        {
                                            comboAccount.SelectedIndex = accountDataList.IndexOf(targetDataMore);
                                        }
                                    }
                                    else
                                    {
                                        comboAccount.SelectedIndex = -1;
                                    }
                                }
                                else
                                {
                                    comboAccount.SelectedIndex = -1;
                                }
                            }
                            else
                            {
                                comboAccount.SelectedIndex = -1;
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
            }
            else if (dataType == 31)
            {
                // Both group maps are rebuilt from scratch. Here any positive return from
                // GetAccountData is accepted, while the dataType 1 path requires exactly 1.
                accountGroupMap.Clear();
                accountGroupDetail.Clear();

                for (int i = 0; i < itemCount; i++)
                {
                    TCTradeWrapperAPILib.ADIAccount objAccount = new TCTradeWrapperAPILib.ADIAccount();
                    int ret = TradeAPI.GetAccountData(dataType, i, "", objAccount);
                    if (ret > 0)
                    {
                        accountGroupMap[objAccount.BrokerID + "-" + objAccount.Account] = objAccount;
                        // dict_accountName uses Account followed by BrokerID with no separator.
                        // For example, "G01" and "B1" give "G01B1". This map is not cleared, so
                        // names from earlier updates remain.
                        dict_accountName[objAccount.Account + objAccount.BrokerID] = objAccount.AccountName;

                        //group 的 AccountGroup 裡面對應了實體帳號
                        if (string.IsNullOrEmpty(objAccount.Account) || string.IsNullOrEmpty(objAccount.BrokerID) || string.IsNullOrEmpty(objAccount.AccountType))
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[TWAlertOrder][TradeAPI_OnAccountUpdate] (Group) account is empty!!!");
                        }
                        else
                        {
                            // Each sub-account string is stored exactly as the API returns it. The
                            // UI pass later splits it on ':' into code and number.
                            int subAccntCnt = objAccount.GetSubAccountCount();
                            List<string> listSubAccount = new List<string>();
                            for (int subK = 0; subK < subAccntCnt; subK++)
                            {
                                string subAccn = objAccount.GetSubAccountData(subK);
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[TWAlertOrder][TradeAPI_OnAccountUpdate] (Group) Sub Account=" + subAccn);

                                listSubAccount.Add(subAccn);
                            }
                            accountGroupDetail[objAccount.BrokerID + "-" + objAccount.Account] = listSubAccount;
                        }
                    }
                }


                this.Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        try
                        {

                            var accSourceList = accountDataList.ToList();
                            foreach (var accItem in accSourceList)
                            {
                                // This pass removes entries whose key is not in accountMap, which
                                // keeps individual accounts from the dataType 1 pass and drops old
                                // group entries before they are re-added.
                                if (!accountMap.ContainsKey(accItem.BrokerID + "-" + accItem.Account))
                                {
                                    accountDataList.Remove(accItem);
                                }
                            }

                            //20250331 更新成組合的帳號列表
                            foreach (var accNo in accountGroupMap.Keys)
                            {
                                TCTradeWrapperAPILib.ADIAccount accData = accountGroupMap[accNo];

                                // One failing member is enough to hide the whole group: a 105
                                // signing flag, the sign-document and touch-order condition, or a
                                // missing SMO agreement on the two named systems.
                                bool bSetSign105 = false;
                                bool bSetShift = false;
                                bool bSetSMO = false;

                                string region = "";

                                //所有的 sub accounts
                                List<string> accountMemebers;
                                if (!accountGroupDetail.TryGetValue(accData.BrokerID + "-" + accData.Account, out accountMemebers))
                                {
                                    continue;
                                }
                                foreach (var account in accountMemebers)
                                {
                                    // A member string "B1:555" is looked up as "B1-555" in
                                    // accountMap. A string without ':' makes acntElems[1] throw,
                                    // and the catch below then ends the whole rebuild.
                                    string[] acntElems = account.Split(':');
                                    string acntCode = acntElems[0];
                                    string acntNo = acntElems[1];

                                    TCTradeWrapperAPILib.ADIAccount accInfo;
                                    // A member that is not in accountMap is skipped and does not
                                    // block the group. If no member is found, the group is still
                                    // added, with an empty region.
                                    if (accountMap.TryGetValue(acntCode + "-" + acntNo, out accInfo))
                                    {

                                        string sCheck105 = accInfo.GetStringItem("Checks105");
                                        string sS105 = accInfo.GetStringItem("s105");  //确认签署文件

                                        //AccNeedCheckSignDoc 為 Y (同意末確認)則可下
                                        //AccEnableTouchOrder 為Y (同意有確認) 則下

                                        //新紀錄
                                        if (sCheck105 == "Y" && sS105 == "N")
                                        {
                                            bSetSign105 = true;
                                            //checks105,s105  暫時無開放交易功能
                                        }
                                        else if (accInfo.GetStringItem("AccNeedCheckSignDoc") == "Y" && accInfo.GetStringItem("AccEnableTouchOrder") != "Y")
                                        {
                                            bSetShift = true;
                                            //AccNeedCheckSignDoc 同意末確認 (無開放觸及單功能) 且 不同意有確認
                                        }
                                        else if (m_strTCSystemName == "CYVEMEX" || m_strTCSystemName == "CATHAYUAT")
                                        {
                                            if (accInfo.GetStringItem("Agreements") != "CLIENT_SMO")
                                            {
                                                bSetSMO = true;
                                                //常規單帳號 要有 SMO 帳號 才可下 Alert
                                            }
                                        }

                                        // region is overwritten for each member found, so the
                                        // group shows the Region of the last member found in
                                        // accountMap. Member Status is not checked in this pass.
                                        region = accInfo.GetStringItem("Region");
                                    }
                                }

                                if (!bSetSign105 && !bSetShift && !bSetSMO)
                                {
                                    AccountData newAccount = new AccountData(accData.Account, accData.AccountName, accData.BrokerID, accData.AccountType, region, bShowRegion);
                                    accountDataList.Add(newAccount);
                                }

                            }

                            //下下單員打開指定的交易帳號
                            if (strDockAccount != "")
                            {
                                if (accountGroupMap.ContainsKey(strDockAccount))
                                {
                                    var targetDataMore = accountDataList.FirstOrDefault(p => p.BrokerID + "-" + p.Account == strDockAccount);

                                    if (targetDataMore != null)
                                    {
                                        if (comboAccount.SelectedIndex != accountDataList.IndexOf(targetDataMore))
                                        {
                                            comboAccount.SelectedIndex = accountDataList.IndexOf(targetDataMore);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
            }
        }

        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // Only MsgType 2 is examined. Code 0 starts a reconnect, and codes 1 to 4 and any
            // other code cause no action here.
            if (MsgType == 2)
            {
                switch (MsgCode)
                {
                    case 0: //連線中斷
                        if (QuoteAPI != null)
                        {
                            // The reconnect runs on a new thread so that Quote.Connect does not
                            // block the API callback. QuoteAPI is checked again inside the thread
                            // because it may have changed by the time the thread starts.
                            new Thread(() =>
                            {
                                try
                                {
                                    if (QuoteAPI != null)
                                    {
                                        Quote.Connect(QuoteAPI, 0);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                                }
                            }).Start();
                        }
                        break;
                    case 1: //連線完成
                    case 2: //登入成功
                    case 3: //商品檔已下載
                    case 4: //行情函示庫初始化完成
                        break;
                    default:
                        break;
                }
            }


            // Every quote command message, whatever its type, is also forwarded to both selectors
            // so they can react to connection changes themselves.
            FSelectorCtrl1.QuoteAPI_OnCommandMsg(MsgType, MsgCode, MsgString);
            FSelectorCtrl2.QuoteAPI_OnCommandMsg(MsgType, MsgCode, MsgString);

        }

        /// <summary>
        /// Rebuilds the symbol classification tree by calling GetSymbolClassifications with
        /// progressively deeper paths. Each reply is a set of '|'-separated records, each
        /// "code,name". The whole rebuild, including LoadGroupList, runs under the list_Group lock.
        /// </summary>
        private void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            lock (list_Group) //20240213 加鎖
            {
                try
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QuoteAPI_OnSymbolClassificationsUpdate]");
                    // All three lookup tables are emptied before the walk, so readers that take
                    // the list_Group lock never see a mix of old and new entries.
                    dict_GroupToSymbol.Clear();
                    dict_SymbolToGroup.Clear();
                    list_Group.Clear();
                    string[] temp1 = QuoteAPI.GetSymbolClassifications("", "", "", "", "").Split('|');
                    foreach (string str1 in temp1)
                    {
                        string[] data1 = str1.Split(',');
                        // Only top-level codes already present in dict_Classification are walked.
                        // For the four known tags, the display name is replaced by a localized
                        // resource string before it is stored.
                        if (dict_Classification.ContainsKey(data1[0]))
                        {
                            if (data1[0] == Func.GetResource("TWAlertOrder.QuoteTag0", null).ToString()) //國內
                            {
                                data1[1] = Func.GetResource("TWAlertOrder.QuoteContent0", null).ToString();
                            }
                            else if (data1[0] == Func.GetResource("TWAlertOrder.QuoteTag1", null).ToString()) //國外
                            {
                                data1[1] = Func.GetResource("TWAlertOrder.QuoteContent1", null).ToString();
                            }
                            else if (data1[0] == Func.GetResource("TWAlertOrder.QuoteTag2", null).ToString()) //國內選擇權
                            {
                                data1[1] = Func.GetResource("TWAlertOrder.QuoteContent2", null).ToString();
                            }
                            else if (data1[0] == Func.GetResource("TWAlertOrder.QuoteTag3", null).ToString()) //國外選擇權
                            {
                                data1[1] = Func.GetResource("TWAlertOrder.QuoteContent3", null).ToString();
                            }

                            dict_Classification[data1[0]] = data1[1];
                            string[] temp2 = QuoteAPI.GetSymbolClassifications(data1[0], "", "", "", "").Split('|');
                            foreach (string str2 in temp2)
                            {
                                string[] data2 = str2.Split(',');
                                string[] temp3 = QuoteAPI.GetSymbolClassifications(data1[0], data2[0], "", "", "").Split('|');

                                foreach (string strr3 in temp3)
                                {
                                    if (!string.IsNullOrWhiteSpace(strr3))
                                    {
                                        string[] data3 = strr3.Split(',');
                                        string filterCode = data3[0];
                                        string filterName = data3[1];

                                        // Third-level entries coded HOT or HOT2 are skipped, so
                                        // hot-month pseudo-categories never get their own group
                                        // key.
                                        if (filterCode == "HOT" || filterCode == "HOT2")
                                        {
                                            //30天跟15天的 不需要 大類.類別.種類 name 為商品代碼
                                            continue;
                                        }

                                        string[] temp4 = QuoteAPI.GetSymbolClassifications(data1[0], data2[0], data3[0], "", "").Split('|');
                                        foreach (string str4 in temp4)
                                        {
                                            string[] data4 = str4.Split(',');
                                            // A "TC.F." code at the fourth level is a symbol whose
                                            // group key is built from the first three level names.
                                            // For example, names A, B and C give "A.B.C".
                                            if (data4[0].StartsWith("TC.F.")) //商品代碼
                                            {
                                                string key = data1[1] + "." + data2[1] + "." + data3[1];
                                                List<string> list;
                                                // list_Group receives the key once for every symbol,
                                                // so a group with three symbols appears three times.
                                                // LoadGroupList passes every occurrence to
                                                // AddGroupList.
                                                list_Group.Add(key);

                                                if (!dict_GroupToSymbol.TryGetValue(key, out list))
                                                {
                                                    list = new List<string>();
                                                }
                                                // The list is stored before the symbol is appended,
                                                // so a new list and an existing one are handled in
                                                // the same way. dict_SymbolToGroup keeps the last
                                                // group written for a symbol.
                                                dict_GroupToSymbol[key] = list;
                                                dict_SymbolToGroup[data4[0]] = key;
                                                list.Add(data4[0]);
                                            }
                                            else if (!data4[0].StartsWith("TC.F2."))
                                            {
                                                string[] temp5 = QuoteAPI.GetSymbolClassifications(data1[0], data2[0], data3[0], data4[0], "").Split('|');
                                                foreach (string str5 in temp5)
                                                {
                                                    string[] data5 = str5.Split(',');
                                                    if (data5[0].StartsWith("TC.F.")) //商品代碼
                                                    {
                                                        // Below the third level, keys append level codes
                                                        // rather than names. For example, level code D under
                                                        // "A.B.C" gives "A.B.C.D".
                                                        string key = data1[1] + "." + data2[1] + "." + data3[1] + "." + data4[0];
                                                        List<string> list;
                                                        list_Group.Add(key);

                                                        if (!dict_GroupToSymbol.TryGetValue(key, out list))
                                                        {
                                                            list = new List<string>();
                                                        }
                                                        dict_GroupToSymbol[key] = list;
                                                        dict_SymbolToGroup[data5[0]] = key;
                                                        list.Add(data5[0]);
                                                    }
                                                    else if (!data5[0].StartsWith("TC.F2."))
                                                    {
                                                        string[] temp6 = QuoteAPI.GetSymbolClassifications(data1[0], data2[0], data3[0], data4[0], data5[0]).Split('|');
                                                        foreach (string str6 in temp6)
                                                        {
                                                            string[] data6 = str6.Split(',');

                                                            // At the sixth level, the symbols that are collected
                                                            // start with "TC.O." rather than "TC.F.".
                                                            if (data6[0].StartsWith("TC.O.")) //商品代碼
                                                            {
                                                                string key = data1[1] + "." + data2[1] + "." + data3[1] + "." + data4[0] + "." + data5[0];
                                                                List<string> list;
                                                                list_Group.Add(key);

                                                                if (!dict_GroupToSymbol.TryGetValue(key, out list))
                                                                {
                                                                    list = new List<string>();
                                                                }
                                                                dict_GroupToSymbol[key] = list;
                                                                dict_SymbolToGroup[data6[0]] = key;
                                                                list.Add(data6[0]);
                                                            }
                                                            else
                                                            {
                                                                // Codes that are not "TC.O." are walked one more
                                                                // level. The fifth path argument joins the fifth-
                                                                // and sixth-level codes with a dot, because the API
                                                                // call has only five slots.
                                                                string[] temp7 = QuoteAPI.GetSymbolClassifications(data1[0], data2[0], data3[0], data4[0], data5[0] + "." + data6[0]).Split('|');
                                                                foreach (string str7 in temp7)
                                                                {
                                                                    string[] data7 = str7.Split(',');
                                                                    if (data7[0].StartsWith("TC.O.")) //商品代碼
                                                                    {
                                                                        string key = data1[1] + "." + data2[1] + "." + data3[1] + "." + data4[0] + "." + data5[0] + "." + data6[0];
                                                                        List<string> list;
                                                                        list_Group.Add(key);

                                                                        if (!dict_GroupToSymbol.TryGetValue(key, out list))
                                                                        {
                                                                            list = new List<string>();
                                                                        }
                                                                        dict_GroupToSymbol[key] = list;
                                                                        dict_SymbolToGroup[data7[0]] = key;
                                                                        list.Add(data7[0]);
                                                                    }

                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                    // LoadGroupList is called while the list_Group lock is still held, so the list
                    // it reads cannot be cleared by another rebuild while it runs.
                    LoadGroupList();
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
        }
        //這是 i4對應到Tc8 的商品檔 (使用在 分類那邊但是平台 原則上都不使用)
        private void LoadGroupList()
        {
            // Reuses BaseGroup after clearing it, or creates it on first use. Then it adds every
            // entry of list_Group, with the key as both arguments, and finally resets both
            // selectors' combos so they read the new groups.
            try
            {
                if (null != BaseGroup)
                {
                    BaseGroup.ClearData();
                }
                else
                {
                    BaseGroup = new SymbolGroup();
                }

                for (int i = 0; i < list_Group.Count; i++)
                {
                    AddGroupList(BaseGroup, list_Group[i], list_Group[i]);
                }

                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[LoadGroupList] list_Group.Count=" + list_Group.Count);

                // The combos are reset only after every group has been added. A failure inside the
                // loop skips these resets, and the selectors keep their old contents.
                FSelectorCtrl1.ResetCombo();
                FSelectorCtrl2.ResetCombo();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


    }
}
