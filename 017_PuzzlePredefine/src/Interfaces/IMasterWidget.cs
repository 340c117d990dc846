using System;

namespace Puzzle.Predefine.Interfaces
{
    /// <summary>
    /// 每個SCID 都會有m_active_window用來儲存最後活動視窗 (IMdiChildAppendContent)
    /// IMdiWindow 則是為了在Widget 使用RadMdiWindow 功能，方便外面Libary 透過IMdiWindow 來做事
    /// </summary>
    public interface IMasterWidget : IDisposable, IChannelObject, IWidget
    {
        /// <summary>
        /// Saves and restores the widget's state as a single string. SetSettingString should accept
        /// whatever GetSettingString produced.
        /// </summary>
        string GetSettingString();

        void SetSettingString(string setting);
    }
}
