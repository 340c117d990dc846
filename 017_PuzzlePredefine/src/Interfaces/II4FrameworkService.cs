namespace Puzzle.Predefine.Interfaces
{
    /// <summary>
    /// 提供 I4Framwork 相關操作
    /// </summary>
    public interface II4FrameworkService
    {
        /// <summary>  啟動參照的I4視窗 </summary>
        /// <param name="name">在ModuleInitializerService裡加入註冊的module名稱</param>
        void StartChildWindow(string name);
        /// <summary>
        /// Each Exec method takes a name or an executable to launch. GetAppCommonProperty returns
        /// strDefaultValue when the key is not found.
        /// </summary>
        void ExecI4App(string name);
        void ExecMCApp(string exe);
        string GetAppCommonProperty(string strKey, string strDefaultValue = "");
    }
}
