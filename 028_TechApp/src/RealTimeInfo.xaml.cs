/*
 * A WPF user control that shows a live quote panel for a MultiMainControl controller.
 * setMainControl binds every text block's foreground to global color settings and, on the first
 * attach only, binds each text block's text to a column of the controller's real-time table. When
 * the controller calls TC_RealTimeData, the work is queued on the UI dispatcher, and the price
 * fields are recolored by comparing them with the reference price. TC_Close clears the controller
 * reference, and any exception inside the queued handler is caught and ignored.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Threading;
using System.Windows.Threading;
using ValleTix.Components;
using ValleTix.Components.Base;
using ValleTix.Controller;


namespace TechApp
{
    /// <summary>
    /// RealTimeInfo.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class RealTimeInfo : UserControl, RealTimeInterface
    {
        public RealTimeInfo()
        {
            
            InitializeComponent();
            

        }

        MultiMainControl mainControl;
        public void setMainControl(MultiMainControl mainCtrl)
        {
            // created is true when a controller was already set, so attaching again only refreshes
            // the color bindings; the text bindings keep the DataContext from the first
            // controller.
            bool created = false;
            if (mainControl != null)
            {
                created = true;
            }
            this.mainControl = mainCtrl;
            mainControl.TC_SetGlobalBinding(this.txtSymbol, TextBlock.ForegroundProperty, GlobalSettingKey.TitleColor);
            mainControl.TC_SetGlobalBinding(this.txtDate , TextBlock.ForegroundProperty, GlobalSettingKey.TitleColor);
            mainControl.TC_SetGlobalBinding(this.txtTime , TextBlock.ForegroundProperty, GlobalSettingKey.TitleColor);
            mainControl.TC_SetGlobalBinding(this.txtOpen, TextBlock.ForegroundProperty, GlobalSettingKey.ChartParColor);
            mainControl.TC_SetGlobalBinding(this.txtHigh, TextBlock.ForegroundProperty, GlobalSettingKey.ChartParColor);
            mainControl.TC_SetGlobalBinding(this.txtLow, TextBlock.ForegroundProperty, GlobalSettingKey.ChartParColor);
            mainControl.TC_SetGlobalBinding(this.txtClose, TextBlock.ForegroundProperty, GlobalSettingKey.ChartParColor);
            mainControl.TC_SetGlobalBinding(this.txtVolume, TextBlock.ForegroundProperty, GlobalSettingKey.ChartParColor);
            mainControl.TC_SetGlobalBinding(this.txtTitle, TextBlock.ForegroundProperty, GlobalSettingKey.ChartFontColor);
            mainControl.TC_SetGlobalBinding(this.txtChange, TextBlock.ForegroundProperty, GlobalSettingKey.ChartParColor);
            mainControl.TC_SetGlobalBinding(this.txtChangePercent, TextBlock.ForegroundProperty, GlobalSettingKey.ChartParColor);
            mainControl.TC_SetGlobalBinding(this.txtQTY, TextBlock.ForegroundProperty, GlobalSettingKey.ChartParColor);


            if (created == false)
            {
                TextBinding(txtOpen, "OPEN", new ValueToPriceConverter());
                TextBinding(txtHigh, "HIGH", new ValueToPriceConverter());
                TextBinding(txtLow, "LOW", new ValueToPriceConverter());
                TextBinding(txtClose, "CLOSE", new ValueToPriceConverter());
                TextBinding(txtVolume, "VOLUME", new ValueToStringConverter());
                TextBinding(txtChange, "UPDOWN", new ValueToUPDOWNConverter());
                TextBinding(txtChangePercent, "UPDOWNPERCENT");
                TextBinding(txtQTY, "QTY", new ValueToStringConverter());
                TextBinding(txtDate, "DATE");
                TextBinding(txtTime, "TIME");
                TextBinding(txtSymbol, "SYMBOL");
            }
        }

        public void TC_Close()
        {
            mainControl = null;
        }

        void TextBinding(TextBlock tb, String strName, IValueConverter conver = null )
        {
            // The binding path names a column of the controller's real-time table, so the text
            // follows updates to that table without further calls.
            tb.DataContext = mainControl.TC_RealTimeDB;
            Binding bind = new Binding(strName);
            if (conver != null)
            {
                bind.Converter = conver;
                // Passing the controller as ConverterParameter lets the price, string and UPDOWN
                // converters read controller state while formatting.
                bind.ConverterParameter = mainControl;
            }
            tb.SetBinding(TextBlock.TextProperty, bind);
        }
        void TextColorBinding(TextBlock tb, String strName, IValueConverter conver = null)
        {
            
            Binding bind = new Binding(strName);
            // The source is the global settings object and the path is a setting key's name, so
            // the color follows later changes to that setting. Each call replaces the Foreground
            // binding set earlier, including the one from setMainControl.
            bind.Source = mainControl.TC_GlobalSetDB;
            if (conver != null)
            {
                bind.Converter = conver;
            }
            tb.SetBinding(TextBlock.ForegroundProperty, bind);
        }


        static char[] updownsymbol = { ' ', '▲', '▼' };
        


        #region 컨트롤러 콜백함수

        public void TC_RealTimeData(KData kd)
        {
            // BeginInvoke queues the work on the control's dispatcher and returns at once, so the
            // bindings change on the UI thread and kd is read only when the work runs.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal,  new ThreadStart(delegate() {
                try
                {
                    SetItemColor(txtOpen, mainControl.TC_RefPrice, kd.Open);
                    SetItemColor(txtHigh, mainControl.TC_RefPrice, kd.High);
                    SetItemColor(txtLow, mainControl.TC_RefPrice, kd.Low);
                    SetItemColor(txtClose, mainControl.TC_RefPrice, kd.Close);
                    // The change fields are compared with 0 using the UPDOWN column of the first
                    // row: 150 gives the up color, -20 the down color, and 0 the par color. If the
                    // row is missing or the value can't be converted, the exception is thrown
                    // here, the catch ignores it, and the remaining lines are skipped.
                    SetItemColor(txtChange, 0, Convert.ToInt64(mainControl.TC_RealTimeDB.Rows[0]["UPDOWN"]));
                    SetItemColor(txtChangePercent, 0, Convert.ToInt64(mainControl.TC_RealTimeDB.Rows[0]["UPDOWN"]));
                }
                catch (Exception ) { }}));
        }

        /// <summary>
        /// With refprice 10000, a price of 10250 selects ChartUpColor, 9900 selects ChartDnColor,
        /// and 10000 selects ChartParColor. The key's enum name becomes the binding path.
        /// </summary>
        void SetItemColor(TextBlock tb , long refprice , long price){
            if (price > refprice)
            {
                TextColorBinding(tb, GlobalSettingKey.ChartUpColor.ToString());
            }
            else if (price < refprice)
            {
                TextColorBinding(tb, GlobalSettingKey.ChartDnColor.ToString());
            }
            else
            {
                TextColorBinding(tb, GlobalSettingKey.ChartParColor.ToString());
            }
           
        }


        #endregion

    }




}
