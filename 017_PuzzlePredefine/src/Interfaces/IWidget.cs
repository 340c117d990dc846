namespace Puzzle.Predefine.Interfaces
{
    /// <summary>
    /// MasterWidget  包在 RadDocking的RadPane之外的RadTabControl內，該 Widget內可以含有 MdiWindow
    /// MasterWidget 包含AppendContent  UserControl is member,
    /// </summary>
    public interface IWidget
    {
        /// <summary>
        /// IMdiWindow 只是 Puzzle.Predefine interface的一部此物件會由 Puzzle.UI存取，
        /// 其中 KRadMdiWindowAdapter 會實作IMdiWindow interface </summary>
        IMdiWindow MdiWindow { get; }

        /// <summary>
        /// Lets the host inject the window adapter after the widget has been constructed.
        /// </summary>
        void SetMdiWindow(IMdiWindow mdiWindow);
    }
}
