/*
 * Builds a parameter editor in Main_Grid, one row per parameter, with the title in column 0 and an
 * editor bound to the parameter's Binding in column 1. Combo box, check box and integer up-down
 * changes all call ReDraw. ReDraw queues TC_SetTechData(true) on m_valletix, then TC_DrawTech when
 * IsReDrawChart is true. Colour pickers instead report through TC_ColorChanged. Each CreateItems
 * call first clears the earlier rows and controls, keeping only group_result. m_valletix has to be
 * set before any editor changes, and isMsgBox before Loaded, since it decides whether OK is shown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;


namespace ValleTix.Components.Base
{
    public partial class BaseSetting : UserControl
    {
        /// <summary>
        /// Parameters behind the rows currently built; each CreateItems empties and refills it.
        /// </summary>
        private List<ParamControl> controlList = new List<ParamControl>();
        /// <summary>
        /// Checked by BaseSetting_Loaded: when false, the OK button is collapsed.
        /// </summary>
        public bool isMsgBox = false;
        /// <summary>
        /// Set to true only by btn_ok_Click, which Enter in a text box also calls.
        /// </summary>
        public bool isOK = false;
        /// <summary>
        /// Window closed by OK; when null, OK only sets isOK.
        /// </summary>
        public Window Owner = null;
        /// <summary>
        /// Target of every redraw and colour change; the handlers dereference it.
        /// </summary>
        public BaseControl m_valletix = null;

        public BaseSetting()
        {
            InitializeComponent();
            // Cancel is hidden from the start, and its handler does nothing.
            btn_cancel.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// comboBox, 가있으면
        /// ComboBox Change시에 ReDraw
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ReDraw();
        }

        private void BaseSetting_Loaded(object sender, RoutedEventArgs e)
        {            
            if (!isMsgBox)
            {
                btn_ok.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// chkbox, radio 가있으면
        /// Toggle Click시에 ReDraw
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkbox_Click(object sender, RoutedEventArgs e)
        {            
            ReDraw();
        }

        /// <summary>
        /// Serves both integer up-down kinds, TYPE_IUD and TYPE_SLIDER.
        /// </summary>
        private void iud_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ReDraw();
        }

        /// <summary>
        /// The picker's DataContext carries the symbol set in CreateItems. That symbol and the new
        /// colour's text are passed on as the key and value (a picker built from a parameter list
        /// carries no symbol).
        /// </summary>
        private void crPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            ColorPicker cp = sender as ColorPicker;
            m_valletix.TC_ColorChanged(cp.DataContext as string, e.NewValue.ToString());
        }

        /// <summary>
        /// 값이 바뀌면 ReDraw()실행
        /// </summary>
        private void ReDraw()
        {
            // Queued at Normal priority, so the redraw runs after the current input handler
            // returns rather than inside it. Any exception is logged with its stack trace instead
            // of reaching the dispatcher.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate
            {
                try
                {
                    m_valletix.TC_SetTechData(true);
                    if (this.m_valletix.IsReDrawChart())
                    {
                        m_valletix.TC_DrawTech();
                    }
                }
                catch (Exception er)
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { er.StackTrace });
                }



            });


        }

        /// <summary>
        /// Drops the earlier titles and controls with their bindings, so they do not stay under the
        /// new ones and keep redrawing. The picker's handler goes first, so clearing its binding
        /// sends no colour.
        /// </summary>
        private void RemoveOldItems()
        {
            // Walks backwards so that removing by index does not skip the element that slides into
            // the freed slot.
            for (int c = Main_Grid.Children.Count - 1; c >= 0; c--)
            {
                UIElement old = Main_Grid.Children[c];
                if (old == group_result)
                    continue;
                Main_Grid.Children.RemoveAt(c);
                if (old is ColorPicker)
                    (old as ColorPicker).SelectedColorChanged -= crPicker_SelectedColorChanged;
                BindingOperations.ClearAllBindings(old);
            }
        }

        public void CreateItems(List<ParamControl> paramList)
        {
            controlList.Clear();
            // Parameter 수정시마다 Rows가 늘어나지 않도록 기존 Row 제거
            if (Main_Grid.RowDefinitions.Count > 1)
                Main_Grid.RowDefinitions.RemoveRange(1, Main_Grid.RowDefinitions.Count - 1);
            RemoveOldItems();

            for (int inx = 0; inx < paramList.Count; inx++)
            {
                // row 생성
                RowDefinition rd = new RowDefinition();
                rd.Height = GridLength.Auto;
                // Each new row is inserted at its own index, pushing the kept row down: with three
                // parameters, rows 0 to 2 hold them and the kept row ends at index 3.
                Main_Grid.RowDefinitions.Insert(inx, rd);

                // Title
                TextBlock t = new TextBlock();
                t.Text = paramList[inx].Title;
                t.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                t.Margin = new Thickness(0, 3, 10, 3);

                Grid.SetRow(t, inx);
                Grid.SetColumn(t, 0);

                Main_Grid.Children.Add(t);


                // Paramater Type 검사
                Thickness t_thickness = new Thickness(0, 3, 0, 3);
                if (paramList[inx].type == ParamControl.TYPE_COLOR)
                {                    
                    Xceed.Wpf.Toolkit.ColorPicker crPicker = new Xceed.Wpf.Toolkit.ColorPicker();                    
                    crPicker.Margin = t_thickness;
                    crPicker.DisplayColorAndName = true;
                    crPicker.Height = 25;
                    crPicker.AvailableColors = TempColors.GetAvailableColorList();
                    crPicker.StandardColors = TempColors.GetStandardColorList();
                    crPicker.SetBinding(Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty, paramList[inx].bindObj);
                    crPicker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color>(crPicker_SelectedColorChanged);
                    
                    
                    Grid.SetRow(crPicker, inx);
                    Grid.SetColumn(crPicker, 1);

                    Main_Grid.Children.Add(crPicker);

                }
                else if (paramList[inx].type == ParamControl.TYPE_COMBOBOX)
                {
                    ComboBox comboBox = new ComboBox();
                    comboBox.Margin = t_thickness;

                    // Both ':' and ',' separate entries, so "A:B,C" gives three items; the binding
                    // is on SelectedIndex, so the source holds the position, not the text.
                    string[] comList = paramList[inx].comboList.Split(new char[] { ':', ',' });
                    foreach (string comitem in comList)
                    {
                        comboBox.Items.Add(comitem);
                    }

                    comboBox.SetBinding(ComboBox.SelectedIndexProperty, paramList[inx].bindObj);
                    comboBox.SelectionChanged += new SelectionChangedEventHandler(cbo_SelectionChanged);

                    Grid.SetRow(comboBox, inx);
                    Grid.SetColumn(comboBox, 1);
                    Main_Grid.Children.Add(comboBox);

                }
                else if (paramList[inx].type == ParamControl.TYPE_BOOL)
                {
                    CheckBox chk = new CheckBox();
                    chk.Margin = t_thickness;
                    chk.VerticalAlignment = VerticalAlignment.Center;
                    chk.SetBinding(CheckBox.IsCheckedProperty, paramList[inx].bindObj);
                    chk.Tag = paramList[inx];

                    chk.Click += new RoutedEventHandler(chkbox_Click);


                    Grid.SetRow(chk, inx);
                    Grid.SetColumn(chk, 1);
                    Main_Grid.Children.Add(chk);

                }
                else if (paramList[inx].type == ParamControl.TYPE_IUD)
                {
                    Xceed.Wpf.Toolkit.IntegerUpDown ud = new Xceed.Wpf.Toolkit.IntegerUpDown();
                    ud.Margin = t_thickness;
                    // Type 5 always starts at 1 and takes only bindValMax; type 6 takes both
                    // bounds from the parameter, with the same control.
                    ud.Minimum = 1;
                    ud.Maximum = paramList[inx].bindValMax;
                    ud.SetBinding(Xceed.Wpf.Toolkit.IntegerUpDown.ValueProperty, paramList[inx].bindObj);
                    ud.Tag = paramList[inx];
                    ud.ValueChanged += new RoutedPropertyChangedEventHandler<object>(iud_ValueChanged);

                    Grid.SetRow(ud, inx);
                    Grid.SetColumn(ud, 1);
                    Main_Grid.Children.Add(ud);

                }
                else if (paramList[inx].type == ParamControl.TYPE_SLIDER)
                {
                    Xceed.Wpf.Toolkit.IntegerUpDown ud = new Xceed.Wpf.Toolkit.IntegerUpDown();
                    ud.Margin = t_thickness;
                    ud.Minimum = paramList[inx].bindValMin;
                    ud.Maximum = paramList[inx].bindValMax;
                    ud.SetBinding(Xceed.Wpf.Toolkit.IntegerUpDown.ValueProperty, paramList[inx].bindObj);
                    ud.Tag = paramList[inx];
                    ud.ValueChanged += new RoutedPropertyChangedEventHandler<object>(iud_ValueChanged);
                    Grid.SetRow(ud, inx);
                    Grid.SetColumn(ud, 1);
                    Main_Grid.Children.Add(ud);
                }
                controlList.Add(paramList[inx]);
            }
            // This index is one past the last row definition; Grid places such a child in its last
            // row, so group_result sits in the kept row below the parameters.
            Grid.SetRow(group_result, paramList.Count + 1);
        }

        /// <summary>
        /// Builds the colour row for one parameter. Row 0 is kept, every later row definition and
        /// every earlier title and control is dropped, and a fresh row 1 is inserted. A null
        /// parameter leaves the dialog unchanged.
        /// </summary>
        public void CreateItems(ParamControl paramControl, string symbol)
        {
            if (paramControl == null)
            {
                return;
            }

            controlList.Clear();

            if (Main_Grid.RowDefinitions.Count > 1)
            {
                Main_Grid.RowDefinitions.RemoveRange(1, Main_Grid.RowDefinitions.Count - 1);
            }
            RemoveOldItems();

            RowDefinition rd = new RowDefinition();
            rd.Height = GridLength.Auto;
            // With only row 0 left, the title and picker fill the second of two rows; group_result
            // keeps whatever row it was last given.
            Main_Grid.RowDefinitions.Insert(1, rd);

            // caption
            TextBlock tb = new TextBlock();
            tb.Text = paramControl.Title;
            tb.VerticalAlignment = VerticalAlignment.Center;
            tb.Margin = new Thickness(0, 3, 10, 3);

            Grid.SetRow(tb, 1);
            Grid.SetColumn(tb, 0);
            Main_Grid.Children.Add(tb);

            Thickness tn = new Thickness(0, 3, 0, 3);

            #region ColorPicker

            ColorPicker crPicker = new ColorPicker();
            crPicker.Margin = tn;
            crPicker.DisplayColorAndName = true;
            crPicker.Height = 25;

            crPicker.AvailableColors = TempColors.GetAvailableColorList();
            crPicker.StandardColors = TempColors.GetStandardColorList();

            crPicker.SetBinding(ColorPicker.SelectedColorProperty, paramControl.bindObj);

            // The symbol becomes the key that crPicker_SelectedColorChanged passes on.
            crPicker.DataContext = symbol;

            // Subscribed after the binding is set, and detached by RemoveOldItems on the next
            // rebuild.
            crPicker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color>(crPicker_SelectedColorChanged);


            Grid.SetRow(crPicker, 1);
            Grid.SetColumn(crPicker, 1);
            Main_Grid.Children.Add(crPicker);

            #endregion

            controlList.Add(paramControl);
        }

        private void text_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btn_ok_Click(null, null);
            }
        }
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// isOK is set before closing, so it is already true when Owner closes.
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            isOK = true;

            if (Owner != null)
            {
                Owner.Close();
            }
        }
    }

    /// <summary>
    /// Describes one editable parameter: type picks the editor, Title the caption and bindObj the
    /// Binding for its value. comboList gives the entries for type 3, bindValMax bounds types 5 and
    /// 6, and bindValMin bounds type 6.
    /// </summary>
    public class ParamControl : FrameworkElement
    {
        public const int TYPE_COLOR = 2;
        public const int TYPE_COMBOBOX = 3;
        public const int TYPE_BOOL = 4;
        public const int TYPE_IUD = 5;
        public const int TYPE_SLIDER = 6;

        public int type { get; set; }
        public string Title { get; set; }
        public string comboList { get; set; }
        public Binding bindObj { get; set; }

        public int bindValMax { get; set; }
        public int bindValMin { get; set; }
        public ParamControl()
        {
            // 0 matches none of the TYPE_ constants, so such a parameter gets only its title row,
            // though it is still listed in controlList.
            type = 0;
        }
    }

}
