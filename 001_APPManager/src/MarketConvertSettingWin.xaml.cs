/*
 * Holds per-symbol order settings for data binding and hosts the shared settings control in a
 * window that hides instead of closing. MarketSettingData raises PropertyChanged for each changed
 * value. Setting OrderType also refreshes OrderTypeIndex and reloads the default time in force,
 * tick switch and tick from MarketConvertSetting.dict_acc_setting_default["ALL"] for the row's
 * Symbol. The order types a row may show come from list_orderType, which is read live but raises
 * no notice, so SetOrderTypeVisibility must be called after it changes. MarketConvertSettingWin
 * puts MainContent.marketConvertSetting into its border and hides on close, on Escape and on the
 * close button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using I4Framework;
using static I4Framework.Define;

namespace APPManager
{
    /// <summary>
    /// One bindable row of settings for a symbol. The order types 100, 10, 11, 22, 23 and 101 each
    /// have an index and a visibility property here; any other type gets index -1.
    /// </summary>
    public class MarketSettingData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _Symbol = "";
        private string _Name = "";
        private int _OrderType = 0;
        private int _TimeInForce = 0;
        private int _EnableTick = 0;
        private int _Tick = 0;
        private bool _Enable = true;
        private Visibility _TimeInForceVisibility_1 = Visibility.Visible;
        private Visibility _TimeInForceVisibility_2 = Visibility.Visible;
        private Visibility _TimeInForceVisibility_3 = Visibility.Visible;
        /// <summary>
        /// When this is false, ChangeSettingByOrderType still updates the three time-in-force
        /// visibilities but leaves TimeInForce, EnableTick and Tick unchanged.
        /// </summary>
        public bool needChangeSettingByOrderType = true;
        /// <summary>
        /// Refers to the row itself from the constructor on, unless dataobj is reassigned.
        /// </summary>
        private object _dataobj;

        /// <summary>
        /// Order types offered for this row. The OrderTypeVisibility_* getters read it on every
        /// call, but changing the list raises no notice by itself.
        /// </summary>
        public List<int> list_orderType = new List<int>();

        /// <summary>
        /// Re-raises the six order-type visibility names so that bindings read list_orderType
        /// again. Call it after filling or changing that list.
        /// </summary>
        public void SetOrderTypeVisibility()
        {
            Notify("OrderTypeVisibility_100");
            Notify("OrderTypeVisibility_10");
            Notify("OrderTypeVisibility_11");
            Notify("OrderTypeVisibility_22");
            Notify("OrderTypeVisibility_23");
            Notify("OrderTypeVisibility_101");
        }

        public MarketSettingData(string symbol, string name)
        {
            _dataobj = this;
            _Symbol = symbol;
            _Name = name;
            // Rows start disabled when Common.IsTW is set, and enabled otherwise.
            if (Common.IsTW)
            {
                _Enable = false;
            }
        }

        /// <summary>
        /// Reads the "ALL" default string for this symbol. It splits on ',' outside brackets; the
        /// second field holds '+'-separated entries of the form
        /// "orderType:timeInForce:enableTick:tick". For example,
        /// with "X,10:2:1:5+11:1", OrderType 10 gives TimeInForce 2, EnableTick 1 and Tick 5, and
        /// OrderType 11 gives 1, 0 and 0. If the symbol has no entry, nothing changes.
        /// </summary>
        public void ChangeSettingByOrderType()
        {
            // Both the "ALL" group and this Symbol must be present. Otherwise nothing below runs,
            // and the visibilities and values keep their old state.
            if (MarketConvertSetting.dict_acc_setting_default.ContainsKey("ALL") && (MarketConvertSetting.dict_acc_setting_default["ALL"].ContainsKey(Symbol)))
            {
                // The lookahead stops a comma from splitting when a ']' appears after it before
                // any '['. A bracketed list such as "[2,3]" therefore stays in a single field.
                string[] arrTemp = Regex.Split(MarketConvertSetting.dict_acc_setting_default["ALL"][Symbol], @",(?![^\[\]]*\])");
                // These are the values applied when the field has no entry for the order type:
                // TimeInForce becomes -1, and EnableTick and Tick become 0.
                int index = -1;
                int timeInForce = -1;
                int enableTick = 0;
                int tick = 0;
                if (arrTemp.Length > 1)
                {
                    foreach (string str in arrTemp[1].Split('+'))
                    {
                        string[] arrTemp2 = str.Split(':');
                        // Only the first entry whose leading number equals OrderType is used; the
                        // break below ends the search.
                        if (arrTemp2.Length > 0 && int.TryParse(arrTemp2[0],out index) && index == OrderType)
                        {
                            // A bracketed second part lists the allowed time-in-force options.
                            // With "10:[2,3]:1:5" and OrderType 10, options 2 and 3 stay visible
                            // and 1 is collapsed. The first listed value, 2, becomes the default,
                            // and EnableTick and Tick become 1 and 5.
                            if (arrTemp2.Length > 1 && arrTemp2[1].StartsWith("["))
                            {
                                string[] arrTemp3 = arrTemp2[1].Replace("[", "").Replace("]", "").Split(',');
                                TimeInForceVisibility_1 = Visibility.Collapsed;
                                TimeInForceVisibility_2 = Visibility.Collapsed;
                                TimeInForceVisibility_3 = Visibility.Collapsed;
                                for(int i = 0; i < arrTemp3.Length; i++)
                                {
                                    string str1 = arrTemp3[i];
                                    if (i == 0)
                                    {
                                        // If the first item is not a number, timeInForce ends as 0
                                        // rather than -1, because int.TryParse writes 0 when it
                                        // fails.
                                        int.TryParse(str1,out timeInForce);
                                    }
                                    if (str1 == "1")
                                    {
                                        TimeInForceVisibility_1 = Visibility.Visible;
                                    }
                                    else if (str1 == "2")
                                    {
                                        TimeInForceVisibility_2 = Visibility.Visible;
                                    }
                                    else if (str1 == "3")
                                    {
                                        TimeInForceVisibility_3 = Visibility.Visible;
                                    }
                                }
                            }
                            else
                            {
                                // A plain number, or no second part at all, makes all three
                                // options visible again, undoing an earlier bracketed list.
                                TimeInForceVisibility_1 = Visibility.Visible;
                                TimeInForceVisibility_2 = Visibility.Visible;
                                TimeInForceVisibility_3 = Visibility.Visible;
                                if (arrTemp2.Length > 1)
                                {
                                    int.TryParse(arrTemp2[1], out timeInForce);
                                }
                            }
                            // A missing tick field keeps 0, and a field that fails to parse also
                            // ends as 0.
                            if (arrTemp2.Length > 2)
                            {
                                int.TryParse(arrTemp2[2], out enableTick);
                            }
                            if (arrTemp2.Length > 3)
                            {
                                int.TryParse(arrTemp2[3], out tick);
                            }
                            break;
                        }
                    }
                }
                if (needChangeSettingByOrderType)
                {
                    // Each setter notifies only when its value changes, and setting EnableTick
                    // also refreshes TickVisibility.
                    TimeInForce = timeInForce;
                    EnableTick = enableTick;
                    Tick = tick;
                }
            }
        }

        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        //RowTitle
        public string RowTitle
        {
            // Always reads as empty and ignores writes.
            get
            {
                return "";
            }
            set
            {
                return;
            }
        }
        //Symbol
        public string Symbol
        {
            get
            {
                return _Symbol;
            }
            set
            {
                if (_Symbol == value)
                    return;
                _Symbol = value;
                Notify("Symbol");
            }
        }

         //Name
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                if (_Name == value)
                    return;
                _Name = value;
                Notify("Name");
            }
        }

        //OrderType
        public int OrderType
        {
            get
            {
                return _OrderType;
            }
            set
            {
                if (_OrderType == value)
                    return;
                _OrderType = value;
                Notify("OrderType");
                Notify("OrderTypeIndex");
                // Runs after the notices, so listeners first see the new OrderType and then any
                // TimeInForce, EnableTick and Tick changes it causes.
                ChangeSettingByOrderType();
            }
        }

        /// <summary>
        /// Gives the position of OrderType in the fixed order 100, 10, 11, 22, 23, 101; for
        /// example, OrderType 22 gives 3, and an unknown type gives -1. The setter discards writes,
        /// so the index only follows OrderType.
        /// </summary>
        public int OrderTypeIndex
        {
            get
            {
                int i = -1;
                switch (OrderType)
                {
                    case 100:
                        i = 0;
                        break;
                    case 10:
                        i = 1;
                        break;
                    case 11:
                        i = 2;
                        break;
                    case 22:
                        i = 3;
                        break;
                    case 23:
                        i = 4;
                        break;
                    case 101:
                        i = 5;
                        break;
                    default:
                        break;
                }
                return i;
            }
            set
            {
                return;
            }
        }

        //TimeInForce
        public int TimeInForce
        {
            get
            {
                return _TimeInForce;
            }
            set
            {
                if (_TimeInForce == value)
                    return;
                _TimeInForce = value;
                Notify("TimeInForce");
            }
        }

        public int EnableTick
        {
            get
            {
                return _EnableTick;
            }
            set
            {
                if (_EnableTick == value)
                    return;
                _EnableTick = value;
                Notify("EnableTick");
                Notify("TickVisibility");
            }
        }

        public int Tick
        {
            get
            {
                return _Tick;
            }
            set
            {
                if (_Tick == value)
                    return;
                _Tick = value;
                Notify("Tick");
            }
        }

        public Visibility TickVisibility
        {
            get
            {
                // Returns Hidden rather than Collapsed, so the tick field keeps its layout space
                // when the tick is off. Any EnableTick value other than 1 also hides it.
                if (EnableTick == 1)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
            set
            {
                return;
            }
        }

        /// <summary>
        /// Visible only when 100 is in list_orderType. The five properties below do the same for
        /// 10, 11, 22, 23 and 101, and all six ignore writes.
        /// </summary>
        public Visibility OrderTypeVisibility_100
        {
            get
            {
                if (list_orderType.Contains(100))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            set
            {
                return;
            }
        }
        public Visibility OrderTypeVisibility_10
        {
            get
            {
                if (list_orderType.Contains(10))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            set
            {
                return;
            }
        }
        public Visibility OrderTypeVisibility_11
        {
            get
            {
                if (list_orderType.Contains(11))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            set
            {
                return;
            }
        }
        public Visibility OrderTypeVisibility_22
        {
            get
            {
                if (list_orderType.Contains(22))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            set
            {
                return;
            }
        }
        public Visibility OrderTypeVisibility_23
        {
            get
            {
                if (list_orderType.Contains(23))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            set
            {
                return;
            }
        }
        public Visibility OrderTypeVisibility_101
        {
            get
            {
                if (list_orderType.Contains(101))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            set
            {
                return;
            }
        }

        /// <summary>
        /// Changed by ChangeSettingByOrderType according to the bracketed list in the default
        /// string. Like the other two, it starts as Visible.
        /// </summary>
        public Visibility TimeInForceVisibility_1
        {
            get
            {
                return _TimeInForceVisibility_1;
            }
            set
            {
                if (_TimeInForceVisibility_1 == value)
                    return;
                _TimeInForceVisibility_1 = value;
                Notify("TimeInForceVisibility_1");
            }
        }

        public Visibility TimeInForceVisibility_2
        {
            get
            {
                return _TimeInForceVisibility_2;
            }
            set
            {
                if (_TimeInForceVisibility_2 == value)
                    return;
                _TimeInForceVisibility_2 = value;
                Notify("TimeInForceVisibility_2");
            }
        }

        public Visibility TimeInForceVisibility_3
        {
            get
            {
                return _TimeInForceVisibility_3;
            }
            set
            {
                if (_TimeInForceVisibility_3 == value)
                    return;
                _TimeInForceVisibility_3 = value;
                Notify("TimeInForceVisibility_3");
            }
        }

        //Enable
        public bool Enable
        {
            get
            {
                return _Enable;
            }
            set
            {
                if (_Enable == value)
                    return;
                _Enable = value;
                Notify("Enable");
            }
        }

        /// <summary>
        /// Unlike the other properties, assigning this raises no PropertyChanged and does not
        /// compare with the old value.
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

    }

    /// <summary>
    /// MarketConvertSettingWin.xaml 的互動邏輯
    /// </summary>
    public partial class MarketConvertSettingWin : Window
    {
        public MarketConvertSettingWin()
        {
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);

            // The main window's icon is copied only if that window has already loaded; otherwise
            // the icon from markup stays.
            if (Prop.MainWindow.IsLoaded == true)
            {
                this.Icon = Prop.MainWindow.Icon;
            }

            // Places the single shared settings control in this window. A WPF element can have
            // only one logical parent, so the control must not be attached anywhere else while
            // this window holds it.
            border.Child = MainContent.marketConvertSetting;

            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }

            // Called after the style change so that the handlers attach to the parts of the
            // current template. Parts that cannot be found yet are null and are skipped.
            this.OnApplyTemplate();
 
            this.Closing += new System.ComponentModel.CancelEventHandler(MarketConvertSettingWin_Closing);

            // When Common.IsTW is set, the window sizes its height to its content, but never below
            // 300.
            if (Common.IsTW)
            {
                this.MinHeight = 300;
                this.SizeToContent = System.Windows.SizeToContent.Height;
            }
        }

        private void MarketConvertSettingWin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close and hiding instead keeps this window and its hosted control
            // available to be shown again.
            this.Hide();
            e.Cancel = true;
        }

        public override void OnApplyTemplate()
        {
            Button btnClose = this.GetTemplateChild("PART_Close") as Button;
            if (btnClose != null)
            {
                btnClose.Click += new RoutedEventHandler(btn_close_Click);
            }

            Border bdrTitleBar = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdrTitleBar != null)
            {
                bdrTitleBar.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Hides the window rather than closing it, matching the Closing handler.
            this.Hide();
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Escape hides the window the same way the close button does.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Hide();
            }
        }

    }
}
