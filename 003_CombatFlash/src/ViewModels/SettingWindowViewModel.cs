/*
 * Backs a settings window with Prism bindable properties. These cover font size, confirmation and
 * display switches, stop/trailing/OCO/SP/SL/TS order parameters, position effects, two visibility
 * flags and five quick-quantity presets. Most setters skip equal values and otherwise call
 * SetProperty, which stores the value and raises PropertyChanged under the calling property's
 * name. The five quantity setters instead store first and then reset anything outside 1 to 999 to
 * that preset's default. The constructor does nothing, so every value starts at its field
 * initializer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CombatFlash.ViewModels;
using CombatFlash.Views;
using Prism.Mvvm;

namespace CombatFlash.ViewModels
{
    public class SettingWindowViewModel : BindableBase
    {
        /// <summary>
        /// This is a public field, not a property, so assigning it raises no change event. Nothing
        /// in this class reads or assigns it.
        /// </summary>
        public CombatFlash.Views.SettingWindowView view;
        double _FontSize = 13;
        public double FontSize
        {
            get { return _FontSize; }
            set
            {
                // SetProperty also compares with EqualityComparer<T>.Default and stays silent on
                // equal values. This check just returns a step earlier, and an equal value never
                // notifies either way.
                if (_FontSize == value)
                    return;
                SetProperty(ref _FontSize, value);
            }
        }

        bool _SaveToDefault;
        public bool SaveToDefault
        {
            get { return _SaveToDefault; }
            set
            {
                if (_SaveToDefault == value)
                    return;
                SetProperty(ref _SaveToDefault, value);
            }
        }

        /// <summary>
        /// Both confirmation prompts start enabled. Of the other switches, only EnableShowHighLow
        /// and EnableShowBidAskBar also start true; the rest start false.
        /// </summary>
        bool _EnableOrderConfirm = true;
        public bool EnableOrderConfirm
        {
            get { return _EnableOrderConfirm; }
            set
            {
                if (_EnableOrderConfirm == value)
                    return;
                SetProperty(ref _EnableOrderConfirm, value);
            }
        }

        bool _EnableClosePositionConfirm= true;
        public bool EnableClosePositionConfirm
        {
            get { return _EnableClosePositionConfirm; }
            set
            {
                if (_EnableClosePositionConfirm == value)
                    return;
                SetProperty(ref _EnableClosePositionConfirm, value);
            }
        }

        bool _EnableCloseAllPosition;
        public bool EnableCloseAllPosition
        {
            get { return _EnableCloseAllPosition; }
            set
            {
                if (_EnableCloseAllPosition == value)
                    return;
                SetProperty(ref _EnableCloseAllPosition, value);
            }
        }
        bool _EnableDoubleClickToOrder;
        public bool EnableDoubleClickToOrder
        {
            get { return _EnableDoubleClickToOrder; }
            set
            {
                if (_EnableDoubleClickToOrder == value)
                    return;
                SetProperty(ref _EnableDoubleClickToOrder, value);
            }
        }
        bool _EnableMouseMoveInLockPrice;
        public bool EnableMouseMoveInLockPrice
        {
            get { return _EnableMouseMoveInLockPrice; }
            set
            {
                if (_EnableMouseMoveInLockPrice == value)
                    return;
                SetProperty(ref _EnableMouseMoveInLockPrice, value);
            }
        }

        bool _EnableShowHighLow = true;
        public bool EnableShowHighLow
        {
            get { return _EnableShowHighLow; }
            set
            {
                if (_EnableShowHighLow == value)
                    return;
                SetProperty(ref _EnableShowHighLow, value);
            }
        }

        bool _EnableShowBidAskBar = true;
        public bool EnableShowBidAskBar
        {
            get { return _EnableShowBidAskBar; }
            set
            {
                if (_EnableShowBidAskBar == value)
                    return;
                SetProperty(ref _EnableShowBidAskBar, value);
            }
        }

        /// <summary>
        /// The type selectors are plain ints starting at 0. No range is enforced, so any int,
        /// negative ones included, is stored and notified.
        /// </summary>
        int _StopType;
        public int StopType
        {
            get { return _StopType; }
            set
            {
                if (_StopType == value)
                    return;
                SetProperty(ref _StopType, value);
            }
        }

        int _TrailingType;
        public int TrailingType
        {
            get { return _TrailingType; }
            set
            {
                if (_TrailingType == value)
                    return;
                SetProperty(ref _TrailingType, value);
            }
        }
        int _OCOType;
        public int OCOType
        {
            get { return _OCOType; }
            set
            {
                if (_OCOType == value)
                    return;
                SetProperty(ref _OCOType, value);
            }
        }
        /// <summary>
        /// Tick defaults are 1 for stop-limit, trailing and OCO, 10 for SP, SL and TS, and 1 for
        /// the SP/SL/TS limit offsets. None is range-checked, so zero or negative ticks are kept as
        /// given.
        /// </summary>
        int _StopLimitTick = 1;
        public int StopLimitTick
        {
            get { return _StopLimitTick; }
            set
            {
                if (_StopLimitTick == value)
                    return;
                SetProperty(ref _StopLimitTick, value);
            }
        }
        int _TrailingTick = 1;
        public int TrailingTick
        {
            get { return _TrailingTick; }
            set
            {
                if (_TrailingTick == value)
                    return;
                SetProperty(ref _TrailingTick, value);
            }
        }
        int _OCOTick = 1;
        public int OCOTick
        {
            get { return _OCOTick; }
            set
            {
                if (_OCOTick == value)
                    return;
                SetProperty(ref _OCOTick, value);
            }
        }
        int _SPType;
        public int SPType
        {
            get { return _SPType; }
            set
            {
                if (_SPType == value)
                    return;
                SetProperty(ref _SPType, value);
            }
        }
        int _SLType;
        public int SLType
        {
            get { return _SLType; }
            set
            {
                if (_SLType == value)
                    return;
                SetProperty(ref _SLType, value);
            }
        }
        int _TSType;
        public int TSType
        {
            get { return _TSType; }
            set
            {
                if (_TSType == value)
                    return;
                SetProperty(ref _TSType, value);
            }
        }
        int _SPTick = 10;
        public int SPTick
        {
            get { return _SPTick; }
            set
            {
                if (_SPTick == value)
                    return;
                SetProperty(ref _SPTick, value);
            }
        }
        int _SLTick = 10;
        public int SLTick
        {
            get { return _SLTick; }
            set
            {
                if (_SLTick == value)
                    return;
                SetProperty(ref _SLTick, value);
            }
        }
        int _TSTick = 10;
        public int TSTick
        {
            get { return _TSTick; }
            set
            {
                if (_TSTick == value)
                    return;
                SetProperty(ref _TSTick, value);
            }
        }
        int _SPLimitTick = 1;
        public int SPLimitTick
        {
            get { return _SPLimitTick; }
            set
            {
                if (_SPLimitTick == value)
                    return;
                SetProperty(ref _SPLimitTick, value);
            }
        }
        int _SLLimitTick = 1;
        public int SLLimitTick
        {
            get { return _SLLimitTick; }
            set
            {
                if (_SLLimitTick == value)
                    return;
                SetProperty(ref _SLLimitTick, value);
            }
        }
        int _TSLimitTick = 1;
        public int TSLimitTick
        {
            get { return _TSLimitTick; }
            set
            {
                if (_TSLimitTick == value)
                    return;
                SetProperty(ref _TSLimitTick, value);
            }
        }

        /// <summary>
        /// TSPriceType starts at 0 and TSAmount at 1, and neither is range-checked.
        /// </summary>
        int _TSPriceType ;
        public int TSPriceType
        {
            get { return _TSPriceType; }
            set
            {
                if (_TSPriceType == value)
                    return;
                SetProperty(ref _TSPriceType, value);
            }
        }

        int _TSAmount = 1;
        public int TSAmount
        {
            get { return _TSAmount; }
            set
            {
                if (_TSAmount == value)
                    return;
                SetProperty(ref _TSAmount, value);
            }
        }

        /// <summary>
        /// The in and out position effects both default to code 4 and accept any int.
        /// </summary>
        int _InPositionEffect = 4; //IB_IOC 
        public int InPositionEffect
        {
            get { return _InPositionEffect; }
            set
            {
                if (_InPositionEffect == value)
                    return;
                SetProperty(ref _InPositionEffect, value);
            }
        }

        int _OutPositionEffect = 4;//IB_IOC
        public int OutPositionEffect
        {
            get { return _OutPositionEffect; }
            set
            {
                if (_OutPositionEffect == value)
                    return;
                SetProperty(ref _OutPositionEffect, value);
            }
        }


        int _OCOCancelOrderOption = 1;  //1 obey common, 0 match stop, 2 all stop
        public int OCOCancelOrderOption
        {
            get { return _OCOCancelOrderOption; }
            set
            {
                if (_OCOCancelOrderOption == value)
                    return;
                SetProperty(ref _OCOCancelOrderOption, value);
            }
        }


        /// <summary>
        /// Neither visibility field has an initializer, so both start at default(Visibility), which
        /// is Visible, until something sets them.
        /// </summary>
        Visibility _VisibilityTS;
        public Visibility VisibilityTS
        {
            get { return _VisibilityTS; }
            set
            {
                if (_VisibilityTS == value)
                    return;
                SetProperty(ref _VisibilityTS, value);
            }
        }

        Visibility _VisibilitySaveToDefault;
        public Visibility VisibilitySaveToDefault
        {
            get { return _VisibilitySaveToDefault; }
            set
            {
                if (_VisibilitySaveToDefault == value)
                    return;
                SetProperty(ref _VisibilitySaveToDefault, value);
            }
        }

        int _Qty1 = 1;
        public int Qty1
        {
            get { return _Qty1; }
            set
            {
                // The incoming value is stored and notified before the range check. Setting 0 or
                // 1000 therefore stores it, raises PropertyChanged, then stores 1 and raises
                // again, so bound controls end up showing 1. A value already in 1..999 passes the
                // check and stays.
                SetProperty(ref _Qty1, value);
                if (_Qty1 <= 0 || _Qty1 > 999)
                    SetProperty(ref _Qty1, 1);
            }
        }

        int _Qty2 = 5;
        public int Qty2
        {
            get { return _Qty2; }
            set
            {
                // This is the same store-then-clamp pattern with fallback 5. For example, -3 is
                // stored briefly and then replaced by 5.
                SetProperty(ref _Qty2, value);
                if (_Qty2 <= 0 || _Qty2 > 999)
                    SetProperty(ref _Qty2, 5);
            }
        }

        int _Qty3 = 10;
        public int Qty3
        {
            get { return _Qty3; }
            set
            {
                // Fallback here is 10. For example, 1000 is stored, then replaced by 10.
                SetProperty(ref _Qty3, value);
                if (_Qty3 <= 0 || _Qty3 > 999)
                    SetProperty(ref _Qty3, 10);
            }
        }

        int _Qty4 = 50;
        public int Qty4
        {
            get { return _Qty4; }
            set
            {
                // Fallback here is 50. For example, 0 is stored, then replaced by 50.
                SetProperty(ref _Qty4, value);
                if (_Qty4 <= 0 || _Qty4 > 999)
                    SetProperty(ref _Qty4, 50);
            }
        }

        int _Qty5 = 100;
        public int Qty5
        {
            get { return _Qty5; }
            set
            {
                // Fallback here is 100. For example, 1500 is stored, then replaced by 100.
                SetProperty(ref _Qty5, value);
                if (_Qty5 <= 0 || _Qty5 > 999)
                    SetProperty(ref _Qty5, 100);
            }
        }
        public SettingWindowViewModel()
        { }
    }
}
