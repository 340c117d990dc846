/*
 * Holds the commission settings as properties that raise PropertyChanged for data binding. Each
 * setter follows the same path: it returns early if the value is unchanged, stores the new value,
 * raises PropertyChanged with the property's name, then calls SetToTCore on the static
 * CommissionSetting.self. As a result, every real change is pushed out at once, and changing three
 * properties in a row makes three SetToTCore calls. CommissionSetting.self must therefore be
 * assigned before any setter receives a new value. dataobj starts out pointing at the instance
 * itself.
 */
using System;
using System.ComponentModel;

namespace APPManager.SystemManager
{
    /// <summary>
    /// The defaults are false for each Enable flag and zero for each amount, including Amount,
    /// which has no initializer.
    /// </summary>
    public class CommissionSettingData : INotifyPropertyChanged
    {

        // 啟用下單手續費計算
        private bool _EnableRule = false;

        // 計算方式
        private int _Calcution = 0;

        // 手續費
        private decimal _Amount;

        // 啟用最低手續費
        private bool _EnableMin = false;

        // 最低手續費
        private decimal _Min = 0;

        // 啟用新倉輕減
        private bool _EnableSellOpenReduce = false;

        // 賣單新倉輕減
        private decimal _SellOpenReduce = 0;

        /// <summary>
        /// 啟用沖銷輕減
        /// </summary>
        private bool _EnableCoveredOpenReduce = false;

        /// <summary>
        /// 沖銷輕減
        /// </summary>
        private decimal _CoveredOpenReduce = 0;

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The string passed here must match the property name exactly, or bound controls will not
        /// refresh.
        /// </summary>
        protected void Notify(string propName)
        {
            // PropertyChanged is null while nothing has subscribed, so changes made before binding
            // raise no event.
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion

        #region Set

        //啟用下單手續費計算
        public Boolean EnableRule
        {
            get
            {
                return this._EnableRule;
            }
            set
            {
                // Assigning the current value, for example setting EnableRule to false on a new
                // instance, returns here, so neither the notification nor SetToTCore runs.
                if ((this._EnableRule == value))
                {
                    return;
                }
                this._EnableRule = value;
                this.Notify("EnableRule");
                // Listeners are notified before the settings are pushed, and this call throws if
                // CommissionSetting.self is still null.
                CommissionSetting.self.SetToTCore();
            }
        }

        // 計算方式
        public Int32 Calcution
        {
            get
            {
                return this._Calcution;
            }
            set
            {
                if ((this._Calcution == value))
                {
                    return;
                }
                this._Calcution = value;
                this.Notify("Calcution");
                // Any Int32 is stored here, since the setter does no range check.
                CommissionSetting.self.SetToTCore();
            }
        }

        // 手續費
        public Decimal Amount
        {
            get
            {
                return this._Amount;
            }
            set
            {
                // Decimal equality compares numeric value, so setting 1.00m when 1.0m is stored
                // counts as unchanged and keeps the old scale.
                if ((this._Amount == value))
                {
                    return;
                }
                this._Amount = value;
                this.Notify("Amount");
                CommissionSetting.self.SetToTCore();
            }
        }

        // 啟用最低手續費
        public Boolean EnableMin
        {
            get
            {
                return this._EnableMin;
            }
            set
            {
                if ((this._EnableMin == value))
                {
                    return;
                }
                this._EnableMin = value;
                this.Notify("EnableMin");
                CommissionSetting.self.SetToTCore();
            }
        }

        // 最低手續費
        public Decimal Min
        {
            get
            {
                return this._Min;
            }
            set
            {
                if ((this._Min == value))
                {
                    return;
                }
                this._Min = value;
                this.Notify("Min");
                // Min is stored independently of EnableMin and Amount, and no relation between
                // them is enforced here.
                CommissionSetting.self.SetToTCore();
            }
        }

        // 啟用新倉輕減
        public Boolean EnableSellOpenReduce
        {
            get
            {
                return this._EnableSellOpenReduce;
            }
            set
            {
                if ((this._EnableSellOpenReduce == value))
                {
                    return;
                }
                this._EnableSellOpenReduce = value;
                this.Notify("EnableSellOpenReduce");
                CommissionSetting.self.SetToTCore();
            }
        }

        // 賣單新倉輕減
        public Decimal SellOpenReduce
        {
            get
            {
                return this._SellOpenReduce;
            }
            set
            {
                if ((this._SellOpenReduce == value))
                {
                    return;
                }
                this._SellOpenReduce = value;
                this.Notify("SellOpenReduce");
                CommissionSetting.self.SetToTCore();
            }
        }

        // 啟用沖銷輕減
        public Boolean EnableCoveredOpenReduce
        {
            get
            {
                return this._EnableCoveredOpenReduce;
            }
            set
            {
                if ((this._EnableCoveredOpenReduce == value))
                {
                    return;
                }
                this._EnableCoveredOpenReduce = value;
                this.Notify("EnableCoveredOpenReduce");
                CommissionSetting.self.SetToTCore();
            }
        }

        // 沖銷輕減
        public Decimal CoveredOpenReduce
        {
            get
            {
                return this._CoveredOpenReduce;
            }
            set
            {
                if ((this._CoveredOpenReduce == value))
                {
                    return;
                }
                this._CoveredOpenReduce = value;
                this.Notify("CoveredOpenReduce");
                CommissionSetting.self.SetToTCore();
            }
        }
        #endregion

        // set dataobj
        private Object _dataobj = null;
        /// <summary>
        /// Unlike the settings properties, this setter raises no notification and does not call
        /// SetToTCore.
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
        public CommissionSettingData()
        {
            // Binding through dataobj reaches this same instance until dataobj is replaced.
            this._dataobj = this;
        }
    }
}
