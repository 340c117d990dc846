/*
 * Runs a caller-supplied action on a dedicated thread in a pause/resume loop. The pause event
 * starts signalled, so the first pass runs as soon as Start is called. After that, each pass waits
 * for Resume. Stop signals shutdown and wakes the thread, then joins it.
 */
using I4Framework;
using Newtonsoft.Json.Linq;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using System;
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
    class Worker_OpenFlashOrderBox
    {
        private Thread _thread;
        private Action _Action;

        private System.Threading.ManualResetEvent _shutdownEvent = new System.Threading.ManualResetEvent(false);
        private System.Threading.AutoResetEvent _pauseEvent = new System.Threading.AutoResetEvent(true);

        public Worker_OpenFlashOrderBox(Action action)
        {
            _Action = action;
        }

        public void Job()
        {
            do
            {
                // An AutoResetEvent resets itself after releasing the wait, so each Resume allows
                // exactly one more invocation.
                _pauseEvent.WaitOne(Timeout.Infinite);
                _Action.Invoke();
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
        /// If the thread is waiting, setting the pause event wakes it for one last invocation
        /// before it sees shutdown and exits; Join blocks until then.
        /// </summary>
        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
    }
}
