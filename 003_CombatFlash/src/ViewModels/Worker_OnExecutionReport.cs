/*
 * Runs CombatFlashViewModel.DequeueReport on a dedicated thread, one call per wake-up. The pause
 * event starts signalled, so the first call happens at once; after that each Resume releases
 * exactly one more call, and several Resumes made before the next wait collapse into one. Start
 * must come before Stop, because Stop joins the thread.
 */
using System.Linq;
using System.Windows;
using System.Threading;

using System.Windows.Threading;
using System.Collections.Concurrent;

using Newtonsoft.Json;

using Prism.Mvvm;

namespace CombatFlash.ViewModels
{
    #region execution
    internal class Worker_OnExecutionReport
    {
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private Thread _thread;
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        CombatFlashViewModel viewModel;
        public Worker_OnExecutionReport(CombatFlashViewModel vm)
        {
            this.viewModel = vm;
        }
        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);

                viewModel.DequeueReport();
            }
            while (!_shutdownEvent.WaitOne(0));
        }
        public void Start()
        {
            // Threads created this way are foreground by default, so a worker blocked on the pause
            // event keeps the process alive until Stop runs.
            _thread = new Thread(Job);
            _thread.Start();
        }
        public void Resume()
        {
            _pauseEvent.Set();
        }
        public void Stop()
        {
            _shutdownEvent.Set();
            // Setting the pause event wakes a blocked loop, which makes one last DequeueReport
            // call, sees the shutdown event and exits. Join then waits for that call to finish.
            _pauseEvent.Set();
            _thread.Join();
        }
    }
    #endregion execution
}
