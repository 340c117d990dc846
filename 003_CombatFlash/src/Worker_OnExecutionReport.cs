/*
 * Runs the view model's report dequeuing on a background thread, one call per Resume signal, until
 * Stop ends the loop and joins the thread.
 */
using CombatFlash.ViewModels;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

class Worker_OnExecutionReport
{
    private Thread _thread;
    private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
    /// <summary>
    /// Starts signaled, so the first DequeueReport runs without a Resume; each wait consumes the
    /// signal.
    /// </summary>
    private AutoResetEvent _pauseEvent = new AutoResetEvent(true);
    private CombatFlashViewModel viewModel;

    public Worker_OnExecutionReport(CombatFlashViewModel vm)
    {
        viewModel = vm;
    }

    public void Job()
    {
        do
        {
            _pauseEvent.WaitOne(Timeout.Infinite);
            viewModel.DequeueReport();

        } while (!_shutdownEvent.WaitOne(0));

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

    public void Stop()
    {
        _shutdownEvent.Set();
        // Wakes a thread blocked on the pause wait; it makes one more DequeueReport, then sees the
        // shutdown flag and exits.
        _pauseEvent.Set();
        _thread.Join();
    }

}
