/*
 * Contract for one technical indicator. It knows its row, container, period and chart type, and
 * draws onto its own canvas against a linked ScaleInterface. It loads data, with or without
 * refreshing, and reports its parameters as a string. It can also show a settings window and
 * items, handle drawn lines and caching, take live bars, and be cleared or closed.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace ValleTix.Components.Base
{
    public interface TechInterface
    {
        bool TC_IsOnlyOne { get; }

        /// <summary>
        /// The setter lets the scale linked to this indicator be replaced after it is created.
        /// </summary>
        ScaleInterface TC_ScaleInterface { get; set; }

        int TC_row { get; set; }

        int TC_Container { get; set; }

        string TC_Period { get; set; }

        int ChartType { get; set; }

        Canvas TC_Tech_Canvas { get; }

        void TC_SetComponent(string param);

        void TC_DrawTech();

        void TC_SetTechData(bool refreshData);

        string TC_GetParameter();

        UserControl TC_ShowSettingWindow();

        ParamControl TC_ShowSettingItem(int idx);

        List<InfoItem> TC_AddInfoItemList(string strSymbolList);

        void TC_ShowInfo(int idx);

        void TC_LineCommand(int lineType);

        void TC_putDrawLine(string[] paramAry);

        void TC_CacheData(string skey);

        void TC_ClearView(bool IscboMins = false);

        void TC_Close();

        void TC_RedrawLastBar(string symbol);

        void TC_SetRealTimeData(bool isAdd = false);
    }
}
