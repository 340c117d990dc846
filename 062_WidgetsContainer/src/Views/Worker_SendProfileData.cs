/*
 * Drives the control's static DequeueSendProfileData from a dedicated thread. The pause event
 * starts signalled, so one call runs right after Start, and each Resume allows one more. The
 * thread is created with default settings, so it is a foreground thread and runs until Stop ends
 * it.
 */
using I4Framework;
using Newtonsoft.Json.Linq;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using WidgetsContainer.ViewModels;
using WPF.MDI;
using Application = System.Windows.Application;
using Control = System.Windows.Controls.Control;
using Point = System.Windows.Point;
using Timer = System.Threading.Timer;

namespace WidgetsContainer.Views
{
    class Worker_SendProfileData
    {
        private Thread _thread;
        private System.Threading.ManualResetEvent _shutdownEvent = new System.Threading.ManualResetEvent(false);
        private System.Threading.AutoResetEvent _pauseEvent = new System.Threading.AutoResetEvent(true);

        public Worker_SendProfileData()
        {
        }

        public void Job()
        {
            do
            {
                // The AutoResetEvent clears after each release, so a burst of several Resume calls
                // made before the wait is reached still yields one pass.
                _pauseEvent.WaitOne(Timeout.Infinite);
                WidgetsContainerControl.DequeueSendProfileData();
            }
            while (!_shutdownEvent.WaitOne(0));
        }

        public void Start()
        {
            _thread = new Thread(Job);
            _thread.Start();
        }

        public void Resume()
        {
            _pauseEvent.Set();
        }

        /// <summary>
        /// The pause event is also set so that a waiting thread wakes and makes one final call.
        /// After that it sees the shutdown flag and leaves, letting Join return.
        /// </summary>
        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
    }
}
