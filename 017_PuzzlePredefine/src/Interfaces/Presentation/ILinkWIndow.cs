/*
 * ILinkWIndow has the same CombineGUID and LinkChannel as IComponentControl, but lets LinkChannel
 * be set and adds StartWork, StopWork and matching events. IMasterUserControl holds hooks for a
 * floating window.
 */
using Puzzle.Predefine.Enum;
using System;
using System.ComponentModel;

namespace Puzzle.Predefine.Interfaces.Presentation
{
    public interface ILinkWIndow
    {
        event Action OnLinkChannelChanged;

        event Action OnStopWork;

        event Action OnStartWork;

        Guid CombineGUID { get; }

        LinkChannelEnum LinkChannel { get; set; }

        void StartWork();

        void StopWork();
    }

    public interface IMasterUserControl
    {
        System.Windows.Window ParentFloatingWindow { get; set; }

        string ServiceGUID { get; }

        void SetCompositeGroupID(string groupServiceID);

        void OnFloatingWindowFirstShow(object parameter);

        /// <summary>
        /// Has the Window.Closing handler signature, so setting e.Cancel to true cancels the close.
        /// </summary>
        void OnFloatingWindowClosing(object sender, CancelEventArgs e);
    }
}
