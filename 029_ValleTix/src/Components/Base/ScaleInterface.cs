/*
 * Contract for the vertical scale that sits beside a chart row. Implementers draw scale marks from
 * a maximum, minimum and count onto their own canvas, place TagItem labels on it, and turn a
 * vertical offset into a scale label. They also bind colors and tags on Path shapes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using ValleTix.Controller;

namespace ValleTix.Components.Base {
    public interface ScaleInterface {
        MultiMainControl mainCtrl { get; set; }

        Visibility Visibility { get; set; }

        int TC_row { get; set; }

        int TC_Decimal { get; set; }

        double TC_Max { get; }

        double TC_Min { get; }

        int TC_ScaleCount { get; }

        string TC_OrderPrice { get; }

        Canvas TC_ItemCanva { get; }

        void TC_SetComponent(int type, string param);

        void TC_DrawScale(double max, double min, int count);

        void TC_DrawItem(Dictionary<string, string> param);

        void TC_PutTagItem(UserControl item, int type = 1);

        void DrawInfo(double dy, TagItem titem = null, bool isOrder = false);

        /// <summary>
        /// Takes the same vertical offset dy that DrawInfo receives and returns the reading as
        /// text, not as a number.
        /// </summary>
        string TC_getScaleValue(double dy);

        void TC_ClearView();

        void TC_Close();

        void SetPathColorBinding(Path drawPath);

        void SetPathTagBinding(Path drawPath);
    }
}
