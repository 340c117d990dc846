/*
 * Shows a short tip window whose text depends on the ROD, RODSM or RODSL mode and whose font size
 * follows the app's font-size setting. The constructor sets the text and width, then starts a 3000
 * ms timer. When the timer fires on a thread-pool thread, the handler stops and disposes it and
 * passes Hide to the UI thread, so the tip disappears by itself about three seconds after it is
 * created.
 */
using System;
using System.Timers;
using System.Windows;
using I4Framework;

namespace TWFlashOrderStop
{
    /// <summary>
    ///     市場提示小視窗類別
    /// </summary>
    public partial class RODTips : Window, IDisposable
    {
        /// <summary>
        ///     產生類別(ROD, RODSM, RODSL)
        /// </summary>
        /// <param name="Type"> ROD, RODSM, RODSL</param>
        /// <param name="width"> 市場提示小視窗寬度</param>
        private double dbFontsize = 13;
        /// <summary>
        /// Tick is used only for RODSL, where it sits between the two resource strings; with the
        /// fallback texts, Tick "3" gives "[停損限價(SL)功能開啟]3檔，轉換停損限價下至市場". Any other Type leaves
        /// TextBlock_Tips.Text untouched here.
        /// </summary>
        public RODTips(string Type, double width,string Tick)
        {
            // Must run first, because it creates TextBlock_Tips, which the branches below write
            // to.
            InitializeComponent();
            #region //FontSize DockTrader.FontSize.Small  DockTrader.FontSize.Medium  DockTrader.FontSize.Large

            // Both settings default to enabled and Medium here, so with no stored values the size
            // comes from DockTrader.FontSize.Medium; when the feature is off, dbFontsize keeps its
            // initial 13.
            if ((string)Func.GetAppGlobalPermanentData("EnableFontSize", "1") == "1")
            {
                string sIsFontSize = Func.GetAppGlobalPermanentData("FontSize", "2");
                if (sIsFontSize == "1")
                {
                    double.TryParse((string)Func.GetAppCommonProperty("DockTrader.FontSize.Small", "11"), out dbFontsize);

                }
                else if (sIsFontSize == "2")
                {
                    double.TryParse((string)Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13"), out dbFontsize);
                }
                else if (sIsFontSize == "3")
                {
                    double.TryParse((string)Func.GetAppCommonProperty("DockTrader.FontSize.Large", "15"), out dbFontsize);
                }
            }
            #endregion
            if (Type == "ROD")
            {
                TextBlock_Tips.Text = Func.GetResource(@"TWFlashOrderStop.RODTips.k01", "[限價功能開啟]");
            }
            else if (Type == "RODSM")
            {
                TextBlock_Tips.Text = Func.GetResource(@"TWFlashOrderStop.RODTips.k02", "[停損市價(SM)功能開啟]");
            }
            else if (Type == "RODSL")
            {
                TextBlock_Tips.Text = Func.GetResource(@"TWFlashOrderStop.RODTips.k03.01", "[停損限價(SL)功能開啟]") + Tick + Func.GetResource(@"TWFlashOrderStop.RODTips.k03.02", "檔，轉換停損限價下至市場");
            }
            TextBlock_Tips.FontSize = dbFontsize;

            this.Width = width;
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
            timer.Start();
        }
        /// <summary>
        ///     設定計時器
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer(3000);
        /// <summary>
        ///     停止計時器與隱藏視窗
        /// </summary>
        /// <param name="sender"> 控制項</param>
        /// <param name="e"> 事件引數</param>
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping first keeps the auto-resetting timer from raising Elapsed again; Dispose
            // then releases the timer and sets the field to null.
            timer.Stop();
            Dispose();
            // Elapsed runs off the UI thread, so Hide has to go through the Dispatcher; Invoke
            // waits until the window is hidden.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
            {
                Hide();
            }));
        }

        #region 資源回收

        /// <summary>
        ///     是否已提供資源回收功能
        /// </summary>
        private bool disposed;

        /// <summary>
        ///     實際執行資源回收的處理方法
        /// </summary>
        /// <param name="disposing"> 是否正執行資源回收功能</param>
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag turns every call after the first into a no-op.
            if (!disposed)
            {
                if (disposing)
                {
                    // 釋放 Managed Resource
                    if (timer != null)
                    {
                        timer.Dispose();
                        timer = null;
                    }
                }

                disposed = true;
            }
        }

        /// <summary>
        ///     由 Dispose 所實作的資源回收方法
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
