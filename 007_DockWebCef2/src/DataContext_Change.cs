using System.Threading;

namespace DockWebCef2
{
    /// <summary>
    /// Runs the chart's DataContextChange off the UI thread: Start for the first queued value,
    /// Resume for each later one; one pass at a time.
    /// </summary>
    public class DataContext_Change
    {
        private readonly TVChart m_chart;

        public DataContext_Change(TVChart chart)
        {
            m_chart = chart;
        }

        public void Start()
        {
            ThreadPool.QueueUserWorkItem(Run);
        }

        public void Resume()
        {
            Start();
        }

        private void Run(object state)
        {
            lock (this)
                m_chart.DataContextChange(state);
        }
    }
}
