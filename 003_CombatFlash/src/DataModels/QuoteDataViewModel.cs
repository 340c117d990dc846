/*
 * Holds one row of a quote display as bindable state. That state covers symbol and prices as
 * strings plus a long price, buy and sell order text, integer colour codes, bid and ask bar
 * widths, and visibility flags for order marks. Each setter returns early when the new value
 * equals the stored one; otherwise it stores the value and raises PropertyChanged with the
 * property's name, so bound views refresh only on real changes. Font size is read from
 * CombatFlashView.m_fontSize when each instance is created. LayoutSave is a separate
 * ConfigJsonData record holding a symbol, a tag and a sync flag.
 */
using System.ComponentModel;
using System.Windows;

using CombatFlash.Views;

using Predefine.Domains.Infrastructure;
using Predefine.Domains.Infrastructure.ConfigData;

using Newtonsoft.Json;


namespace CombatFlash.DataModels
{
    #region model quote
    public class QuoteDataViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The string passed in must match the property name exactly, or a binding on that property
        /// never refreshes. With no subscribers the call does nothing.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }


        /// <summary>
        /// The constructor sets this to the instance itself, so a binding that goes through dataobj
        /// reaches this same row. Its setter stores without notifying.
        /// </summary>
        private object _dataobj;
        /// <summary>
        /// The getter always returns an empty string and the setter discards writes, so this
        /// property never changes and never notifies.
        /// </summary>
        public string RowTitle { get { return ""; } set { } }
        public object dataobj { get { return _dataobj; } set { _dataobj = value; } }

        /// <summary>
        /// The static font size is copied once per row at construction. Later changes to that
        /// static do not reach existing rows unless Font_Size is set on them.
        /// </summary>
        private double _Font_Size= CombatFlashView.m_fontSize;
        private System.Windows.FontWeight _Font_Weight = System.Windows.FontWeights.Normal;
        private string _Symbol;
        private long _PriceLong = 0;
        private string _Price;
        private string _Ask;
        private string _Bid;
        private string _Buy;
        private string _Sell;
        private string _BuyReport;
        private string _BuyType;
        private string _BuyID;
        private string _SellReport;
        private string _SellType;
        private string _SellID;
        /// <summary>
        /// The remaining colour-code fields not given an initializer here start at 0.
        /// </summary>
        private int _Color_OrderBack=42; //灰底淺色字
        private int _Color_Ask;
        private int _Color_Bid;
        /// <summary>
        /// Both OCO colour codes start at 102, while the OCO marks they colour start collapsed.
        /// </summary>
        private int _Color_AskOCO = 102; //金黃淺金色字
        private int _Color_BidOCO = 102;
        private Visibility _VisibilityOCOMarkBid= Visibility.Collapsed;  
        private Visibility _VisibilityOCOMarkAsk = Visibility.Collapsed; 
        private int _Color_TAsk;
        private int _Color_TBid;
        private int _Color_Price;
        private int _Color_Up;   // 漲是紅底 ,紅色字  +1 買
        private int _Color_Down; // 跌是綠底 ,綠色字 -1 賣
        private int _Color_Up2;  // 漲是紫底 ,紫色字 +2 SP
        private int _Color_Down2;// 跌是棕底紅色字 -2 SL

        private int _Color_OrderBackBid;
        /// <summary>
        /// Bid and ask bar widths start at 0*. They only change when something outside this class
        /// assigns them.
        /// </summary>
        private GridLength _WidthBid1 = new GridLength(0, GridUnitType.Star);
        private GridLength _WidthBid2 = new GridLength(0, GridUnitType.Star);

        private int _Color_OrderBackAsk;
        private GridLength _WidthAsk1 = new GridLength(0, GridUnitType.Star);
        private GridLength _WidthAsk2 = new GridLength(0, GridUnitType.Star);

        /// <summary>
        /// All order stacks and small titles start collapsed, so nothing shows until a setter makes
        /// them visible.
        /// </summary>
        private Visibility _VisibilityBuyStack=Visibility.Collapsed;
        private Visibility _VisibilitySellStack=Visibility.Collapsed;
        private Visibility _VisibilitySmTitleBuy=Visibility.Collapsed;
        private Visibility _VisibilitySlTitleBuy=Visibility.Collapsed;
        private Visibility _VisibilitySmTitleSell=Visibility.Collapsed;
        private Visibility _VisibilitySlTitleSell=Visibility.Collapsed;

        public double Font_Size
        {
            get { return _Font_Size; }
            set
            {
                // This compares truncated integer parts. Going from 13.2 to 13.8 is ignored and
                // the old 13.2 stays stored, while 13.8 to 14.1 is stored and notified. A stored
                // value keeps its fraction.
                if ((int)_Font_Size == (int)value) return;
                _Font_Size = value;
                Notify("Font_Size");
            }
        }

        public System.Windows.FontWeight Font_Weight
        {
            get { return _Font_Weight; }
            set
            {
                if (_Font_Weight == value) return;
                _Font_Weight = value;
                Notify("Font_Weight");
            }
        }

        /// <summary>
        /// Setting _dataobj here, not in its field initializer, is needed because a field
        /// initializer cannot refer to this.
        /// </summary>
        public QuoteDataViewModel()
        {
            _dataobj = this;
        }

        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                // String equality compares content, so assigning an equal string, or null over
                // null, raises nothing. The same holds for every string property here.
                if (_Symbol == value) return;
                _Symbol = value;
                Notify("Symbol");
            }
        }
        /// <summary>
        /// The numeric price and the Price text are independent fields; setting one does not update
        /// the other.
        /// </summary>
        public long PriceLong
        {
            get { return _PriceLong; }
            set
            {
                if (_PriceLong == value) return;
                _PriceLong = value;
                Notify("PriceLong");
            }
        }

        public string Price
        {
            get { return _Price; }
            set
            {
                if (_Price == value) return;
                _Price = value;
                Notify("Price");
            }
        }

        public string Ask
        {
            get { return _Ask; }
            set
            {
                if (_Ask == value) return;
                _Ask = value;
                Notify("Ask");
            }
        }
        public string Bid
        {
            get { return _Bid; }
            set
            {
                if (_Bid == value) return;
                _Bid = value;
                Notify("Bid");
            }
        }
        public string Buy
        {
            get { return _Buy; }
            set
            {
                if (_Buy == value) return;
                _Buy = value;
                Notify("Buy");
            }
        }

        public string Sell
        {
            get { return _Sell; }
            set
            {
                if (_Sell == value) return;
                _Sell = value;
                Notify("Sell");
            }
        }
        /// <summary>
        /// Report, type and ID for each side are separate properties. Updating all three raises
        /// three separate change events.
        /// </summary>
        public string BuyReport
        {
            get { return _BuyReport; }
            set
            {
                if (_BuyReport == value) return;
                _BuyReport = value;
                Notify("BuyReport");
            }
        }
        public string BuyType
        {
            get { return _BuyType; }
            set
            {
                if (_BuyType == value) return;
                _BuyType = value;
                Notify("BuyType");
            }
        }
        public string BuyID
        {
            get { return _BuyID; }
            set
            {
                if (_BuyID == value) return;
                _BuyID = value;
                Notify("BuyID");
            }
        }
        public string SellReport
        {
            get { return _SellReport; }
            set
            {
                if (_SellReport == value) return;
                _SellReport = value;
                Notify("SellReport");
            }
        }

        public string SellType
        {
            get { return _SellType; }
            set
            {
                if (_SellType == value) return;
                _SellType = value;
                Notify("SellType");
            }
        }

        public string SellID
        {
            get { return _SellID; }
            set
            {
                if (_SellID == value) return;
                _SellID = value;
                Notify("SellID");
            }
        }

        /// <summary>
        /// Colour properties hold integer codes, not brushes. This class never turns a code into a
        /// colour.
        /// </summary>
        public int Color_OrderBack
        {
            get { return _Color_OrderBack; }
            set
            {
                if (_Color_OrderBack == value) return;
                _Color_OrderBack = value;
                Notify("Color_OrderBack");
            }
        }

        public int Color_Ask
        {
            get { return _Color_Ask; }
            set
            {
                if (_Color_Ask == value) return;
                _Color_Ask = value;
                Notify("Color_Ask");
            }
        }

        public int Color_Bid
        {
            get { return _Color_Bid; }
            set
            {
                if (_Color_Bid == value) return;
                _Color_Bid = value;
                Notify("Color_Bid");
            }
        }
        /// <summary>
        /// OCO colours are kept apart from the plain Ask and Bid colour codes, and each notifies on
        /// its own.
        /// </summary>
        public int Color_AskOCO
        {
            get { return _Color_AskOCO; }
            set
            {
                if (_Color_AskOCO == value) return;
                _Color_AskOCO = value;
                Notify("Color_AskOCO");
            }
        }

        public int Color_BidOCO
        {
            get { return _Color_BidOCO; }
            set
            {
                if (_Color_BidOCO == value) return;
                _Color_BidOCO = value;
                Notify("Color_BidOCO");
            }
        }

        /// <summary>
        /// Visibility equality is by enum value, so switching between Hidden and Collapsed still
        /// counts as a change and notifies.
        /// </summary>
        public Visibility VisibilityOCOMarkBid
        {
            get { return _VisibilityOCOMarkBid; }
            set
            {
                if (_VisibilityOCOMarkBid == value) return;
                _VisibilityOCOMarkBid = value;
                Notify("VisibilityOCOMarkBid");
            }
        }

        public Visibility VisibilityOCOMarkAsk
        {
            get { return _VisibilityOCOMarkAsk; }
            set
            {
                if (_VisibilityOCOMarkAsk == value) return;
                _VisibilityOCOMarkAsk = value;
                Notify("VisibilityOCOMarkAsk");
            }
        }

        public int Color_TAsk
        {
            get { return _Color_TAsk; }
            set
            {
                if (_Color_TAsk == value) return;
                _Color_TAsk = value;
                Notify("Color_TAsk");
            }
        }

        public int Color_TBid
        {
            get { return _Color_TBid; }
            set
            {
                if (_Color_TBid == value) return;
                _Color_TBid = value;
                Notify("Color_TBid");
            }
        }


        /// <summary>
        /// Color_Price and the up/down codes below are independent; setting one never adjusts
        /// another.
        /// </summary>
        public int Color_Price
        {
            get { return _Color_Price; }
            set
            {
                if (_Color_Price == value) return;
                _Color_Price = value;
                Notify("Color_Price");
            }
        }

        public int Color_Up// 漲是紅底 ,紅色字  +1 買
        {
            get { return _Color_Up; }
            set
            {
                if (_Color_Up == value) return;
                _Color_Up = value;
                Notify("Color_Up");
            }
        }

        public int Color_Down// 跌是綠底 ,綠色字 -1 賣
        {
            get { return _Color_Down; }
            set
            {
                if (_Color_Down == value) return;
                _Color_Down = value;
                Notify("Color_Down");
            }
        }

        public int Color_Up2// 漲是紫底 ,紫色字 +2 SP
        {
            get { return _Color_Up2; }
            set
            {
                if (_Color_Up2 == value) return;
                _Color_Up2 = value;
                Notify("Color_Up2");
            }
        }

        public int Color_Down2// 跌是棕底 ,紅色字 -2 SL
        {
            get { return _Color_Down2; }
            set
            {
                if (_Color_Down2 == value) return;
                _Color_Down2 = value;
                Notify("Color_Down2");
            }
        }

        /// <summary>
        /// GridLength equality compares both number and unit, so 1 pixel and 1* count as different
        /// and notify, while two 0* values do not.
        /// </summary>
        public System.Windows.GridLength WidthBid1
        {
            get { return _WidthBid1; }
            set
            {
                if (_WidthBid1 == value) return;
                _WidthBid1 = value;
                Notify("WidthBid1");
            }
        }

        public System.Windows.GridLength WidthBid2
        {
            get { return _WidthBid2; }
            set
            {
                if (_WidthBid2 == value) return;
                _WidthBid2 = value;
                Notify("WidthBid2");
            }
        }

        public System.Windows.GridLength WidthAsk1
        {
            get { return _WidthAsk1; }
            set
            {
                if (_WidthAsk1 == value) return;
                _WidthAsk1 = value;
                Notify("WidthAsk1");
            }
        }

        public System.Windows.GridLength WidthAsk2
        {
            get { return _WidthAsk2; }
            set
            {
                if (_WidthAsk2 == value) return;
                _WidthAsk2 = value;
                Notify("WidthAsk2");
            }
        }

        /// <summary>
        /// These per-side background codes start at 0, unlike Color_OrderBack, which starts at 42.
        /// </summary>
        public int Color_OrderBackBid
        {
            get { return _Color_OrderBackBid; }
            set
            {
                if (_Color_OrderBackBid == value) return;
                _Color_OrderBackBid = value;
                Notify("Color_OrderBackBid");
            }
        }

        public int Color_OrderBackAsk
        {
            get { return _Color_OrderBackAsk; }
            set
            {
                if (_Color_OrderBackAsk == value) return;
                _Color_OrderBackAsk = value;
                Notify("Color_OrderBackAsk");
            }
        }

        /// <summary>
        /// The buy and sell stacks and their titles are set independently; nothing here keeps a
        /// title in step with its stack.
        /// </summary>
        public Visibility VisibilityBuyStack
        {
            get { return _VisibilityBuyStack; }
            set
            {
                if (_VisibilityBuyStack == value) return;
                _VisibilityBuyStack = value; 
                Notify("VisibilityBuyStack"); 
            }
        }

        public Visibility VisibilitySellStack
        {
            get { return _VisibilitySellStack; }
            set
            {
                if (_VisibilitySellStack == value) return;
                _VisibilitySellStack = value;
                Notify("VisibilitySellStack");
            }
        }

        public Visibility VisibilitySmTitleBuy
        {
            get { return _VisibilitySmTitleBuy; }
            set
            {
                if (_VisibilitySmTitleBuy == value) return;
                _VisibilitySmTitleBuy = value;
                Notify("VisibilitySmTitleBuy");
            }
        }

        public Visibility VisibilitySlTitleBuy
        {
            get { return _VisibilitySlTitleBuy; }
            set
            {
                if (_VisibilitySlTitleBuy == value) return;
                _VisibilitySlTitleBuy = value;
                Notify("VisibilitySlTitleBuy");
            }
        }

        public Visibility VisibilitySmTitleSell
        {
            get { return _VisibilitySmTitleSell; }
            set
            {
                if (_VisibilitySmTitleSell == value) return;
                _VisibilitySmTitleSell = value;
                Notify("VisibilitySmTitleSell");
            }
        }

        public Visibility VisibilitySlTitleSell
        {
            get { return _VisibilitySlTitleSell; }
            set
            {
                if (_VisibilitySlTitleSell == value) return;
                _VisibilitySlTitleSell = value;
                Notify("VisibilitySlTitleSell");
            }
        }
    }

    /// <summary>
    /// Adds three settable properties to ConfigJsonData and has no logic of its own.
    /// </summary>
    public class LayoutSave : ConfigJsonData
    {
        public string Symbol { get; set; }
        public string Tag { get; set; }
        /// <summary>
        /// SyncSymbol is a string, not a bool. An instance created without setting it holds "0".
        /// </summary>
        public string SyncSymbol { get; set; } = "0";
    } 

    #endregion model quote
}
