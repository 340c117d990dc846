/*
 * Contract for a chart container that handles mouse enter, leave and move, shows or hides a
 * crosshair, and reports the index under the mouse.
 */
namespace ValleTix.Container
{
    public interface ValleTixControlInterface
    {
        int itype { get; set; }
        int iContainerType { get; }
        double BorderScaleWidth { set; }
        void canvas_MouseEnter();
        void canvas_MouseLeave();
        void canvas_MouseMove();
        void showCross(bool m_visible, bool isDrag = false);
        int GetMouseIdx { get; }
    }
}
