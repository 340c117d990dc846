/*
 * Holds bindable data for an order screen, and each class raises PropertyChanged so that bound
 * views refresh. EditOrderData keeps one order's shown fields, and SOData keeps two flags. Their
 * setters store a value and notify only when it differs from the current one.
 * ColumnHeaderToolTipData instead builds tooltip text from resources on every read and ignores
 * writes.
 */
using System;
using System.ComponentModel;

namespace Order
{
    /// <summary>
    /// Each numeric code (_OrderType, _TimeInForce) has a paired text field. The class never
    /// derives one from the other, so callers must set both to keep them consistent.
    /// </summary>
    public class EditOrderData : INotifyPropertyChanged
    {
        // 顯示履約價格
        string _StrikePrice;

        // 顯示合約名稱
        string _Contract;

        // 顯示交易類別
        int _OrderType;
        /// <summary>
        /// This is the readable text for _OrderType and is set separately from it.
        /// </summary>
        string _OrderTypeString;

        // 顯示交易條件
        int _TimeInForce;
        string _TimeInForceString;

        // 顯示交易價格
        string _Price;

        // 顯示停損價格
        string _StopPrice;

        // 顯示交易數量
        int _Qty;


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name and does nothing when there are no
        /// subscribers. The name must match the property exactly, or bound views will not refresh.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }


        /// <summary>
        /// Each setter returns early on an equal value. Strings compare by content, so assigning
        /// the same text again, or null over null, raises no event.
        /// </summary>
        public string StrikePrice { get { return _StrikePrice; } set { if (_StrikePrice == value) return; _StrikePrice = value; Notify("StrikePrice"); } }
        public string Contract { get { return _Contract; } set { if (_Contract == value) return; _Contract = value; Notify("Contract"); } }
        /// <summary>
        /// Integer fields start at 0, so the first assignment of 0 is skipped and sends no
        /// notification.
        /// </summary>
        public int OrderType { get { return _OrderType; } set { if (_OrderType == value) return; _OrderType = value; Notify("OrderType"); } }
        public string OrderTypeString { get { return _OrderTypeString; } set { if (_OrderTypeString == value) return; _OrderTypeString = value; Notify("OrderTypeString"); } }
        public int TimeInForce { get { return _TimeInForce; } set { if (_TimeInForce == value) return; _TimeInForce = value; Notify("TimeInForce"); } }
        public string TimeInForceString { get { return _TimeInForceString; } set { if (_TimeInForceString == value) return; _TimeInForceString = value; Notify("TimeInForceString"); } }
        public string Price { get { return _Price; } set { if (_Price == value) return; _Price = value; Notify("Price"); } }
        public string StopPrice { get { return _StopPrice; } set { if (_StopPrice == value) return; _StopPrice = value; Notify("StopPrice"); } }
        public int Qty { get { return _Qty; } set { if (_Qty == value) return; _Qty = value; Notify("Qty"); } }
    }

    /// <summary>
    /// Holds two flags whose setters notify only on an actual change.
    /// </summary>
    public class SOData : INotifyPropertyChanged
    {
        bool _IsAnalysisAll;
        bool _EnableAnalysisAll;


        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }


        /// <summary>
        /// Sets both flags to false, which matches their default values.
        /// </summary>
        public SOData()
        {
            _IsAnalysisAll = false;
            _EnableAnalysisAll = false;
        }

        public bool IsAnalysisAll { get { return _IsAnalysisAll; } set { if (_IsAnalysisAll == value) return; _IsAnalysisAll = value; Notify("IsAnalysisAll"); } }
        public bool EnableAnalysisAll { get { return _EnableAnalysisAll; } set { if (_EnableAnalysisAll == value) return; _EnableAnalysisAll = value; Notify("EnableAnalysisAll"); } }
    }
    /// <summary>
    /// Never calls Notify, so bound views read each tooltip only when they first bind.
    /// </summary>
    public class ColumnHeaderToolTipData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Each getter fetches a resource string by key and turns the literal markers into control
        /// characters. For example, "A/nB/tC" becomes "A", a newline, then "B", a tab and "C". The
        /// setter is empty, so assignments are discarded, and every read fetches the text again.
        /// </summary>
        public string ToolTip1_S { get { return I4Framework.Func.GetResource("Margin.k141", "").ToString().Replace("/n", Environment.NewLine).Replace("/t", "\t"); } set {} }
        public string ToolTip1_FO { get { return I4Framework.Func.GetResource("Margin.k142", "").ToString().Replace("/n", Environment.NewLine).Replace("/t", "\t"); } set {} }
        public string ToolTip2 { get { return I4Framework.Func.GetResource("Margin.k211", "").ToString().Replace("/n", Environment.NewLine).Replace("/t", "\t"); } set {} }
        public string ToolTip3_S { get { return I4Framework.Func.GetResource("Margin.k351", "").ToString().Replace("/n", Environment.NewLine).Replace("/t", "\t"); } set {} }
        public string ToolTip3_FO { get { return I4Framework.Func.GetResource("Margin.k352", "").ToString().Replace("/n", Environment.NewLine).Replace("/t", "\t"); } set {} }
        public string ToolTip4 { get { return I4Framework.Func.GetResource("Margin.k121", "").ToString().Replace("/n", Environment.NewLine).Replace("/t", "\t"); } set {} }
        /// <summary>
        /// The _old and _new pairs use separate resource keys, and callers choose which one to
        /// bind.
        /// </summary>
        public string ToolTip5_old { get { return I4Framework.Func.GetResource("Margin.k271", "").ToString().Replace("/n", Environment.NewLine).Replace("/t", "\t"); } set {} }
        public string ToolTip5_new { get { return I4Framework.Func.GetResource("Margin.k272", "").ToString().Replace("/n", Environment.NewLine).Replace("/t", "\t"); } set {} }
        public string ToolTip6_old { get { return I4Framework.Func.GetResource("Margin.k371", "").ToString().Replace("/n", Environment.NewLine).Replace("/t", "\t"); } set {} }
        public string ToolTip6_new { get { return I4Framework.Func.GetResource("Margin.k372", "").ToString().Replace("/n", Environment.NewLine).Replace("/t", "\t"); } set {} }
    }
}
