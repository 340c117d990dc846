namespace Puzzle.Predefine.Interfaces
{
    /// <summary>
    /// 在MasterWidget 中有處理兩種模式, ParentRegionName,AddToRegion, 鈉 Widget也要有
    /// </summary>
    public interface IAddNewTabWidget
    {
        /// <summary>
        /// 在 AddNewTab 的時候，會呼叫
        /// </summary>
        /// <param name="mdiWindow"></param>
        /// <param name="parameter"></param>
        void SetNewTabParameter(IMdiWindow mdiWindow, object parameter);
    }

}
