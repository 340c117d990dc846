/*
 * A row view model shared by the report grid and the single-row offset grid. Each property reads
 * and writes one GridData model. A property raises change notification only when its value really
 * changes. Update parses one comma-separated record into account, symbol and quantity, then splits
 * the symbol on dots to fill the display month, strike and call/put fields. A string indexer
 * reaches any public property by name through reflection, and SmartSorter uses it to compare rows
 * by column name.
 */
using System;
using TWOptionOffset.Models;
using TCoreAPI;
using ProductSelector2.ViewModel;
using System.Runtime.CompilerServices;
 
namespace TWOptionOffset.ViewModels
{
    public class GridDataViewModel : ViewModelBase
    {
        /// <summary>
        /// Every property getter and setter in this class reads or writes this model instance.
        /// </summary>
        private GridData m_objModel = new GridData();

       #region 動態綁定Dynamic Binding
        /// <summary>
        /// The lookup uses reflection by property name. A name that matches no public property
        /// makes GetProperty return null, so the get or set throws instead of returning null.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                return this.GetType().GetProperty(propertyName).GetValue(this, null);
            }
            set
            {
                this.GetType().GetProperty(propertyName).SetValue(this, value, null);
            }
        }
        #endregion

        #region Model變數設定
        /// <summary>
        /// 取得或設定，實際帳號(Account)。
        /// </summary>
        public string Account
        {
            get
            {
                return m_objModel.Account;
            }
            set
            {
                // Skipping equal values prevents a redundant PropertyChanged, so bound cells do
                // not refresh when Update writes the same text again. The other setters follow the
                // same pattern.
                if (m_objModel.Account == value) return;
                m_objModel.Account = value;
                OnPropertyChanged("Account");
            }
        }

        /// <summary>
        /// 取得或設定，成交代碼(Symbol)。
        /// </summary>
        public string Symbol
        {
            get
            {
                return m_objModel.Symbol;
            }
            set
            {
                if (m_objModel.Symbol == value) return;
                m_objModel.Symbol = value;
                OnPropertyChanged("Symbol");
            }
        }

        /// <summary>
        /// 取得或設定，委託可下數量(Qty)。
        /// </summary>
        public string Qty
        {
            get
            {
                return m_objModel.Qty;
            }
            set
            {
                if (m_objModel.Qty == value) return;
                m_objModel.Qty = value;
                OnPropertyChanged("Qty");
            }
        }

        /// <summary>
        /// 取得或設定，商品名稱(ShowSymbol)。
        /// </summary>
        public string ShowSymbol
        {
            get
            {
                return m_objModel.ShowSymbol;
            }
            set
            {
                if (m_objModel.ShowSymbol == value) return;
                m_objModel.ShowSymbol = value;
                OnPropertyChanged("ShowSymbol");
            }
        }

        /// <summary>
        /// 取得或設定，商品月份(ShowMonth)。
        /// </summary>
        public string ShowMonth
        {
            get
            {
                return m_objModel.ShowMonth;
            }
            set
            {
                if (m_objModel.ShowMonth == value) return;
                m_objModel.ShowMonth = value;
                OnPropertyChanged("ShowMonth");
            }
        }

        /// <summary>
        /// 取得或設定，商品履約價格(ShowPrice)。
        /// </summary>
        public string ShowPrice
        {
            get
            {
                return m_objModel.ShowPrice;
            }
            set
            {
                if (m_objModel.ShowPrice == value) return;
                m_objModel.ShowPrice = value;
                OnPropertyChanged("ShowPrice");
            }
        }

        /// <summary>
        /// 取得或設定，商品買賣權(ShowCallPut)。
        /// </summary>
        public string ShowCallPut
        {
            get
            {
                return m_objModel.ShowCallPut;
            }
            set
            {
                if (m_objModel.ShowCallPut == value) return;
                m_objModel.ShowCallPut = value;
                OnPropertyChanged("ShowCallPut");
            }
        }

        /// <summary>
        /// 取得或設定，商品留倉口數(ShowQty)。
        /// </summary>
        public string ShowQty
        {
            get
            {
                return m_objModel.ShowQty;
            }
            set
            {
                if (m_objModel.ShowQty == value) return;
                m_objModel.ShowQty = value;
                OnPropertyChanged("ShowQty");
            }
        }
        #endregion

        #region 更新DataGrid       
        /// <summary>
        /// These are the positions of each field in the comma-separated record that Update splits.
        /// </summary>
        public enum DATAINDEX
        {
            DATAINDEX_BRANCHID = 0,
            DATAINDEX_CUSTID = 1,
            DATAINDEX_SYMBOL = 2,
            DATAINDEX_QTY = 3,
        }

        public void Update(string strData)
        {
            try
            {
                // 資料格式：BID,ACNT,SYMBOL,QTY
                string[] strGridTradeData = strData.Split(',');

                // Branch and customer ids are joined with a hyphen, so "B1,C9,SYM,3" gives Account
                // "B1-C9". This matches the BrokerID + "-" + Account mask the view builds, and
                // Button_OK_Click depends on that when it compares accounts.
                Account = strGridTradeData[(int)DATAINDEX.DATAINDEX_BRANCHID] + "-" + strGridTradeData[(int)DATAINDEX.DATAINDEX_CUSTID];
                Symbol = strGridTradeData[(int)DATAINDEX.DATAINDEX_SYMBOL];
                Qty = strGridTradeData[(int)DATAINDEX.DATAINDEX_QTY];

                ShowSymbol = Util.GetSymbolName(Symbol);
                string[] strShowSymbol;
                // The symbol needs at least seven dot-separated parts, because parts 4, 6 and 5
                // become month, strike and call/put. For example, "p0.p1.p2.p3.M.C.K" gives
                // ShowMonth "M", ShowPrice "K" and ShowCallPut "C". A shorter symbol throws
                // IndexOutOfRangeException here.
                strShowSymbol = Symbol.Split('.');
                ShowMonth = strShowSymbol[4];
                ShowPrice = strShowSymbol[6];
                ShowCallPut = (strShowSymbol[5]);
                ShowQty = Qty;
            }
            catch (Exception ex)
            {
                // A short record or short symbol ends up here and is only logged. Properties
                // assigned before the failing index keep their new values, while later ones keep
                // their old values.
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        #region 寫LOG
        /// <summary>
        /// CallerMemberName fills strCaller with the calling method's name, so each log line shows
        /// which view model method wrote it.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            TWOptionOffsetModule.WriteLog(string.Format("[{0}][{1}]{2}", "TWOptionOffsetViewModel", strCaller, strMsg), this, bIsException);
        }
        #endregion
    }
}
