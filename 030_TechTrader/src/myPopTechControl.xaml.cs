/*
 * Hosts one TechControl in gridTech and drives it from period, zoom, reload, drawing-tool and
 * keyboard input. InitUI reads the drawing-tool list from the main control, builds one radio
 * button per tool and binds the background colours. changeContent then installs a chart, rebuilds
 * the period combo box from that chart's type and interval, and shows the data-mode button only
 * for certain symbols. Each drawing-tool button maps a numeric tag to a class name. That class is
 * loaded by reflection the first time the tool is used. A three-second timer re-enables Reload
 * after each reload.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Input;

using System.Reflection;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using ValleTix.DrawLine;
using System.Windows.Threading;
using Microsoft.Win32;

using ValleTix;
using ValleTix.Components;
using ValleTix.Controller;

using I4Framework;
using static I4Framework.Define;
using System.Diagnostics;

namespace TechTrader
{
    /// <summary>
    /// myPopTechControl.xaml 的互動邏輯
    /// </summary>
    public partial class myPopTechControl : UserControl
    {
        /// <summary>
        /// The chart now shown. It is null before changeContent and after TC_Close; most handlers
        /// besides the key handler and the data-mode toggle expect it to be set.
        /// </summary>
        TechControl techCtrl;
        public TechControl getTechControl {
            get { return techCtrl; }
        }

        /// <summary>
        /// Stays true until setInitInfo first fills the period combo box. While it is true,
        /// cboMinsType_SelectionChanged computes values but does not change the chart period.
        /// </summary>
        bool m_bInit = true;
        /// <summary>
        /// Minute intervals for the first combo entries; Day, Week and Month follow them. An index
        /// at or beyond Count therefore maps to a non-minute type.
        /// </summary>
        List<int> minsList = new List<int>();
        DispatcherTimer timer;
        MultiMainControl mainControl = null;

        public myPopTechControl()
        {
            this.InitializeComponent();
            this.InitMainCtrl();
            this.InitUI(mainControl);             
        }
        public myPopTechControl(MultiMainControl Maincontrol)
        {
            this.InitializeComponent();
            this.InitUI(Maincontrol); 
        }

        private void InitMainCtrl()
        {
            
        }
        /// <summary>
        /// Maps a tool tag to a dotted type name whose first segment is the assembly name;
        /// AddDrawButton fills it.
        /// </summary>
        Dictionary<int, string> mapLine = new Dictionary<int, string>();
        /// <summary>
        /// mainControl is stored before the line list is read from it and before TechListCtrl
        /// receives it.
        /// </summary>
        private void InitUI(MultiMainControl Maincontrol)
        {
            this.gridChart.Visibility = Visibility.Collapsed;
            this.PreviewKeyDown += new KeyEventHandler(_PreviewKeyDown);
            this.MouseEnter += new MouseEventHandler(mouse_move);
            timer = new DispatcherTimer();
            // A 3-second period, used only to re-enable the Reload button after a reload.
            timer.Interval = new TimeSpan(0, 0, 3);
            timer.Tick += new EventHandler(timer_Tick);
                        
            this.mainControl = Maincontrol;
            List<string> lineList = mainControl.TC_LoadLineList();
            for (int i = 0; i < lineList.Count; i++)
            {
                // Each entry holds four semicolon-separated fields: tag, image file, class name,
                // tooltip resource key. Entries with any other field count are skipped.
                string[] line = lineList[i].Split(';');
                if (line.Length == 4)
                {                    
                    AddDrawButton(line);
                }
            }           

            mainControl.TC_SetGlobalBinding(this, System.Windows.Controls.Control.BackgroundProperty, GlobalSettingKey.ChartBackground);
            mainControl.TC_SetGlobalBinding(myPTCGrid, System.Windows.Controls.Control.BackgroundProperty, GlobalSettingKey.ChartBackground);
            TechListCtrl.setMainControl(mainControl);
        }

        /// <summary>
        /// True only for a single symbol (symbol2 empty) that starts with one of three prefixes.
        /// For example, "TC.F.TWF.XYZ" with "" gives true, while any non-empty second symbol gives
        /// false.
        /// </summary>
        private bool isTWFSymbol(string symbol1, string symbol2)
        {
            if (symbol2.Length > 0)
            {
                return false;
            }
            if (symbol1.IndexOf("TC.F.TWF.") == 0 || symbol1.IndexOf("TC.O.TWF.") == 0 || symbol1.IndexOf("TC.F2.TWF.") == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// type is the period type being switched to; the default -1 means the chart's current
        /// m_type. The button is shown only for a matching symbol with type 4, labelled by the
        /// current mode. For other symbols the mode flag is reset to false.
        /// </summary>
        private void ShowHideDataMode(int type = -1)
        {
            //判斷預套題商
            this.btnDataMode.Visibility = Visibility.Hidden;
            string symbol1 = techCtrl.m_symbol;
            string symbol2 = techCtrl.m_symbol2;
            if (isTWFSymbol(symbol1, symbol2))
            {
                if (type == 4 || (type < 0 && techCtrl.GetMainCtrl.m_type == 4))
                {
                    if (techCtrl.GetMainCtrl.isTWF_MinK_Mode)
                    {
                        this.btnDataMode.Content = Func.GetResource("TechTrader.k60", "早盤");
                    }
                    else
                    {
                        this.btnDataMode.Content = Func.GetResource("TechTrader.k61", "全時段");
                    }
                    this.btnDataMode.Visibility = Visibility.Visible;
                }
            }
            else
            {//Reset值
                if (techCtrl.GetMainCtrl != null)
                {
                    techCtrl.GetMainCtrl.isTWF_MinK_Mode = false;
                }
            }            
        }

        /// <summary>
        /// Replaces any chart in gridTech with uc, then rebuilds the period list and data-mode
        /// button for it. Since m_bInit is already false on later calls, the combo selection made
        /// there also changes the chart period.
        /// </summary>
        public void changeContent(TechControl uc)
        {
            this.gridTech.Children.Clear();            
            this.gridTech.Children.Add(uc);
            
            techCtrl = uc;
            this.setInitInfo();
            ShowHideDataMode();
        }

        /// <summary>
        /// Releases the chart, the minute list and the timer.
        /// </summary>
        public void TC_Close()
        {
            this.gridTech.Children.Clear();
            this.techCtrl = null;
            minsList.Clear();
            timer.Tick -= new EventHandler(timer_Tick);
            timer = null;
        }
        public void SetMainControl(ref MultiMainControl Maincontrol)
        {
            this.mainControl = Maincontrol;                
        }

        private void AddDrawButton(string[] content)
        {
            RadioButton rButton = new RadioButton();
            // A tag of zero or below produces no button; int.Parse throws on non-numeric text.
            int tag = int.Parse(content[0]);

            if (tag > 0)
            {
                rButton.Tag = tag;
                rButton.Style = Func.GetResource("TechTrader.CommandToggleButton") as Style;
                rButton.Click += new RoutedEventHandler(btn_drawLine_Click);

                // Builds a template in code: a Grid holding one 30x30 image, plus a trigger that
                // swaps the image while the button is checked.
                ControlTemplate ctbtn = new ControlTemplate();
                FrameworkElementFactory factory = new FrameworkElementFactory(typeof(System.Windows.Controls.Grid));
                FrameworkElementFactory factory1 = new FrameworkElementFactory(typeof(Image));

                factory1.Name = "Image";
                factory1.SetValue(Image.WidthProperty, 30.0);
                factory1.SetValue(Image.HeightProperty, 30.0);
                factory1.SetValue(Image.SourceProperty, Func.GetBitmapImage(this, content[1], true, true));
                factory1.SetValue(Image.CursorProperty, System.Windows.Input.Cursors.Hand);

                factory.AppendChild(factory1);

                Trigger IstHoverTrigger = new Trigger();
                IstHoverTrigger.Property = ToggleButton.IsCheckedProperty;
                IstHoverTrigger.Value = true;
                Setter setter = new Setter();
                setter.TargetName = "Image";
                setter.Property = Image.SourceProperty;
                // The checked image name gets "2" before the extension, so "line.png" becomes
                // "line2.png". A name without exactly one dot reuses the same image.
                string[] txt = content[1].Split('.');
                if (txt.Length == 2)
                {
                    setter.Value = Func.GetBitmapImage(this, txt[0] + "2." + txt[1], true, true);
                }
                else
                {
                    setter.Value = Func.GetBitmapImage(this, content[1], true, true);
                }
                IstHoverTrigger.Setters.Add(setter);

                ctbtn.Triggers.Add(IstHoverTrigger);

                ctbtn.TargetType = typeof(RadioButton);

                ctbtn.VisualTree = factory;

                rButton.Template = ctbtn;
                rButton.ToolTip = Func.GetResource(content[3]).ToString();
                // A shared group name, so checking one tool button unchecks the others in the
                // group.
                rButton.GroupName = "groupMouse";
                rButton.Margin = new Thickness(0, 0, 3, 0);               
                // Dictionary.Add throws if the same tag appears twice in the line list.
                mapLine.Add(tag, content[2]);
                this.drawPanel.Children.Add(rButton);    
            }          
        }
        /// <summary>
        /// Selects a tool and makes sure the chart's main control has a line object for it. If none
        /// is registered for the tag, the class name from mapLine is split on dots: the first
        /// segment is loaded as an assembly and the full dotted name is resolved in it. For
        /// example, "Lib.Draw.TrendLine" loads assembly "Lib" and looks up type
        /// "Lib.Draw.TrendLine".
        /// </summary>
        private void btn_drawLine_Click(object sender, RoutedEventArgs e)
        {
            RadioButton btn = sender as RadioButton;
            if (btn == null)
                return;
            int tag = int.Parse(btn.Tag.ToString());
            btn.IsChecked = true;
            TechControl techcontrol = techCtrl;
            mainControl.TC_DrawLineType = tag;
            if (techcontrol.GetMainCtrl.TC_DrawLineClass(tag) == null)
            {
                if (mapLine.ContainsKey(tag))
                {
                    string[] classPath = mapLine[tag].Split('.');
                    Assembly assm = Assembly.Load(classPath[0]);
                    Type t = null;
                    string tempLine = classPath[0].ToString();
                    for (int i = 1; i < classPath.Length; i++)
                    {
                        tempLine += "." + classPath[i];
                    }
                    t = assm.GetType(tempLine);
                    // An unknown type name returns quietly, leaving the tool selected but with no
                    // line class registered.
                    if (t == null) { return; }
                    BaseDrawLine bl = Activator.CreateInstance(t) as BaseDrawLine;
                    if (bl != null)
                    {
                        techcontrol.GetMainCtrl.TC_AddLineClass(tag, bl);
                    }

                    // The width is set only on the path where no class was registered for the tag
                    // yet.
                    techcontrol.GetMainCtrl.TC_DrawLineWidth = 2;
                }  
            }            
        }       
        
        /// <summary>
        /// Does nothing unless techCtrl.m_parent is set, in which case the combo box and m_bInit
        /// stay unchanged.
        /// </summary>
        private void setInitInfo()
        {
            string secondStr = Func.GetResource("TechTrader.k17", "Mins").ToString();
            if (techCtrl != null)
            {
                if (techCtrl.m_parent != null)
                {
                    // Combo layout: eight minute entries at indexes 0-7, then 1 Day, 1 Week and 1
                    // Month at 8, 9 and 10.
                    minsList = new List<int> { 1, 2, 3, 5, 10, 15, 30, 60 };
                    this.cboMinsType.Items.Clear();
                    foreach (int mins in minsList)
                    {
                        // Items are cleared first, so a second changeContent rebuilds the list.
                        this.cboMinsType.Items.Add(string.Format("{0} {1}", mins, secondStr));
                    }
                    secondStr = Func.GetResource("TechTrader.k18", "Day").ToString();
                    this.cboMinsType.Items.Add(string.Format("{0} {1}", 1, secondStr));

                    secondStr = Func.GetResource("TechApp.UserControl1.k04", "Week").ToString();
                    this.cboMinsType.Items.Add(string.Format("{0} {1}", 1, secondStr));

                    secondStr = Func.GetResource("TechApp.UserControl1.k05", "Month").ToString();
                    this.cboMinsType.Items.Add(string.Format("{0} {1}", 1, secondStr));

                    // Type 4 selects the matching minute entry; an interval missing from the list
                    // gives IndexOf -1, so nothing is selected. Other types map to Count + m_type:
                    // type 0 selects 8 (Day), 1 selects 9 (Week), 2 selects 10 (Month).
                    if (techCtrl.m_type == 4)
                    {
                        this.cboMinsType.SelectedIndex = minsList.IndexOf(techCtrl.m_minute_interval);
                    }
                    else
                    {
                        this.cboMinsType.SelectedIndex = minsList.Count + techCtrl.m_type;
                    }
                    // Cleared only after the first selection, so that first selection does not
                    // call ChangePeriod.
                    m_bInit = false;
                }
            }    
        }

        /// <summary>
        /// Toggles the gridChart panel, which InitUI starts collapsed.
        /// </summary>
        private void AddValleTix_Click(object sender, RoutedEventArgs e)
        {
            if (this.gridChart.Visibility == Visibility.Collapsed)
            {
                this.gridChart.Visibility = Visibility.Visible;
            }
            else
            {
                this.gridChart.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Reverses the mapping in setInitInfo: index 3 gives type 4 with 5 minutes, and index 10
        /// gives type 2 with 0 minutes. The view length comes from the main control's default for
        /// that type and interval.
        /// </summary>
        private void cboMinsType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cboMinsType.SelectedIndex != -1)
            {
                int mType = 0;
                int minsData = 0;
                int minsViewData = 0;
                if (this.cboMinsType.SelectedIndex < minsList.Count)
                {
                    mType = 4;
                    minsData = minsList[this.cboMinsType.SelectedIndex];
                }
                else
                {
                    mType = this.cboMinsType.SelectedIndex - minsList.Count;
                }
                minsViewData = mainControl.getDefaultDays(mType, minsData);
                if (!m_bInit)
                {//重設圖表週期                    
                    techCtrl.ChangePeriod(mType, minsData, minsViewData);
                    ShowHideDataMode(mType);
                }
            }
        }

        #region ChartButtonEvent
        private void btn_minus_Click(object sender, RoutedEventArgs e)
        {
            // Same step as the Down and minus keys; the plus button and Up key use -10.
            techCtrl.SetZoomInOut(10);
        }

        private void btn_plus_Click(object sender, RoutedEventArgs e)
        {
            techCtrl.SetZoomInOut(-10);
        }

        private void btn_reset_Click(object sender, RoutedEventArgs e)
        {
            // Returns the scroll view to the main control's default view count.
            techCtrl.scrollbar.changeView(mainControl.TC_defaultViews);
        }

        private void btn_reload_Click(object sender, RoutedEventArgs e)
        {
            // Stays disabled until timer_Tick, three seconds later, which spaces out repeated
            // reloads.
            btn_reload.IsEnabled = false;
            techCtrl.TechReload();
            timer.Start();
        }

        private void btn_Redo_Click(object sender, RoutedEventArgs e)
        {
            mainControl.TC_drawLineReverse();
        }

        private void btn_Clear_Click(object sender, RoutedEventArgs e)
        {
            mainControl.TC_drawLineClear();
        }

        #endregion
        #region Timer
        private void timer_Tick(object sender, EventArgs e)
        {
            // Fires once: the timer stops itself on its first tick.
            timer.Stop();
            btn_reload.IsEnabled = true;
        }

        #endregion
        #region KeyEvent
        /// <summary>
        /// Handled as a preview event, so arrow and +/- keys reach the chart before focused child
        /// controls; setting e.Handled stops them there. Other keys pass through.
        /// </summary>
        public void _PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (techCtrl == null)
                return;
            if (e.Key == Key.Up || e.Key == Key.Add || e.Key == Key.OemPlus)
            {
                techCtrl.SetZoomInOut(-10);
                e.Handled = true;
            }
            else if (e.Key == Key.Down || e.Key == Key.Subtract || e.Key == Key.OemMinus)
            {
                techCtrl.SetZoomInOut(10);
                e.Handled = true;
            }
            else if (e.Key == Key.Delete)
            {
                techCtrl.SetDelete();
                e.Handled = true;
            }
            else if (e.Key == Key.Right)
            {
                techCtrl.KeyRight();
                e.Handled = true;
            }
            else if (e.Key == Key.Left)
            {
                techCtrl.KeyLeft();
                e.Handled = true;
            }
        }

        private void MouseButton_Click(object sender, RoutedEventArgs e)
        {
            this.btn_mouse.IsChecked = true;
            this.techCtrl.setLineType(-2);
        }

        private void CrossButton_Click(object sender, RoutedEventArgs e)
        {
            this.btn_cross.IsChecked = true;
            this.techCtrl.setLineType(-1);
        }


        /// <summary>
        /// On mouse entry, syncs the tool buttons with the main control's TC_DrawLineType. A value
        /// of -1 checks the cross button, -2 the mouse button, and any other value checks the
        /// drawing button whose Tag text matches.
        /// </summary>
        void mouse_move(object sender, MouseEventArgs e)
        {
            if (mainControl.TC_DrawLineType == -1)
            {
                Keyboard.Focus(btn_cross);
                this.btn_cross.IsChecked = true;
            }
            else if (mainControl.TC_DrawLineType == -2)
            {
                Keyboard.Focus(btn_mouse);
                this.btn_mouse.IsChecked = true;
            }
            else
            {
                //第2排的button於再開啟時
                this.btn_cross.IsChecked = false;
                this.btn_mouse.IsChecked = false;
                foreach (var item in drawPanel.Children)
                { 
                    if(item is RadioButton)
                    {
                        ((RadioButton)item).IsChecked = false;
                        if (((RadioButton)item).Tag.ToString() == mainControl.TC_DrawLineType.ToString())
                        {
                            ((RadioButton)item).IsChecked = true;
                            Keyboard.Focus((RadioButton)item);
                        }
                    }
                }
            }            
        }
        #endregion

        #region btnDataMode
        /// <summary>
        /// Disables the button and queues the toggle on the dispatcher. The queued work flips
        /// isTWF_MinK_Mode, relabels the button and reloads through btn_reload_Click.
        /// </summary>
        private void btnDataMode_Click(object sender, RoutedEventArgs e)
        {
            //切換05以前
            btnDataMode.IsEnabled = false;
            try
            {
                this.Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.Send,
                        (System.Threading.ThreadStart)(() =>
                        {
                            if (techCtrl != null)
                            {
                                if (techCtrl.GetMainCtrl != null)
                                {
                                    bool isTWF_MinK_Mode = !techCtrl.GetMainCtrl.isTWF_MinK_Mode;
                                    techCtrl.GetMainCtrl.isTWF_MinK_Mode = isTWF_MinK_Mode;
                                    if (techCtrl.GetMainCtrl.isTWF_MinK_Mode == true)
                                    {
                                        this.btnDataMode.Content = Func.GetResource("TechTrader.k60", "早盤");
                                    }
                                    else
                                    {
                                        this.btnDataMode.Content = Func.GetResource("TechTrader.k61", "全時段");
                                    }
                                    // Goes through the Reload handler, so the three-second Reload
                                    // lockout applies here too.
                                    this.btn_reload_Click(null, null);
                                }
                            }
                            btnDataMode.IsEnabled = true;
                        }));
            }
            catch (Exception ex)
            {
                // Only a failure while queuing is caught here; the queued work runs later, outside
                // this try.
                Func.SystemLogger(LogStatus.Error, this, ex.StackTrace);
            }
            // BeginInvoke returns before the queued work runs, so the button is re-enabled here at
            // once, as well as at the end of that work.
            btnDataMode.IsEnabled = true;
        }

        #endregion
    }
}
