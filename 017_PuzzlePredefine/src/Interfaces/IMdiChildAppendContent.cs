using System;

namespace Puzzle.Predefine.Interfaces
{
    /// <summary>
    /// AppendContent 用在RadTabControl
    /// </summary>
    public interface IMdiChildAppendContent : IWidget, IChannelObject, IDisposable
    {
        /// <summary>
        /// 有些是activate 使FocusMangaer.FocusedElement有其視窗, 所以要做以下的動作
        /// </summary>
        void SetFocus();

        /// <summary>
        /// These flags mark how the content was hosted, as append content or as a new tab.
        /// ResetState clears per-session state.
        /// </summary>
        bool IsAppendContent { get; set; }

        bool IsAddNewTab { get; set; }

        void ResetState();
    }
}
