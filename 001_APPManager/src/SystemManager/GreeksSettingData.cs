/*
 * Holds one row of Greeks settings for data binding: product, month, Greeks ID and numeric
 * settings, each setter raising PropertyChanged through Notify. The *IsEnabled and *Visibility
 * properties are worked out on every read from GreeksID and from static state on
 * GreeksSettingWindow2 (optionType, bModel_Add_5_6_7, EnableGreeksSettingModel). Their setters
 * throw the value away. This class raises no change notice for them, so a binding sees a new
 * result only when it reads them again. Because that state is static, the same result applies to
 * every row at once.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;


namespace APPManager.SystemManager
{
    public class GreeksSettingData : INotifyPropertyChanged
    {
        /// <summary>
        /// The string fields start empty rather than null. The constructor overwrites all three
        /// with whatever it is given, which may be null.
        /// </summary>
        private string _Product = "";
        private string _Month = "";
        private string _GreeksID = "";
        private int _Model;
        private int _UnderlyingType;
        private int _AveragedVolatility;
        private int _VolatilityForCalculation;
        private double _InterestRate;
        private int _AutoRate;
        private int _UpdateFreq;
        /// <summary>
        /// Set by the constructor to the row itself and then read or written only through the
        /// dataobj property.
        /// </summary>
        private object _dataobj;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name and does nothing when no handler is attached.
        /// The name must match the property name exactly, or bound controls will not refresh.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        /// <summary>
        /// Always reads as an empty string and ignores writes, so a binding can target it without
        /// anything being stored.
        /// </summary>
        public string RowTitle { get { return ""; } set { } }
        public string GreeksID
        {
            get
            {
                return _GreeksID;
            }
            set
            {
                // Every setter notifies even when the new value equals the old one.
                _GreeksID = value;
                this.Notify("GreeksID");
            }
        }
        public string Product
        {
            get
            {
                return _Product;
            }
            set
            {
                _Product = value;
                this.Notify("Product");
            }
        }
        public string Month
        {
            get
            {
                return _Month;
            }
            set
            {
                _Month = value;
                this.Notify("Month");
            }
        }
        public int Model
        {
            get
            {
                return _Model;
            }
            set
            {
                _Model = value;
                this.Notify("Model");
            }
        }
        public int UnderlyingType
        {
            get
            {
                return _UnderlyingType;   
            }
            set
            {
                _UnderlyingType = value;
                this.Notify("UnderlyingType");
            }
        }
        public int AveragedVolatility
        {
            get
            {
                return _AveragedVolatility;
            }
            set
            {
                _AveragedVolatility = value;
                this.Notify("AveragedVolatility");
            }
        }
        public int VolatilityForCalculation
        {
            get
            {
                return _VolatilityForCalculation;
            }
            set
            {
                _VolatilityForCalculation = value;
                this.Notify("VolatilityForCalculation");
            }
        }
        public double InterestRate
        {
            get
            {
                return _InterestRate;
            }
            set
            {
                _InterestRate = value;
                this.Notify("InterestRate");
            }
        }
        public int AutoRate
        {
            get
            {
                return _AutoRate;
            }
            set
            {
                _AutoRate = value;
                this.Notify("AutoRate");
            }
        }
        public int UpdateFreq
        {
            get
            {
                return _UpdateFreq;
            }
            set
            {
                _UpdateFreq = value;
                this.Notify("UpdateFreq");
            }
        }
        public bool UnderlyingTypeIsEnabled
        {
            get
            {
                // A "DCoreGreeks" row is disabled here and in the other four *IsEnabled checks
                // below, whatever the window's state. This property alone also disables the field
                // for the Future option type.
                if (GreeksID == "DCoreGreeks")
                    return false;
                if (GreeksSettingWindow2.optionType == GreeksSettingWindow2.OptionType.Future)
                    return false;
                return true;
            }
            set {  }
        }
        public bool AveragedVolatilityIsEnabled
        {
            get
            {
                if (GreeksID == "DCoreGreeks")
                    return false;
                return true;
            }
            set { }
        }
        public bool VolatilityForCalculationIsEnabled
        {
            get
            {
                if (GreeksID == "DCoreGreeks")
                    return false;
                return true;
            }
            set { }
        }
        public bool RateIsEnabled
        {
            get
            {
                if (GreeksID == "DCoreGreeks")
                    return false;
                return true;
            }
            set { }
        }
        public bool FreqIsEnabled
        {
            get
            {
                if (GreeksID == "DCoreGreeks")
                    return false;
                return true;
            }
            set { }
        }
        /// <summary>
        /// All three checks must pass to enable the field. For example, bModel_Add_5_6_7 true,
        /// EnableGreeksSettingModel "1" and GreeksID "X" give true. Any EnableGreeksSettingModel
        /// other than "1", including null, gives false.
        /// </summary>
        public bool ModelIsEnabled
        {
            get
            {
                if (GreeksSettingWindow2.bModel_Add_5_6_7 == false)
                    return false;
                if (GreeksSettingWindow2.EnableGreeksSettingModel != "1")
                    return false;
                if (GreeksID == "DCoreGreeks")
                    return false;
                return true;
            }
            set { }
        }
        /// <summary>
        /// Shown only while the window's option type is Index and collapsed for every other type.
        /// </summary>
        public Visibility UnderlyingTypeItemVisibility
        {
            get
            {
                if (GreeksSettingWindow2.optionType == GreeksSettingWindow2.OptionType.Index)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
            set { }
        }
        /// <summary>
        /// Writes the backing fields directly, so constructing a row raises no PropertyChanged. The
        /// numeric settings stay at their defaults (0) until they are set.
        /// </summary>
        public GreeksSettingData(string month, string product, string greeksid)
        {
            dataobj = this;

            _Month = month;
            _Product = product;
            _GreeksID = greeksid;
        }

        /// <summary>
        /// CRR is visible exactly when BAW, BAS and JZ are collapsed, and the reverse. The single
        /// flag bModel_Add_5_6_7 switches between the two sets.
        /// </summary>
        public Visibility CRR_Visibility {
            get {
                if (GreeksSettingWindow2.bModel_Add_5_6_7 == true)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { }
        }

        public Visibility BAW_Visibility
        {
            get
            {
                if (GreeksSettingWindow2.bModel_Add_5_6_7 == true)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
            set { }
        }

        public Visibility BAS_Visibility
        {
            get
            {
                if (GreeksSettingWindow2.bModel_Add_5_6_7 == true)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
            set { }
        }

        public Visibility JZ_Visibility
        {
            get
            {
                if (GreeksSettingWindow2.bModel_Add_5_6_7 == true)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
            set { }
        }
        /// <summary>
        /// After construction this holds the row itself, so a binding can reach the whole instance
        /// through one property.
        /// </summary>
        public object dataobj { get { return _dataobj; } set { _dataobj = value; } }
    }
}
