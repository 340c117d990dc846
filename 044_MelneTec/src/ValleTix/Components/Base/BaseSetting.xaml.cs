using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using I4Framework;
using I4Framework.Define;

using Xceed.Wpf.Toolkit;
using MelneTec.ValleTix.Common.Method;


namespace MelneTec.ValleTix.Components.Base
{
    public partial class BaseSetting : UserControl
    {
        private List<ParamControl> controlList = new List<ParamControl>();

        public bool isMsgBox = false;

        public bool isOK = false;

        public Window Owner = null;

        public BaseControl m_valletix = null;

        public BaseSetting()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The picker's DataContext carries the symbol set in CreateItems. That symbol and the new
        /// colour's text are passed on as the key and value.
        /// </summary>
        void crPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            ColorPicker cp = sender as ColorPicker;
            m_valletix.TC_ColorChanged(cp.DataContext.ToString(), e.NewValue.ToString());
        }

        private void ReDraw()
        {
            // The redraw is queued on the dispatcher instead of running inline. A failure is only
            // logged, with its stack trace.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    m_valletix.TC_SetTechData(true);

                    if (m_valletix.IsReDrawChart())
                    {
                        m_valletix.TC_DrawTech();

                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.FAIL, this, ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Builds the colour row for one parameter. Row 0 is kept, every later row definition is
        /// dropped, and a fresh row 1 is inserted. A null parameter leaves the dialog unchanged.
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

            RowDefinition rd = new RowDefinition();
            rd.Height = GridLength.Auto;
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

            // paramControl.bindObj supplies the selected colour, so it must be a binding that
            // yields a Color.
            crPicker.SetBinding(ColorPicker.SelectedColorProperty, paramControl.bindObj);

            crPicker.DataContext = symbol;

            crPicker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color>(crPicker_SelectedColorChanged);


            Grid.SetRow(crPicker, 1);
            Grid.SetColumn(crPicker, 1);
            Main_Grid.Children.Add(crPicker);

            #endregion

            controlList.Add(paramControl);
        }

        /// <summary>
        /// Return acts the same as pressing OK.
        /// </summary>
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
        /// The caller reads isOK after the owner window closes to tell OK from cancel.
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
}
