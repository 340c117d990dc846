/*
 * Holds one selectable symbol row for a strategy list, built from a SymbolInfoBase and exposing
 * the symbol, a display product, a name, and a quantity with its step. Every setter skips
 * unchanged values and raises PropertyChanged through Notify, except dataobj and RowTitle, which
 * raise nothing.
 */
using Puzzle.Predefine.Domains;
using System.ComponentModel;
using TCoreAPI;

namespace SymbolPicker.DataStruct
{

    public class StrategyItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        string _Symbol;
        string _Product;
        string _ProductName;
        /// <summary>
        /// Default order size and step. The constructor raises both to 100 for symbols that start
        /// with the prefix checked below.
        /// </summary>
        int _Qty = 1;
        int _QtyIncrement = 1;
        object _dataobj;
        public StrategyItem(SymbolInfoBase symbolInfo)
        {
            // dataobj starts out pointing at the item itself, so a binding on it reaches this row
            // until a caller replaces it.
            _dataobj = this;
            _Symbol = symbolInfo.Symbol;
            // The product column is derived from the symbol by Util.GetProductShowName2, not taken
            // from symbolInfo.
            _Product = Util.GetProductShowName2(_Symbol);
            _ProductName = symbolInfo.SymbolName;

            if (_Symbol.StartsWith("TC.S"))
            {
                _Qty = 100;
                _QtyIncrement = 100;
            }
        }
        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                if (_Symbol == value)
                    return;
                _Symbol = value;
                Notify("Symbol");
            }
        }

        public string Product
        {
            get { return _Product; }
            set
            {
                if (_Product == value)
                    return;
                _Product = value;
                Notify("Product");
            }
        }
        public string ProductName
        {
            get { return _ProductName; }
            set
            {
                if (_ProductName == value)
                    return;
                _ProductName = value;
                Notify("ProductName");
            }
        }
        public int Qty
        {
            get { return _Qty; }
            set
            {
                if (_Qty == value)
                    return;
                _Qty = value;
                // A zero quantity is replaced by the current step. For example, with QtyIncrement
                // 100, setting 0 stores 100. Negative values are kept as given.
                if (_Qty == 0)
                {
                    _Qty = QtyIncrement;
                }
                Notify("Qty");
            }
        }
        public int QtyIncrement
        {
            get { return _QtyIncrement; }
            set
            {
                if (_QtyIncrement == value)
                    return;
                _QtyIncrement = value;
                Notify("QtyIncrement");
            }
        }
        public object dataobj
        {
            get { return _dataobj; }
            set
            {
                _dataobj = value;
            }
        }

        public string RowTitle
        {
            // Always empty, and assignments are discarded.
            get { return ""; }
            set { }
        }
    }
}
