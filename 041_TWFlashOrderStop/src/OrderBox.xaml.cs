/*
 * Holds the state of a WPF order control that is disposable and keeps handles to a quote API and a
 * trade API. Per-instance fields track the symbol, order and price-move flags, trade volumes, load
 * and lock status, and executions grouped by account. Static brushes and the static AppWindow
 * reference belong to the class, so every instance shares them. Two kernel32 imports read and
 * write INI-style profile files.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TCoreAPI;
using GarviRex;
using TCTradeWrapperAPILib;
using TWTradeController;
using Xceed.Wpf.Toolkit;

using System.Media;
using System.Windows.Media.Imaging;
using System.Xml.XPath;
using System.Resources;
using ProductSelector2;
using System.Xml.Serialization;
using System.Windows.Threading;


namespace TWFlashOrderStop
{
    /// <summary>
    /// OrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class OrderBox : UserControl, IDisposable
    {
        private int m_nTradeDate;
        private int iFilledTime;
        private long PreciseTime;
        private int iTradeQuantity, iTradeVolume;

        private int iSingleColorType = 0;        //  0    紅色為正數   
                                                 //  1    綠色為正數

        private bool disposed = false;           //是否已被Dispose 
        private bool isLoaded2 = false;
        private bool IsPopup = false;

        private bool IsDockLayoutChanging;
        private int m_nDockLayoutChanging = 0;
        /// <summary>
        /// A System.Threading.Timer runs its callback on a thread-pool thread, so any work from
        /// that callback that touches controls has to go through the Dispatcher.
        /// </summary>
        private System.Threading.Timer reloadTimer;

        private string strQuoteSymbol;
        /// <summary>
        /// ObservableCollection raises change notifications, so any control bound to this list
        /// updates as items are added or removed.
        /// </summary>
        private ObservableCollection<SymbolLookupData> symbolList = new ObservableCollection<SymbolLookupData>();
        private LormeLinAPIEx QuoteAPI;
        private CTCTradeAPIEx TradeAPI;

        public ProductSelector2.MainWindow productSelectorWin = null;
        int nRpSide = 0;
        bool bOnOrder = false;
        bool bUnderOrder = false;

        int tradeVolume;
        long tradingQuantity = 0;
        bool bPriceUp = false;
        bool bPriceDown = false;

        //表示標示不同帳號成交量的Dictionary
        private Dictionary<string, Dictionary<string, RPTExecutionReport>> reportDict = new Dictionary<string, Dictionary<string, RPTExecutionReport>>();

        /// <summary>
        /// Declared long, unlike the int tradeVolume, so it can hold totals above 2,147,483,647.
        /// </summary>
        private long m_tradeVolume = 0;


        /// <summary>
        /// These brushes are static, so assigning one changes the colour for every OrderBox in the
        /// process, not just this instance.
        /// </summary>
        public static SolidColorBrush strTradeQtyForeground;
        public static SolidColorBrush strPriceNotTransBackground;

        public static SolidColorBrush strPriceBackground;
        public static SolidColorBrush strPriceForeground;
        public static SolidColorBrush strPriceUpForeground;
        public static SolidColorBrush strPriceDownForeground;
        public static SolidColorBrush strBidForeground;
        public static SolidColorBrush strAskForeground;
        public static SolidColorBrush strBidBackground;
        public static SolidColorBrush strAskBackground;
        public static SolidColorBrush strBidOrderForeground;
        public static SolidColorBrush strAskOrderForeground;
        public static SolidColorBrush strBidOrderBackground;
        public static SolidColorBrush strAskOrderBackground;
        public static SolidColorBrush strProcessingOrderForeground;

        public static SolidColorBrush strBidHighlightForeground;
        public static SolidColorBrush strAskHighlightForeground;
        public static SolidColorBrush strBidHighlightBackground;
        public static SolidColorBrush strAskHighlightBackground;

        public static SolidColorBrush strTradePriceBackground;

        public static SolidColorBrush strHighBackground;
        public static SolidColorBrush strLowBackground;

        //鎖定
        private Image m_imgLockBtn;
        /// <summary>
        /// Both images start empty and need a source loaded before they can be shown on
        /// m_imgLockBtn.
        /// </summary>
        BitmapImage m_imgLock = new BitmapImage();
        BitmapImage m_imgUnLock = new BitmapImage();

        private int m_nCenterIndex;
        private int m_nMinCenterIndex;

        //guid
        private string strGuid;

        /// <summary>
        /// Static, so this field keeps a single OrderBox for the whole process however many
        /// instances are created.
        /// </summary>
        public static OrderBox AppWindow;

        private string m_UnloadedSymbol = "";

        /// <summary>
        /// Writes val under the given section and key in the file at filePath, creating the section
        /// or key if it is absent.
        /// </summary>
        [DllImport("kernel32")]//返回0表示失敗，非0為成功
        public static extern long WritePrivateProfileString(string section, string key,
            string val, string filePath);

        /// <summary>
        /// Copies the value into retVal, limited to size characters, and uses def when the key is
        /// not found.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32")]
        //返回取得字符串緩衝區的長度
        public static extern int GetPrivateProfileString(string section, string key,
            string def, System.Text.StringBuilder retVal, int size, string filePath);

        //是否用戶鎖定
        public bool isLocked = false;
        /// <summary>
        /// Kept separate from the public isLocked and isLockedAcc flags.
        /// </summary>
        private bool istglLock;
        private bool bQuoteApi;
        private bool bTradeApi;

        private bool isloaded = false;
        private bool m_bIsLoadedOver;
        public bool isLockedAcc;

        Widget_ChangeSymbol widget_ChangeSymbol;

        bool Text_Contract_IsFocused = false;

        private bool end = false;

        private string m_strVisibleLayout;
        private Widget_VisibleStatus widget_VisibleStatus;
    }
}
