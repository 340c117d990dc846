/*
 * Drives the option netting panel. It connects to the trade core on a background thread, keeps the
 * core's accounts keyed by broker and account, and turns general query replies into grid rows,
 * overlay text and button states. Replies arrive on the core's thread, are filtered by the panel's
 * own index, and are handed to the UI thread. There, a netting query fills the report grid, and a
 * netting apply either shows an error dialog or starts a new search.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using TCoreAPI;
using TCTradeWrapperAPILib;
using ProductSelector2.ViewModel;
using TWOptionOffset.Views;

namespace TWOptionOffset.ViewModels
{
    /// <summary>
    /// View model of TWOptionOffsetView: both grids, the button and overlay states, and the trade
    /// connection. OptionNettingQuery and OptionNettingApply replies come back through
    /// OnGeneralQueryReturn tagged with m_intThreadID.
    /// </summary>
    public class TWOptionOffsetViewModel : ViewModelBase
    {
        /// <summary>
        /// Set by the view. The reply handlers use it for the dispatcher, both timeout timers,
        /// doSearch and the dialog owner, so while it is null every reply ends in a logged
        /// exception.
        /// </summary>
        public TWOptionOffsetView parent;
        /// <summary>
        /// Published only after the handlers are attached. It is null before the connection
        /// completes and after UnSetServiceEvents, and the account handler treats null as
        /// disconnected.
        /// </summary>
        public CTCTradeAPIEx TradeAPI = null;
        /// <summary>
        /// GeneralQuery index of this panel; replies with another index belong to other panels.
        /// </summary>
        public int m_intThreadID;
        /// <summary>
        /// Accounts of the core under "BrokerID-Account", the form DockTrader_SelectedAccount
        /// carries; replaced as a whole on each account update.
        /// </summary>
        public Dictionary<string, ADIAccount> m_dicAccount = new Dictionary<string, ADIAccount>();
        public ADIAccount m_NowAccount = null;

        /// <summary>
        /// Rows of the netting query reply, one per reply line; in this class they change only on
        /// the UI thread, through the dispatcher.
        /// </summary>
        public ObservableCollection<GridDataViewModel> listReportDataGrid { get; } = new ObservableCollection<GridDataViewModel>();
        public ObservableCollection<GridDataViewModel> listOffsetDataGrid { get; } = new ObservableCollection<GridDataViewModel>();

        /// <summary>
        /// Backing fields for the bound properties; each setter skips equal values and raises
        /// OnPropertyChanged under the property's name.
        /// </summary>
        private string m_strOrderQty = "0";
        private string m_strSearchTime;
        private string m_strSearchBorderText = "";
        private Visibility m_SearchBorderVisibility = Visibility.Collapsed;
        private bool m_bSearchButtonIsEnable = true;
        private bool m_bExcelButtonIsEnable = true;
        private bool m_bOKButtonIsEnable = true;
        private int m_nSystemFontSize = 13;

        public TWOptionOffsetViewModel()
        {
            // The object's hash code becomes the query index, which the reply handler compares
            // against; it stays fixed for the object's life.
            m_intThreadID = GetHashCode();
        }

        #region 綁定屬性
        public string OrderQty
        {
            get { return m_strOrderQty; }
            set { if (m_strOrderQty == value) return; m_strOrderQty = value; OnPropertyChanged("OrderQty"); }
        }

        public string SearchTime
        {
            get { return m_strSearchTime; }
            set { if (m_strSearchTime == value) return; m_strSearchTime = value; OnPropertyChanged("SearchTime"); }
        }

        public string SearchBorderText
        {
            get { return m_strSearchBorderText; }
            set { if (m_strSearchBorderText == value) return; m_strSearchBorderText = value; OnPropertyChanged("SearchBorderText"); }
        }

        public Visibility SearchBorderVisibility
        {
            get { return m_SearchBorderVisibility; }
            set { if (m_SearchBorderVisibility == value) return; m_SearchBorderVisibility = value; OnPropertyChanged("SearchBorderVisibility"); }
        }

        public bool SearchButtonIsEnable
        {
            get { return m_bSearchButtonIsEnable; }
            set { if (m_bSearchButtonIsEnable == value) return; m_bSearchButtonIsEnable = value; OnPropertyChanged("SearchButtonIsEnable"); }
        }

        public bool ExcelButtonIsEnable
        {
            get { return m_bExcelButtonIsEnable; }
            set { if (m_bExcelButtonIsEnable == value) return; m_bExcelButtonIsEnable = value; OnPropertyChanged("ExcelButtonIsEnable"); }
        }

        public bool OKButtonIsEnable
        {
            get { return m_bOKButtonIsEnable; }
            set { if (m_bOKButtonIsEnable == value) return; m_bOKButtonIsEnable = value; OnPropertyChanged("OKButtonIsEnable"); }
        }

        public int SystemFontSize
        {
            get { return m_nSystemFontSize; }
            set { if (m_nSystemFontSize == value) return; m_nSystemFontSize = value; OnPropertyChanged("SystemFontSize"); }
        }
        #endregion

        #region Trade API
        /// <summary>
        /// Connects on its own thread; TradeAPI stays null until the core accepts, and queries
        /// return without sending until then.
        /// </summary>
        public void SetServiceEvents()
        {
            try
            {
                if (TradeAPI == null)
                {
                    // Connecting runs on a new thread so the caller returns at once; any failure
                    // there is written to the log rather than thrown.
                    Thread t = new Thread(() =>
                    {
                        try
                        {
                            CTCTradeAPIEx api = Trade.GetConnection(null);
                            // A null connection ends the thread after logging; TradeAPI stays null
                            // and no handler is attached.
                            if (api == null)
                            {
                                WriteLog("TradeAPI == null");
                                return;
                            }
                            // Handlers are attached before TradeAPI is published, and TradeAPI is
                            // set before UpdateAccount1. Since the account handler ignores updates
                            // while TradeAPI is null, this order lets the account reply be
                            // handled.
                            api.OnAccountUpdate += TradeAPI_OnAccountUpdate;
                            api.OnGeneralQueryReturn += TradeAPI_OnGeneralQueryReturn;
                            TradeAPI = api;
                            api.UpdateAccount1((int)AdiGetData.ADI_GetAccount, 0, "");
                            // With the accounts in, the panel asks the host for the selected
                            // account, as the other account widgets do at load.
                            I4Framework.Func.SendMessage(parent, I4Framework.Define.MessageType.Request, null, "DockTrader_RequestSelectedAccount");
                        }
                        catch (Exception ex)
                        {
                            WriteLog(string.Format("{0}", ex), true);
                        }
                    });
                    t.Start();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        public void UnSetServiceEvents()
        {
            try
            {
                // The field is cleared before unhooking, so an account update arriving during
                // shutdown sees null and returns; the local copy keeps the connection for
                // detaching and Disconnect.
                CTCTradeAPIEx api = TradeAPI;
                TradeAPI = null;
                if (api != null)
                {
                    api.OnAccountUpdate -= TradeAPI_OnAccountUpdate;
                    api.OnGeneralQueryReturn -= TradeAPI_OnGeneralQueryReturn;
                    api.Disconnect();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void TradeAPI_OnAccountUpdate(int dataType, string AccMask, int itemCount)
        {
            try
            {
                // Handles only account-list updates; other data types, and updates after a
                // disconnect, are ignored.
                if (dataType != (int)AdiGetData.ADI_GetAccount || TradeAPI == null)
                    return;
                // A fresh dictionary is filled and then swapped in whole, so readers never see a
                // half-built map; if two records share a broker and account, the later one wins.
                Dictionary<string, ADIAccount> dicAccount = new Dictionary<string, ADIAccount>();
                for (int i = 0; i < itemCount; i++)
                {
                    ADIAccount account = new ADIAccount();
                    // A return of 1 marks a record as read; other records are skipped, so
                    // itemCount 3 with one failed read gives two entries.
                    if (TradeAPI.GetAccountData(dataType, i, "", account) == 1)
                    {
                        dicAccount[account.BrokerID + "-" + account.Account] = account;
                    }
                }
                m_dicAccount = dicAccount;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void TradeAPI_OnGeneralQueryReturn(int lIndex, string strQueryName, ref object varQueryResult)
        {
            try
            {
                // Every panel on the same core receives every reply; the index check drops replies
                // meant for other panels.
                if (lIndex != m_intThreadID)
                    return;
                // A null result becomes "", which both reply handlers treat as a non-error reply.
                string strResult = varQueryResult == null ? "" : varQueryResult.ToString();
                WriteLog(string.Format("QueryName = {0}, Result = {1}", strQueryName, strResult));
                // The grids and bound properties belong to the UI thread, so the work is queued to
                // the view's dispatcher; reply names other than the two netting queries are only
                // logged.
                parent.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (strQueryName == "OptionNettingQuery")
                        ShowQueryResult(strResult);
                    else if (strQueryName == "OptionNettingApply")
                        ShowApplyResult(strResult);
                }));
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Fills the report grid with one row per reply line ("BID,ACNT,SYMBOL,QTY"); an ERROR
        /// reply stays on the overlay instead.
        /// </summary>
        private void ShowQueryResult(string strResult)
        {
            try
            {
                // The search timeout is stopped first so it cannot fire for a reply that has
                // already arrived.
                parent.m_SearchTimeout.Stop();
                // The error test ignores case, so "Error: ..." and "ERROR..." both keep the
                // overlay up showing the reply text and add no rows.
                if (strResult.ToUpper().StartsWith("ERROR"))
                {
                    SearchBorderText = strResult;
                }
                else
                {
                    // Splitting on both CR and LF with empty entries removed turns "a\r\nb\r\n"
                    // into two rows, not four.
                    foreach (string strLine in strResult.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        GridDataViewModel data = new GridDataViewModel();
                        data.Update(strLine);
                        listReportDataGrid.Add(data);
                    }
                    SearchBorderVisibility = Visibility.Collapsed;
                }
                SearchButtonIsEnable = true;
                ExcelButtonIsEnable = true;
                OKButtonIsEnable = true;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// An ERROR reply is shown in a dialog; otherwise the positions are queried again, since
        /// the netting changed them.
        /// </summary>
        private void ShowApplyResult(string strResult)
        {
            try
            {
                // The order timeout is stopped before any dialog opens, since ShowDialog blocks
                // until the user closes it.
                parent.m_OrderTimeout.Stop();
                SearchButtonIsEnable = true;
                ExcelButtonIsEnable = true;
                OKButtonIsEnable = true;
                if (strResult.ToUpper().StartsWith("ERROR"))
                {
                    DialogWindow d1 = new DialogWindow(false)
                    {
                        Owner = Window.GetWindow(parent),
                        txtBlock1 = { Text = strResult },
                        Width = 350,
                        btn_no = { Visibility = Visibility.Hidden }
                    };
                    d1.ShowDialog();
                }
                else
                {
                    // A successful apply starts a fresh search, so the report grid shows the
                    // positions after netting.
                    parent.doSearch();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        #region 寫LOG
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            // Prefixes each message with the class and calling member, for example
            // "[TWOptionOffsetViewModel][ShowQueryResult]...", before passing it to the module
            // log.
            TWOptionOffsetModule.WriteLog(string.Format("[{0}][{1}]{2}", "TWOptionOffsetViewModel", strCaller, strMsg), this, bIsException);
        }
        #endregion
    }
}
