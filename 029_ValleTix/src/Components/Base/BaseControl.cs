/*
 * Provides an abstract WPF canvas that chart indicator panels derive from, plus the binding
 * helpers and value converters their settings use. A derived panel gets its host object through
 * SetMainControl. After that, most properties forward to the host's scale, bar and data accessors,
 * keyed by TC_row. Drawing goes into a nested Tech_Canvas whose size is bound to this control, and
 * a size change queues a redraw on the dispatcher. The m_quoteData mutex guards TC_viewMax and
 * TC_viewMin in TC_ClearView and setDataLimit, and it wraps the queued redraw. The static and
 * instance Setting* factories wrap two-way bindings in ParamControl objects, either to a
 * BaseProperty or to a global setting key on the host.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;
using System.Threading;
using ValleTix.Controller;
using ValleTix.DrawLine;

namespace ValleTix.Components.Base
{
    /// <summary>
    /// Derived panels must implement TC_DrawTech and TC_SetTechData. SetMainControl has to run
    /// before most members are used, because many of them dereference TC_mainCtrl without a null
    /// check.
    /// </summary>
    public abstract class BaseControl : Canvas, TechInterface
    {
        #region property
        public BaseProperty<bool> isShowPriceTag;
        protected int m_DrawLineType = -100;

        public bool isOrderDrag;
        public bool isDragging;
        public bool isFoundation = true;
        public int DecimalCnt = 4;
		public double m_dh;
        public bool m_isMultiSymbol;
        public int m_DataType;
        
        /// <summary>
        /// Last size the SizeChanged handler accepted. It is used to ignore repeated events that
        /// report the same size.
        /// </summary>
        double old_width, old_height;
        #endregion

        #region virtual function
        public abstract void TC_DrawTech();
        public abstract void TC_SetTechData(bool refreshData);
        /// <summary>
        /// Set together with TC_drawCtrl from the same object in SetMainControl using `as` casts.
        /// Either one stays null if that object does not implement the matching type.
        /// </summary>
        protected MultiMainControl TC_mainCtrl { get; set; }
        protected DrawControlInterface TC_drawCtrl { get; set; }
        public int ChartType { get; set; }//區分右鍵及up鍵tech設定功能 （0:tech canvas; 1:主圖區域）
        public virtual bool TC_IsOnlyOne { get { return false; } }
        #endregion
        #region public parameter
        
        /// <summary>
        /// Raw date string last passed to setDateInfo. setDateInfo compares against it so it only
        /// reformats when the date changes.
        /// </summary>
        private string oldsDate = "";

		public ScaleInterface TC_ScaleInterface{get;set;}
        /// <summary>
        /// Returns 0 once TC_Close has set Tech_Canvas to null.
        /// </summary>
        public double TC_CanvasWidth { get { if (Tech_Canvas != null) { return Tech_Canvas.ActualWidth; } else { return 0; } } }
        public double CanvasBoundOffset { get { return TC_mainCtrl.TC_ShiftBottom; } }
        /// <summary>
        /// True exactly when the host's TC_ShiftValue is 0; any other shift counts as the last bar
        /// being out of view.
        /// </summary>
        public bool IsLastBarInView { get { if (TC_mainCtrl.TC_ShiftValue != 0) { return false; } else { return true; } } }
        public SolidColorBrush DrawLineColor { get { return TC_drawCtrl.TC_DrawLineColor; } }
        public int DrawLineWidth { get { return TC_drawCtrl.TC_DrawLineWidth; } }
        public int DrawLineType { get { return TC_drawCtrl.TC_DrawLineType; } }
        private InfoItem dateInfo = new InfoItem();
        private InfoItem timeInfo = new InfoItem();
        /// <summary>
        /// Canvas that derived panels draw into. Its Width and Height are bound to this control's
        /// actual size in the constructor.
        /// </summary>
        public Canvas Tech_Canvas = new Canvas();
        
        public int TimeType { get { return TC_mainCtrl.TC_TimeType; } }
        public int MinuteType { get { return TC_mainCtrl.TC_MinuteType; } } //分線用

        public Canvas TC_Tech_Canvas { get { return Tech_Canvas; } }
        public int ViewBarIndex { get { return TC_mainCtrl.TC_ViewBarIndex; } }
        #endregion
        #region public declare

        public int TC_row{get;set;}
        public int TC_Container{get;set;}
        public string TC_Period{get;set;}
        /// <summary>	
        /// Description-中指標名稱		
        /// </summary>
        public string TC_TechName { get; set; }
        /// <summary>	
        /// Description-指標圖上面說明文字，依不同指標意義不同		
        /// </summary>		
        public string TC_Title { get; set; }
        
        #endregion
        #region 座標參數
        public int TotalBarCount { get { return TC_mainCtrl.TC_TotalBarCount; } }
        public int ViewBarCount { get { return TC_mainCtrl.TC_ViewBarCount; } }
        public double BarWidth { get { return TC_mainCtrl.TC_BarWidth; } }
        public double BarGap { get { return TC_mainCtrl.TC_BarGap; } }

        /// <summary>
        /// Pixels per unit of value: canvas height divided by the live scale range. For example,
        /// height 200 with scale 90 to 110 gives 10 pixels per unit. When max equals min it returns
        /// the full height instead of dividing by zero.
        /// </summary>
        public double UnitHeight 
        { 
            get 
            { 
                double dMax = TC_scaleMax;
                double dMin = TC_scaleMin;
                if (TC_mainCtrl == null || dMax == dMin)
                {
                    return Tech_Canvas.Height;
                }
                return Tech_Canvas.Height / (dMax - dMin); 
            } 
        }
        public double TC_viewMax { get; set; }
        public double TC_viewMin { get; set; }
        public double TC_scaleOldMax { get; set; }
        public double TC_scaleOldMin { get; set; }
        /// <summary>
        /// Only stored and returned through TC_DrawDataUnitH; nothing in this class computes it.
        /// </summary>
        double dbDrawDataUnitHeight;    //資料大小比上他的高度
        public double TC_DrawDataUnitH
        {
            get
            {
                return dbDrawDataUnitHeight;
            }
            set
            {
                dbDrawDataUnitHeight = value;
            }
        }

        /// <summary>
        /// scale 上限
        /// </summary>
        public double TC_scaleMax 
        {
            get 
            {
                return TC_mainCtrl.TC_GetScaleMax( TC_row );
            }
        }
        /// <summary>
        /// scale 下限
        /// </summary>
        public double TC_scaleMin
        {
            get
            {
                return TC_mainCtrl.TC_GetScaleMin(TC_row);
            }
        }
        #endregion
        #region 資料讀取的物件
		public long MaxPrice { get { return TC_mainCtrl.TC_PriceMax; } }
        public long MinPrice { get { return TC_mainCtrl.TC_PriceMin; } }
		
        /// <summary>
        /// A Mutex, so each WaitOne must be matched by ReleaseMutex on the same thread. The queued
        /// redraw, TC_ClearView and setDataLimit each take it around changes to the view range or
        /// scale.
        /// </summary>
        public System.Threading.Mutex m_quoteData = new System.Threading.Mutex();
        /// <summary>
        /// One inner list per symbol, in the same order as TC_symbolList. GetBarData depends on
        /// that alignment.
        /// </summary>
        public List<List<KData>> listKData { get { return TC_mainCtrl.TC_allDrawDataList; } }//從mainControl取回的Data
        #endregion

        #region public function

        public BaseControl()
        {
            ClipToBounds = false;
            Background = Brushes.Transparent;

            /*
             * 最底層canvas，結構為Tech_Canvas.
             * 最底層的canvas加上是為了讓裡面的Canvas或其他元件自動填入底層Canvas的長寬，
             * 以達到隨著MainWindow變化
             */
            Tech_Canvas.ClipToBounds = false;
            Tech_Canvas.Background = null;
            // Binds Tech_Canvas to this control's ActualWidth and ActualHeight so derived drawing
            // always sees the current size.
            setCanvasBinding(Tech_Canvas);
            Children.Add(Tech_Canvas);
            TC_Period = "";
            TC_Container = 0;
            ChartType = 0;           
            TC_Title = "";
            //調整大小
            SizeChanged += BaseControl_SizeChanged;

        }

        /// <summary>
        /// Skips events whose size matches the last accepted one. A 0x0 size is recorded without
        /// drawing, so a control that goes 300x200 to 0x0 and back to 300x200 still counts the last
        /// step as a change and redraws.
        /// </summary>
        void BaseControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (old_width == e.NewSize.Width && old_height == e.NewSize.Height)
            {
                return;
            }
            if (e.NewSize.Width == 0 && e.NewSize.Height == 0)
            {
                old_width = e.NewSize.Width;
                old_height = e.NewSize.Height;
                return;
            }
            // `&&` binds tighter than `||`, so this returns when both scale bounds are 0, or when
            // the host has no symbols. In either case nothing is drawn and old_width and
            // old_height stay unchanged.
            if (TC_scaleMax == 0 && TC_scaleMin == 0 || TC_mainCtrl.TC_symbolList.Count == 0)
            {
                return;
            }
            // The redraw is queued at Normal priority instead of running inside the event.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
            {                
                m_quoteData.WaitOne();
                try
                {
                    // A scale max of double.MinValue or a scale min of double.MaxValue is treated
                    // as unset. It is replaced with this panel's view range before drawing.
                    if (TC_scaleMax == double.MinValue)
                    {
                        TC_mainCtrl.TC_SetScaleMax(TC_row, TC_viewMax);
                    }
                    if (TC_scaleMin == double.MaxValue)
                    {
                        TC_mainCtrl.TC_SetScaleMin(TC_row, TC_viewMin);
                    }                    
                    TC_DrawTech();
                    if (TC_mainCtrl != null)
                    {
                        TC_mainCtrl.TC_IsReDrawChart(TC_row);
                    }
                }
                catch (Exception)
                {
                }
                m_quoteData.ReleaseMutex();
                // The stored size is updated only after the queued work runs. A size event that
                // arrives earlier is still compared with the older size and queues its own redraw.
                if (old_width != e.NewSize.Width)
                {
                    old_width = e.NewSize.Width;
                }
                if (old_height != e.NewSize.Height)
                {
                    old_height = e.NewSize.Height;
                }
                if (TC_mainCtrl != null)
                {
                    TC_mainCtrl.QuoteDataDrawTechs(false, true);
                }
            }));        
        }

        /// <param name="mainCtrl"></param>
        public void SetMainControl( Object mainCtrl )
        {
            // Both fields come from the same argument. The binding calls below dereference
            // TC_mainCtrl, so the argument must be a MultiMainControl.
            TC_mainCtrl = mainCtrl as MultiMainControl;
            TC_drawCtrl = mainCtrl as DrawControlInterface;
            // True when the runtime type's full name contains "Close" after its first character.
            // For such panels the date item starts hidden, and both titles are loaded through
            // Func.GetResource.
            if (GetType().FullName.IndexOf("Close")> 0)
            {
                dateInfo.Visibility = System.Windows.Visibility.Hidden;
                dateInfo.text_title.Text = Func.GetResource("MelneTec.BaseControl.k01", "Date").ToString();
                timeInfo.text_title.Text = Func.GetResource("MelneTec.BaseControl.k02", "Time").ToString();
            }
            // Binds the value text colour to the global chart font colour so it follows later
            // changes to that setting.
            TC_mainCtrl.TC_SetGlobalBinding(dateInfo.text_value, Control.ForegroundProperty, GlobalSettingKey.ChartFontColor);
            TC_mainCtrl.TC_SetGlobalBinding(timeInfo.text_value, Control.ForegroundProperty, GlobalSettingKey.ChartFontColor);
            
        }

        /// <summary>
        /// 取得Bar的K值
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
        public KData GetBarData(string symbol, int idx)
        {
            if (idx < TotalBarCount)
            {
                for (int i = 0; i < TC_mainCtrl.TC_symbolList.Count(); ++i)
                {
                    if (TC_mainCtrl.TC_symbolList[i] == symbol)
                    {
                        return TC_mainCtrl.TC_allDrawDataList[i][idx];
                    }
                }

            }
            return new KData();
        }

        /// <summary>
        /// 取得最後Bar引數
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
        public KData GetLastBarData(int idx = 0)
        {
            if (idx < TotalBarCount)
            {
                if (!m_isMultiSymbol || m_DataType == 0)
                {
                    return TC_mainCtrl.TC_DataList_All[TotalBarCount - idx - 1];
                }
                else if (m_DataType == 1)
                {
                    return TC_mainCtrl.TC_DataListA_All[TotalBarCount - idx - 1];
                }
            }
            return new KData();
        }
        public string TransValueFormat(double dval, string symbol)
        {
            return TC_mainCtrl.TC_ValueFormat( dval, symbol );
        }
        /// <summary>
        /// One-way binds the given canvas's Width and Height to this control's ActualWidth and
        /// ActualHeight, so the canvas resizes with the panel.
        /// </summary>
        public void setCanvasBinding(Canvas cv)
        {
            Binding bw = new Binding("ActualWidth");
            bw.Source = this;
            cv.SetBinding(Canvas.WidthProperty, bw);

            Binding bh = new Binding("ActualHeight");
            bh.Source = this;
            cv.SetBinding(Canvas.HeightProperty, bh);
        }

        /// <summary>
        /// Makes the target shape follow the source shape's Stroke and Fill through two bindings.
        /// </summary>
        private void setStrokeBinding(Shape target, Shape source)
        {
            Binding bind = new Binding("Stroke");
            bind.Source = source;
            target.SetBinding(Shape.StrokeProperty, bind);

            Binding bind2 = new Binding("Fill");
            bind2.Source = source;
            target.SetBinding(Shape.FillProperty, bind2);
        }

        /// <summary>
        /// Static overloads bind to the Value of a BaseProperty. Instance overloads taking a
        /// GlobalSettingKey bind to the property with the key's name on the host's TC_GlobalSetDB,
        /// so they need SetMainControl first. All are two-way with PropertyChanged, so each edit
        /// writes back immediately.
        /// </summary>
        public static ParamControl SettingBindingComboBox(BaseProperty<int> source, string s_title, string ComboList)
        {
            Binding bind = new Binding("Value");
            bind.Source = source;
            bind.Mode = BindingMode.TwoWay;
            bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

            return new ParamControl() { bindObj = bind, Title = s_title, type = ParamControlType.ComboBox, comboList = ComboList };
        }
        public ParamControl SettingBindingComboBox(GlobalSettingKey Key, string s_title, string ComboList)
        {
            Binding bind = new Binding(Key.ToString());
            bind.Source = TC_mainCtrl.TC_GlobalSetDB;
            bind.Mode = BindingMode.TwoWay;
            bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

            return new ParamControl() { bindObj = bind, Title = s_title, type = ParamControlType.ComboBox, comboList = ComboList };
        }
        
        /// <summary>
        /// Produces a ParamControl with only a title and no binding.
        /// </summary>
        public static ParamControl SettingLabelString(string s_title)
        {
            return new ParamControl() { Title = s_title, type = ParamControlType.Label};
        }

        public static ParamControl SettingBindingBoolean(BaseProperty<bool> source, string s_title)
        {
            Binding bind = new Binding("Value");
            bind.Source = source;
            bind.Mode = BindingMode.TwoWay;
            bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

            return new ParamControl() { bindObj = bind, Title = s_title, type = ParamControlType.Boolean};
        }

        public ParamControl SettingBindingBoolean(GlobalSettingKey Key, string s_title)
        {
            Binding bind = new Binding(Key.ToString());
            bind.Source = TC_mainCtrl.TC_GlobalSetDB;
            bind.Mode = BindingMode.TwoWay;
            bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

            return new ParamControl() { bindObj = bind, Title = s_title, type = ParamControlType.Boolean };
        }

        /// <summary>
        /// With the default arguments bindValMin and bindValMax span the whole int range, so no
        /// limit applies unless one is passed.
        /// </summary>
        public static ParamControl SettingBindingInteger(BaseProperty<int> source, string s_title, int imin = Int32.MinValue, int imax = Int32.MaxValue)
        {
            Binding bind = new Binding("Value");
            bind.Source = source;
            bind.Mode = BindingMode.TwoWay;
            bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

            return new ParamControl() { bindObj = bind, Title = s_title, type = ParamControlType.Integer, bindValMax = imax, bindValMin = imin };
        }
        public ParamControl SettingBindingInteger(GlobalSettingKey Key, string s_title, int imin = Int32.MinValue, int imax = Int32.MaxValue)
        {
            Binding bind = new Binding(Key.ToString());
            bind.Source = TC_mainCtrl.TC_GlobalSetDB;
            bind.Mode = BindingMode.TwoWay;
            bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

            return new ParamControl() { bindObj = bind, Title = s_title, type = ParamControlType.Integer, bindValMax = imax, bindValMin = imin };
        }
        /// <summary>
        /// The converter exposes the brush as a Color to the editor. A Color written back becomes a
        /// new SolidColorBrush.
        /// </summary>
        public static ParamControl SettingBindingBrush(BaseProperty<Brush> source, string s_title)
        {
            Binding bind = new Binding("Value");
            bind.Source = source;
            bind.Converter = new BrushToColorValueConverter();
            bind.Mode = BindingMode.TwoWay;
            bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

            return new ParamControl() { bindObj = bind, Title = s_title, type = ParamControlType.Color };
        }

        public ParamControl SettingBindingBrush(GlobalSettingKey Key, string s_title)
        {
            Binding bind = new Binding(Key.ToString());
            bind.Source = TC_mainCtrl.TC_GlobalSetDB;
            bind.Converter = new BrushToColorValueConverter();
            bind.Mode = BindingMode.TwoWay;
            bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

            return new ParamControl() { bindObj = bind, Title = s_title, type = ParamControlType.Color };
        }
        
        /// <summary>
        /// type 1 binds the shape's Fill; any other value binds Stroke.
        /// </summary>
        public static ParamControl SettingBindingColor(Shape source, string s_title, int type = 0)
        {
            Binding bind = new Binding();
            bind.Source = source;
            if (type == 1)
            {
                bind.Path = new PropertyPath("Fill");
            }
            else
            {
                bind.Path = new PropertyPath("Stroke");
            }

            bind.Converter = new BrushToColorValueConverter();
            bind.Mode = BindingMode.TwoWay;
            bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

            return new ParamControl() { bindObj = bind, Title = s_title, type = ParamControlType.Color };
        }
        
        /// <summary>
        /// Only the upper limit is set here; bindValMin keeps whatever ParamControl defaults to.
        /// </summary>
        public static ParamControl SettingBindingStrokeThickness(Shape source, string s_title, int imax = Int32.MaxValue)
        {
            Binding bind = new Binding("StrokeThickness");
            bind.Source = source;
            bind.Mode = BindingMode.TwoWay;
            bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

            return new ParamControl() { bindObj = bind, Title = s_title, type = ParamControlType.Stroke, bindValMax = imax };
        }
        /// <summary>
        /// The key and default are passed to the host as strings through ToString, so DefaultValue
        /// must not be null.
        /// </summary>
        public object GetGlobalProperty(GlobalSettingType type, object Key, object DefaultValue)
        {
            return TC_mainCtrl.TC_getGlobalBinding(type, Key.ToString(), DefaultValue.ToString());
        }
        public object GetGlobalValue(GlobalSettingType type, object Key, object DefaultValue)
        {
            return TC_mainCtrl.TC_GetGlobalValue(type, Key.ToString(), DefaultValue.ToString());
        }
        public void SetGlobalBinding(FrameworkElement control, DependencyProperty dp, GlobalSettingKey Key, IValueConverter BindConvert = null)
        {
            TC_mainCtrl.TC_SetGlobalBinding(control, dp, Key, BindConvert);
        }

        /// <summary>
        /// Returns a plain binding to Value with no mode or converter, so the target property's
        /// default binding mode applies.
        /// </summary>
        public static Binding GetBingingObject<T>(BaseProperty<T> source)
        {
            return new Binding("Value") { Source = source };
        }

        /// <summary>
        /// Maps a value to a y pixel: its distance below scaleMax times pixels per unit. With
        /// scaleMax 110 and dh 10, a value of 105 lands at y 50 and 110 lands at the top.
        /// </summary>
        public double GetValleTixY(double value, double dh, double scaleMax)
        {
            return (scaleMax - value) * dh;
        }
        /// <summary>
        /// This is the inverse of GetValleTixY over the live scale range. With scaleMax 110,
        /// scaleMin 90 and ActualHeight 200, a height of 50 gives 110 - 50*20/200 = 105.
        /// </summary>
        public double GetValueFromHeight(double dHeight)
        {
            return TC_scaleMax - dHeight * (TC_scaleMax - TC_scaleMin) / Tech_Canvas.ActualHeight;
        }
        
        public BaseDrawLine GetDrawLineClass(int type)
        {
            return TC_drawCtrl.TC_DrawLineClass(type);
        }
        /// <summary>
        /// Returns true when there is no host, or when the host reports a redraw for this row.
        /// </summary>
        public bool IsReDrawChart()
        {
            if (TC_mainCtrl == null || TC_mainCtrl.TC_IsReDrawChart(TC_row))
            {
                return true;
            }
            return false;
        }
        #endregion
        #region virtual function 不需強制實作的函數
        /// <summary>
        /// These defaults do nothing or return empty values; derived panels override only what they
        /// support.
        /// </summary>
        public virtual void TC_SetComponent(string param) { }
        public virtual string TC_GetParameter() { return ""; }
        public virtual void TC_RedrawLastBar(string symbol = null) { }
        public virtual void TC_SetRealTimeData(bool isAdd = false) { }

        public virtual void TC_ColorChanged(string symbol = null, string newColor = null) { }

        public virtual UserControl TC_ShowSettingWindow()
        {
            return null;
        }
        #region for paramConfig.xml
        public virtual ParamControl TC_ShowSettingItem(int idx) 
        {
            return null;
        }
        #endregion

        public virtual List<InfoItem> TC_AddInfoItemList(string strSymbolList)
        {
            return null;
        }
        /// <summary>
        /// Mouse Over Bar
        /// </summary>
        /// <param name="idx"> bar Index</param>
        public virtual void TC_ShowInfo(int idx)
        {
        }

        public virtual string TC_GetInfo(int idx)
        {
            return "";
        }
        /// <summary>
        /// 判斷是否移到畫線線上
        /// </summary>
        /// <param name="idx"></param>
        /// <param name="P"></param>
        /// <returns></returns>
        public virtual bool TC_ValleTixOnLine(int idx , Point P)
        {
            return false;
        }

        public virtual void TC_LineCommand(int lineType) 
        {
        }

        /// <summary>
        /// 自動畫出區域劃線
        /// </summary>
        /// <param name="paramAry"></param>
        public virtual void TC_putDrawLine(string[] paramAry) { }

        /// <summary>
        /// Locks on the canvas object, unhooks the size handler, clears the drawn children and
        /// drops the references. Afterwards, members that use the host, Tech_Canvas or the info
        /// items must not be called. The scale interface is closed too when present.
        /// </summary>
        public virtual void TC_Close()
        {
            lock (Tech_Canvas)
            {
                this.SizeChanged -= BaseControl_SizeChanged;
                Tech_Canvas.Children.Clear();
                Tech_Canvas = null;
                dateInfo = null;
                timeInfo = null;
                TC_mainCtrl = null;
                TC_drawCtrl = null;
                if (TC_ScaleInterface != null)
                {
                    TC_ScaleInterface.TC_Close();
                }
            }
        }

        /// <summary>
        /// 清除畫線
        /// </summary>
        public virtual void TC_ClearView(bool IscboMins = false)
        {
            if (TC_mainCtrl == null)
            {
                return;
            }
            lock (TC_mainCtrl)
            {
                m_quoteData.WaitOne();
                TC_viewMax = double.MinValue;
                TC_viewMin = double.MaxValue;
                m_quoteData.ReleaseMutex();
                TC_scaleOldMax = 0;
                TC_scaleOldMin = 0;
                if (TC_ScaleInterface != null)
                {
                    TC_ScaleInterface.TC_ClearView();
                }
                if (timeInfo != null)
                {
                    if (TC_mainCtrl.TC_TimeType > 3)
                    {
                        timeInfo.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        timeInfo.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                TC_ShowInfo(-1);
            }
        }

        /// <summary>
        /// 將指標的參數暫存起來
        /// </summary>
        /// <param name="skey"> 商品:指標:週期 </param>
        public virtual void TC_CacheData(string skey)
        {
            string[] symbolData = skey.Split(':');
            string period = symbolData[1];
            if (symbolData[1].IndexOf(".") < 0 && symbolData.Length > 3)
            {
                period = symbolData[3];
            }
            skey = symbolData[0] + ":" + TC_TechName + ":" + period;
            TC_mainCtrl.TC_MapCustSetting[skey] = TC_GetParameter();
        }
        
        #endregion
        #region virtual function 一定要實作的函數
        public virtual void RemoveSymbol(string symbol) { }
        #endregion

        #region 共用function
        /// <summary>
        /// 傳入的參數表示要用的 Info Item
        /// 0 為時間跟日期
        /// 1 為時間
        /// 2 為日期
        /// </summary>
        /// <param name="itype"></param>
        /// <returns></returns>
        public List<InfoItem> getDateInfoItem(int itype)
        {
            List<InfoItem> list = new List<InfoItem>();            
            switch (itype)
            {
                case 0:
                    list.Add(dateInfo);
                    list.Add(timeInfo);
                    break;
                case 1:
                    list.Add(dateInfo);
                    break;
                case 2:
                    list.Add(timeInfo);
                    break;                
            }
            dateInfo.Visibility = Visibility.Visible;
            return list;
        }

        /// <summary>
        /// 自訂功能-設定最前最時間日期
        /// </summary>
        /// <param name="sdate"></param>
        /// <param name="stime"></param>
        public void setDateInfo(string sdate , string stime)
        {
            if (oldsDate != sdate)
            {
                oldsDate = sdate;
                if (sdate != "")
                {
                    sdate = MultiMainControl.TC_GetTimeFormat(sdate, 1);
                }
                dateInfo.C0 = sdate;
            }
            timeInfo.C0 = stime;
        }

        /// <summary>
        /// 統一設定USER DEFINE的最大下限值
        /// </summary>
        public void setDataLimit(List<double> datalist, List<string> symbolList, int itype = 0, int iperiod = 0)
        {
            if ((datalist != null) && (0 == datalist.Count))
            {
                return;
            }
            m_quoteData.WaitOne();
            double dbMax = double.MinValue;
            double dbMin = double.MaxValue;
            //過濾掉 NaN 的 data .
            datalist = datalist.Where(c => !double.IsNaN(c)).ToList();
            //過濾掉 0 的 data .
            datalist = datalist.Where(c => c != 0).ToList();
            if (datalist.Count == 0)
            {
                m_quoteData.ReleaseMutex();
                return;
            }
             
            dbMax = datalist.Max();
            dbMin = datalist.Min();
            TC_viewMax = dbMax;
            TC_viewMin = dbMin;
            m_quoteData.ReleaseMutex();
        }
        #endregion
   
    }
    #region 自訂物件
    /// <summary>
    /// binding 物件基本架構
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class BaseProperty<T> : DependencyObject
    {
        public static DependencyProperty ValueProperty;

        public BaseProperty(T val)
        {
            if (ValueProperty == null)
            {
                ValueProperty = DependencyProperty.Register(
                "Value", typeof(T), typeof(BaseProperty<T>),
                new FrameworkPropertyMetadata(val,
                FrameworkPropertyMetadataOptions.AffectsRender));
            }
            else
            {
                Value = val;
            }
        }

        public T Value
        {
            get
            {
                return (T)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// A bool maps to 1 or 0. Any other type goes through Convert.ToInt32, which throws for
        /// values that are not IConvertible, such as a Brush.
        /// </summary>
        public int Number {
            get 
            {
                if (Value is bool)
                {
                    return Convert.ToBoolean(Value) ? 1 : 0;
                }
                else
                {
                    return Convert.ToInt32(Value);
                }
            }
        }
    }

    /// <summary>
    /// binding轉換物件 Brush/Color
    /// </summary>
    public class BrushToColorValueConverter : IValueConverter
    {
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            if (value is System.Windows.Media.Color)
            {
                return new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)value);
            }
            else
            {
                var tt = value.GetType();
                throw new System.InvalidOperationException("Unsupported type [" + tt.Name + "]");
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            else if (value is System.Windows.Media.Brush)
            {
                return ((SolidColorBrush)value).Color;
            }
            throw new NotImplementedException();
        }

    }
    
    /// <summary>
    /// binding轉換物件可見性
    /// </summary>
    public class BoolToVisConverter : IValueConverter
    {
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return false;
            }

            if (value is System.Windows.Visibility)
            {
                return ((System.Windows.Visibility)value) == System.Windows.Visibility.Visible ? true : false;
            }
            else
            {
                var tt = value.GetType();
                throw new System.InvalidOperationException("Unsupported type [" + tt.Name + "]");
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return System.Windows.Visibility.Visible;
            }

            if (value is System.Boolean)
            {
                return (System.Boolean)value == true ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            }
            throw new NotImplementedException();
        }

    }

    /// <summary>
    /// binding轉換物件 int/long/double/string
    /// </summary>
    public class ValueToPriceConverter : IValueConverter
    {
        /// <summary>
        /// Null or empty text gives int 0, and non-string input also gives 0. A plain number is
        /// parsed with Double.TryParse in the current culture. Otherwise fractions are accepted:
        /// "13/16" gives 0.8125 and "38 12/16" gives 38.75.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || ((value is string) && (value.ToString() == "")))
            {
                return 0;
            }
            if (value is System.String)
            {
                
                string s_value = value.ToString().Trim();
                double dvalue = 0;
                if (Double.TryParse(s_value, out dvalue))
                {
                    return dvalue;
                }

                double intPart = 0, doublePart = 0, d_deno = 0; //分子, 分母
                //13/16, 38 12/16
                string[] price_part = s_value.Split(' ');
                if (price_part.Length == 1)
                {
                    // A single token without '/' has no part 1, so it is rejected as unconvertible.
                    string[] double_part = price_part[0].Split('/');
                    if (double_part.Length < 2)
                    {
                        return DependencyProperty.UnsetValue;
                    }
                    Double.TryParse(double_part[0], out doublePart);
                    Double.TryParse(double_part[1], out d_deno);
                    // A single fraction with a zero or unparsable denominator skips this return
                    // and reaches the exception at the end, as do three or more tokens.
                    if (d_deno != 0)
                    {
                        return intPart + doublePart / d_deno;
                    }
                }
                else if (price_part.Length == 2)
                {
                    Double.TryParse(price_part[0], out intPart);
                    string[] double_part = price_part[1].Split('/');
                    Double.TryParse(double_part[0], out doublePart);
                    Double.TryParse(double_part[1], out d_deno);
                    return intPart + doublePart / d_deno;
                }
            }
            else
            {
                return 0;
            }
            throw new System.InvalidOperationException("Unsupported type [" + value.GetType().Name + "]");
        }

        /// <summary>
        /// Null gives "-". A long gives "" when no parameter is passed; otherwise it is
        /// integer-divided by the constant below, truncating toward zero. An int is formatted
        /// directly, and every other type, doubles included, gives "-".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return "-";
            }

            if (value is System.Int64) //价格
            {
                if (parameter == null)
                {
                    return "";
                }
                else
                {
                    return (((System.Int64)value) / 10000000000).ToString();
                }
            }
            else if (value is System.Int32)
            {
                return ((System.Int32)value).ToString();            
            }
            return "-";
        }

    }

    /// <summary>
    /// binding轉換物件 int/long/double
    /// </summary>
    public class ValueToStringConverter : IValueConverter
    {
        /// <summary>
        /// Unlike the price converter, non-empty text goes through Double.Parse, so text that is
        /// not a number throws FormatException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || ((value is string) && (value.ToString() == "")))
            {
                return 0;
            }
            if (value is System.String)
            {

                return Double.Parse((string)value);
                
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Only int and long values are formatted; null and every other type show "-".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return "-";
            }

            if (value is System.Int32 || value is System.Int64 )
            {
                return value.ToString();
            }
            return "-";

        }

    }
    #endregion
}
