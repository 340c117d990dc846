/*
 * Central contract for the chart controller that every component is handed. It exposes price and
 * volume extremes, bar counts, the visible window, the full K-bar list and X positions, layout
 * sizes and string-valued members such as TC_ZoomIn. Components register techs, main K-bars,
 * scales, containers and live receivers with it. They ask it to fetch K data, zoom, move the
 * slider and redraw, and use it to format prices and bind global settings. A Mutex and a
 * BlockingCollection are shared through it.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ValleTix.Components;
using ValleTix.Components.Base;
using ValleTix.Container;

namespace ValleTix.Controller
{
    public interface MainControlInterface
    {
        /// <summary>
        /// Prices are kept as long integers. TC_TradeFormat turns a price string into a long, and
        /// TC_ValueFormat(long) turns a long back into text.
        /// </summary>
        long TC_RefPrice { get; set; }

        long TC_PriceMax { get; }

        long TC_PriceMin { get; }

        long TC_PriceMax_All { get; }

        long TC_PriceMin_All { get; }

        long TC_VolumeMax_All { get; }

        long TC_VolumeMin_All { get; }

        int TC_TotalBarCount { get; }

        int TC_ViewBarCount { get; }

        int TC_ViewBarIndex { get; }

        int TC_TimeType { get; }

        int TC_MinuteType { get; }

        string TC_GroupName { get; }

        string TC_StartQueryKData { get; }

        string TC_EndQueryKData { get; }

        string TC_OrderBox_FindSymbol { get; }

        string TC_ZoomIn { get; }

        string TC_ChangeSlider { get; }

        string TC_ChangeViewRange { get; }

        string TC_TechDataReady { get; }

        string TC_StatusChange { get; }

        string TC_MoveByClose { get; }

        string TC_OrderMsg { get; }

        Dictionary<string, string> TC_MapCustSetting { get; }

        /// <summary>
        /// The full bar list; TC_ViewBarIndex and TC_ViewBarCount give the visible part of it.
        /// </summary>
        List<KData> TC_DataList_All { get; }

        List<double> TC_GetXPosList { get; }

        bool ShowRealTimeData { get; }

        bool TC_isLeftScalse { get; }

        bool TC_IsKDataReady { get; }

        string TC_customFileName { get; set; }

        string TC_defaultValletix { get; set; }

        string TC_Symbol { get; }

        string TC_SymbolMonth { get; }

        string TC_SymbolName { get; set; }

        string TC_start_date_k { get; }

        int TC_day_count_minK { get; }

        int TC_defaultViews { get; }

        int TC_ValleTixRowCount { get; set; }

        int TC_ViewsCount { get; set; }

        int TC_ShiftValue { get; }

        int TC_MouseIndex { get; }

        double TC_ShiftHeader { get; set; }

        double TC_ShiftBottom { get; set; }

        double TC_ViewCanvasWidth { get; set; }

        double TC_ScalseWidth { get; }

        double TC_BarWidth { get; set; }

        double TC_BarGap { get; set; }

        double TC_GetTickValue { get; }

        double TC_GetContractValue { get; }

        int TC_changeViews { get; }

        string TC_HashCode { get; set; }

        Window TC_OwnerWindow { get; set; }

        UserControl TC_DragUserCtrl { get; set; }

        void TC_AddComponent(BaseControl tech);

        void TC_RemoveComponent(BaseControl tech);

        void TC_RemoveSymbol(string symbol);

        /// <summary>
        /// Containers, main K-bars and main scales are each fetched by row number. TC_GetMainKBar
        /// uses row 0 when none is given.
        /// </summary>
        ValleTixContainer TC_GetTechContainer(int row);

        void TC_AddTechContainer(ValleTixContainer techcontainer);

        BaseControl TC_GetMainKBar(int row = 0);

        void TC_AddMainKBar(BaseControl tech);

        void TC_AddMainScale(BaseScale techScale);

        void TC_RemoveMainScale(BaseScale techScale);

        BaseScale TC_GetMainScale(int row);

        void TC_AddRTcontrol(RealTimeInterface rt);

        void TC_SendMessage(TechInterface tech, string message);

        /// <summary>
        /// Takes the same values as the same-named SymbolOrder fields. IscboMins defaults to false,
        /// as it does in TechInterface.TC_ClearView.
        /// </summary>
        void TC_GetKData(string symbol, string start_date_k, int views, int type, int shift, int minute_interval, int day_count_minK, bool IscboMins = false);

        void TC_setOprate(string Formula, string stick);

        List<string> TC_SymbolLookup(string symbol);

        void TC_SetSlider(int shift, int views);

        bool TC_IsReDrawChart(int irow);

        void TC_ZoomView(string sparam);

        void TC_SetViewLimit(BaseControl tech, bool isAdd);

        void TC_ShowInfo(int idx);

        void TC_ShowTimeInfo(int idx);

        int TC_GetViewCount();

        double TC_GetScaleMax(int irow);

        double TC_GetScaleMin(int irow);

        /// <summary>
        /// Leaving out value passes double.MinValue, while TC_SetScaleMin defaults to the other
        /// extreme, double.MaxValue.
        /// </summary>
        void TC_SetScaleMax(int irow, double value = double.MinValue);

        void TC_SetScaleMin(int irow, double value = double.MaxValue);

        void TC_SetScaleWidth(double dwidth);

        void TC_SetRowViewLimit(int irow, bool isAdd);

        /// <summary>
        /// With only refreshData given, lines are not redrawn and symbol is null.
        /// </summary>
        void DrawTechs(bool refreshData, bool redrawline = false, string symbol = null);

        void TC_DrawChangeViews();

        void TC_forceRecovery();

        void TC_SetTechData(BaseControl tech, bool refreshData = false);

        /// <summary>
        /// Two overloads: a double is formatted together with a symbol, while a long is formatted
        /// with no symbol.
        /// </summary>
        string TC_ValueFormat(double dval, string symbol);

        string TC_ValueFormat(long lval);

        void TC_GetSymbolInfo(string symbol);

        string TC_GetSymbolName(string symbol);

        long TC_TradeFormat(string sprice, string symbol = "");

        /// <summary>
        /// Returns object because the GlobalSettingType argument can name an integer, double,
        /// boolean or brush setting.
        /// </summary>
        object TC_getGlobalBinding(GlobalSettingType type, string skey, string value);

        /// <summary>
        /// Binds the dependency property dp of control to the setting named by Key. BindConvert is
        /// optional and null by default.
        /// </summary>
        void TC_SetGlobalBinding(FrameworkElement control, DependencyProperty dp, GlobalSettingKey Key, IValueConverter BindConvert = null);

        /// <summary>
        /// A BlockingCollection lets one thread add ints while another blocks until it can take
        /// one.
        /// </summary>
        BlockingCollection<int> TC_KeyRL { get; }

        void TC_DockMode(bool isDockModeVisible);

        List<string> TC_symbolList { get; }

        /// <summary>
        /// A System.Threading.Mutex is acquired with WaitOne and must be released with ReleaseMutex
        /// by the thread that holds it.
        /// </summary>
        System.Threading.Mutex M_QuoteData { get; }
    }
}
