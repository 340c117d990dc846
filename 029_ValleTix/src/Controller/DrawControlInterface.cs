/*
 * Contract for the line-drawing controller. It holds the current line type, width and color and
 * the component and control being drawn on. It also keeps BaseDrawLine classes, added and looked
 * up by integer type.
 */
using System.Collections.Generic;
using System.Windows.Media;
using ValleTix.Components.Base;
using ValleTix.DrawLine;

namespace ValleTix.Controller {
    public interface DrawControlInterface {

        int TC_DrawLineType { get; set; }

        int TC_DrawLineWidth { get; set; }

        SolidColorBrush TC_DrawLineColor { get; set; }

        string TC_changeRangeMsgID { get; }

        string TC_DrawType { get; }

        TechInterface TC_DrawLineComponent { get; set; }

        BaseControl TC_DrawLineControl { get; set; }

        void TC_AddLineClass(int type, BaseDrawLine lineComponent);

        BaseDrawLine TC_DrawLineClass(int type);

        List<string> TC_LoadLineList();
    }
}
