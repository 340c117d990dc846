using CefSharp;

namespace DockWebCef2
{
    /// <summary>
    /// The keyboard handler the chart's browser is given; the page's keys keep their default handling.
    /// </summary>
    public class CEFKeyBoardHandler : IKeyboardHandler
    {
    }
}
