/*
 * Holds the bindable display state of one price row: the price and its formatted text, foreground
 * and background brushes, four checked flags and four enabled flags for buy/sell call/put, two row
 * heights, end-date strings and four visibility values. The constructor reads the passed-in
 * UserControl1 once to pick the initial enabled flags. PriceString reads that control's mCommon
 * map and SetPRIADJ suffix on every get, so the control must stay reachable for the row's
 * lifetime. Setters other than those of RowTitle, PriceString and dataobj skip equal values and
 * otherwise raise PropertyChanged with their own property name through Notify.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Media;


namespace RenteTo
{
    public class PriceData : System.ComponentModel.INotifyPropertyChanged 
    {
        /// <summary>
        /// Kept from construction and consulted by PriceString on every read, so later changes to
        /// mCommon show up the next time the text is fetched.
        /// </summary>
        public UserControl1 globalUserControl;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
           if (this.PropertyChanged != null)
           {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
           }
        }
        private decimal _Price;
        private System.Windows.Media.SolidColorBrush _PriceFG;
        private System.Windows.Media.SolidColorBrush _PriceBG;
        private bool _CheckBuyCall;
        private bool _CheckBuyPut;
        private bool _CheckSellCall;
        private bool _CheckSellPut;
        private bool _EnableBuyCall;
        private bool _EnableBuyPut;
        private bool _EnableSellCall;
        private bool _EnableSellPut;
        
        private double _TechButtonHeight;
        private double _PriceHeight;
        

        private string _EndDate;
        private string _EndDateString;
        /// <summary>
        /// Number of decimal places PriceString puts in its "F" format, e.g. 2 turns 105.5 into
        /// "105.50".
        /// </summary>
        public int digit_len;

        /// <summary>
        /// All four visibility values begin Collapsed and change only through their setters.
        /// </summary>
        private System.Windows.Visibility _LowVisibility1 = System.Windows.Visibility.Collapsed;
        private System.Windows.Visibility _LowVisibility2 = System.Windows.Visibility.Collapsed;
        private System.Windows.Visibility _HighVisibility1 = System.Windows.Visibility.Collapsed;
        private System.Windows.Visibility _HighVisibility2 = System.Windows.Visibility.Collapsed;


        /// <summary>
        /// techbuttonheight seeds both the tech button height and the price height; they diverge
        /// only if one setter is called later.
        /// </summary>
        public PriceData(decimal price, double techbuttonheight, int digitLen, UserControl1 input)
        {
            // dataobj points to the row itself until something assigns it.
            _dataobj = this;
            globalUserControl = input;
            digit_len = digitLen;
            _Price = price;
            // Because of the "as" cast, a lookup result that is not a SolidColorBrush leaves the
            // brush field null.
            _PriceFG = I4Framework.Func.GetResource("RenteTo.Foreground", null) as SolidColorBrush;
            _PriceBG = I4Framework.Func.GetResource("RenteTo.DataGrid.Price.Background", null) as SolidColorBrush;

            // noDisableCheckBox takes priority: when it is true all four flags are enabled even if
            // scenarioType is 1. Only with it false and scenarioType equal to 1 do all four start
            // disabled; every other case enables them. Writing to the fields directly raises no
            // notifications during construction.
            if (this.globalUserControl.TQuoteControl.noDisableCheckBox)
            {
                
                this._EnableBuyCall = true;
                this._EnableBuyPut = true;
                this._EnableSellCall = true;
                this._EnableSellPut = true;
            }
            else if (this.globalUserControl.mCommon.scenarioType == 1)
            {
                this._EnableBuyCall = false;
                this._EnableBuyPut = false;
                this._EnableSellCall = false;
                this._EnableSellPut = false;
            }
            else
            {
                this._EnableBuyCall = true;
                this._EnableBuyPut = true;
                this._EnableSellCall = true;
                this._EnableSellPut = true;
            }
            
            _TechButtonHeight = techbuttonheight;
            _PriceHeight = techbuttonheight;
        }
        /// <summary>
        /// Always reads as an empty string, and assignments are discarded.
        /// </summary>
        public string RowTitle
        {
            get
            {
                return "";  
            }
            set
            {
            }
        }

        public decimal Price
        {
            get
            {
                return _Price;
            }
            set
            {
                // Decimal equality ignores trailing zeros, so assigning 1.50 when 1.5 is stored
                // counts as no change.
                if (_Price == value)
                {
                    return;
                }
                _Price = value;
                this.Notify("Price");
            }
        }

        /// <summary>
        /// Computed on each get and never raised through Notify, so a change to Price, digit_len or
        /// the map does not by itself tell a binding on this property to refresh.
        /// </summary>
        public string PriceString
        {
            get
            {
                // When the price is a key in strike_strikePrice_map, the mapped text is
                // reformatted to digit_len places and its SetPRIADJ suffix is kept. Otherwise the
                // raw Price is formatted.
                if (globalUserControl.mCommon.strike_strikePrice_map.ContainsKey(Price))
                {
                    string PADJ = "";
                    string PriceValue = globalUserControl.mCommon.strike_strikePrice_map[Price];
                    // PADJ is re-appended only when the mapped text ends with a non-empty
                    // SetPRIADJ. For example, suffix S with mapped text "12.5S" and digit_len 2
                    // gives "12.50S".
                    if (globalUserControl.mCommon.SetPRIADJ != "" && PriceValue.EndsWith(globalUserControl.mCommon.SetPRIADJ))
                    {
                        PADJ = globalUserControl.mCommon.SetPRIADJ;
                    }
                    // Replace strips every occurrence of SetPRIADJ, not only a trailing one,
                    // before parsing. If TryParse fails, PriceAP is 0, so the result becomes zero
                    // at digit_len places plus any suffix.
                    decimal PriceAP = 0;
                    if (globalUserControl.mCommon.SetPRIADJ != "")
                        decimal.TryParse(PriceValue.Replace(globalUserControl.mCommon.SetPRIADJ, ""), out PriceAP);
                    else
                        decimal.TryParse(PriceValue, out PriceAP);

                    // String.Format uses the current culture, so the decimal separator follows the
                    // UI thread's culture.
                    PriceValue = String.Format("{0:F" + digit_len + "}", PriceAP) + PADJ;

                    return PriceValue;
                }
                // Example: Price 105.5 with digit_len 3 and no map entry yields "105.500".
                return String.Format("{0:F" + digit_len + "}", Price);
            }
            set//set only for convert,do not delete it
            {
            }
        }

        public System.Windows.Media.SolidColorBrush PriceFG
        {
            get
            {
                return _PriceFG;
            }
            set
            {
                // Brushes are compared by reference, so a different brush instance with the same
                // colour still raises a notification.
                if (this._PriceFG == value)
                {
                    return;
                }
                this._PriceFG = value;
                this.Notify("PriceFG");
            }
        }

        public System.Windows.Media.SolidColorBrush PriceBG
        {
            get
            {
                return _PriceBG;
            }
            set
            {
                if (this._PriceBG == value)
                {
                    return;
                }
                this._PriceBG = value;
                this.Notify("PriceBG");
            }
        }

        /// <summary>
        /// Each Check flag is independent: setting one never changes the others or the matching
        /// Enable flag.
        /// </summary>
        public bool CheckBuyCall
        {
            get
            {
                return _CheckBuyCall;
            }
            set
            {
                if (_CheckBuyCall == value)
                {
                    return;
                }
                _CheckBuyCall = value;
                this.Notify("CheckBuyCall");
            }
        }

        public bool CheckBuyPut
        {
            get
            {
                return _CheckBuyPut;
            }
            set
            {
                if (_CheckBuyPut == value)
                {
                    return;
                }
                _CheckBuyPut = value;
                this.Notify("CheckBuyPut");
            }
        }

        public bool CheckSellCall
        {
            get
            {
                return _CheckSellCall;
            }
            set
            {
                if (_CheckSellCall == value)
                {
                    return;
                }
                _CheckSellCall = value;
                this.Notify("CheckSellCall");
            }
        }

        public bool CheckSellPut
        {
            get
            {
                return _CheckSellPut;
            }
            set
            {
                if (_CheckSellPut == value)
                {
                    return;
                }
                _CheckSellPut = value;
                this.Notify("CheckSellPut");
            }
        }

        /// <summary>
        /// The Enable flags are set in the constructor from the control's settings. After that,
        /// each one changes only through its own setter.
        /// </summary>
        public bool EnableBuyCall
        {
            get
            {
                return _EnableBuyCall;
            }
            set
            {
                if (_EnableBuyCall == value)
                {
                    return;
                }
                _EnableBuyCall = value;
                this.Notify("EnableBuyCall");
            }
        }

        public bool EnableBuyPut
        {
            get
            {
                return _EnableBuyPut;
            }
            set
            {
                if (_EnableBuyPut == value)
                {
                    return;
                }
                _EnableBuyPut = value;
                this.Notify("EnableBuyPut");
            }
        }

        public bool EnableSellCall
        {
            get
            {
                return _EnableSellCall;
            }
            set
            {
                if (_EnableSellCall == value)
                {
                    return;
                }
                _EnableSellCall = value;
                this.Notify("EnableSellCall");
            }
        }

        public bool EnableSellPut
        {
            get
            {
                return _EnableSellPut;
            }
            set
            {
                if (_EnableSellPut == value)
                {
                    return;
                }
                _EnableSellPut = value;
                this.Notify("EnableSellPut");
            }
        }
        
        public double TechButtonHeight
        {
            get
            {
                // The getter returns one less than the stored value, while the setter stores and
                // compares the raw value. Reading 19 from a stored 20 and writing it back stores
                // 19, so the next read gives 18.
                return _TechButtonHeight-1;
            }
            set
            {
                if (this._TechButtonHeight.Equals(value))
                {
                    return;
                }
                this._TechButtonHeight = value;
                this.Notify("TechButtonHeight");
            }
        }

        /// <summary>
        /// The getter adds tiered padding to the stored value: +8 up to 11, +9 up to 13, +10 up to
        /// 16, +11 up to 19, +12 up to 22, and +13 above that. For example, 15 reads as 25 and 20
        /// reads as 32.
        /// </summary>
        public double PriceHeight
        {
            get
            {
                if (_PriceHeight <= 11)
                    return this._PriceHeight + 2 + 6;
                else if (_PriceHeight <= 13)
                    return this._PriceHeight + 3 + 6;
                else if (_PriceHeight <= 16)
                    return this._PriceHeight + 4 + 6;
                else if (_PriceHeight <= 19)
                    return this._PriceHeight + 5 + 6;
                else if (_PriceHeight <= 22)
                    return this._PriceHeight + 6 + 6;
                else
                    return this._PriceHeight + 7 + 6;

            }
            set
            {
                // Compares and stores the unpadded value, so writing back a value read from the
                // getter grows the height by its padding each time.
                if (this._PriceHeight.Equals(value))
                {
                    return;
                }
                this._PriceHeight = value;
                this.Notify("PriceHeight");
            }
        }

        /// <summary>
        /// EndDate and EndDateString are separate values. Setting one does not update or notify the
        /// other.
        /// </summary>
        public string EndDate
        {
            get
            {
                return _EndDate;
            }
            set
            {
                if (_EndDate == value)
                {
                    return;
                }
                _EndDate = value;
                this.Notify("EndDate");
            }
        }
       
        public string EndDateString
        {
            get
            {
                return _EndDateString;
            }
            set
            {
                if (_EndDateString == value)
                {
                    return;
                }
                _EndDateString = value;
                this.Notify("EndDateString");
            }
        }

       
       
        /// <summary>
        /// The four visibility values change independently; no setter here derives one from another
        /// or from Price.
        /// </summary>
        public System.Windows.Visibility LowVisibility1
        {
            get
            {
                return _LowVisibility1;
            }
            set
            {
                if (_LowVisibility1 == value)
                {
                    return;
                }
                _LowVisibility1 = value;
                this.Notify("LowVisibility1");
            }
        }


        public System.Windows.Visibility LowVisibility2
        {
            get
            {
                return _LowVisibility2;
            }
            set
            {
                if (_LowVisibility2 == value)
                {
                    return;
                }
                _LowVisibility2 = value;
                this.Notify("LowVisibility2");
            }
        }

        public System.Windows.Visibility HighVisibility1
        {
            get
            {
                return _HighVisibility1;
            }
            set
            {
                if (_HighVisibility1 == value)
                {
                    return;
                }
                _HighVisibility1 = value;
                this.Notify("HighVisibility1");
            }
        }

        public System.Windows.Visibility HighVisibility2
        {
            get
            {
                return _HighVisibility2;
            }
            set
            {
                if (_HighVisibility2 == value)
                {
                    return;
                }
                _HighVisibility2 = value;
                this.Notify("HighVisibility2");
            }
        }

        #region dummy
        private object _dataobj;

        /// <summary>
        /// The setter neither checks for equality nor raises a notification, so bindings do not see
        /// reassignments.
        /// </summary>
        public object dataobj
        {
            get
            {
                return _dataobj;
            }
            set
            {
                _dataobj = value;
            }
        }

        #endregion


    }
}
