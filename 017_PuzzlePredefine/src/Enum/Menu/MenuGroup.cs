namespace Puzzle.Predefine.Enum.Menu
{
    /// <summary>
    /// Menu group a widget is listed under; menus list groups in value order and never list None.
    /// </summary>
    public enum MenuGroup
    {
        None = 0,
        All,
        Function,
        TPFunction,
    }
}
