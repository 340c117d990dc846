using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Runtime.CompilerServices;
using GarviRex;
using System.Timers;
using System.Threading;
using Point = System.Windows.Point;
using TWStockHeatmap.Models;
using TWStockHeatmap.Action;
using TWStockHeatmap.Core;
using SizeConverter = TWStockHeatmap.Converter.SizeConverter;

namespace TWStockHeatmap.ViewModels
{
    #region - 執行工作 -
	/// <summary>
	/// Runs DataUpdate repeatedly on its own thread. Call Start once before Resume or Stop, because
	/// Stop joins the thread that Start created.
	/// </summary>
	public class	Worker_Update
	{
        private TWStockHeatmapViewModel	ViewModel;
		private Thread				_thread;
		private ManualResetEvent	_shutdownEvent	= new ManualResetEvent(false);
		/// <summary>
		/// Starts signalled, so the first pass runs at once. Being auto-reset, each wait consumes
		/// the signal, so every later pass needs one Resume.
		/// </summary>
		private AutoResetEvent		_pauseEvent		= new AutoResetEvent(true);

		public Worker_Update(TWStockHeatmapViewModel ViewModel)
		{
			this.ViewModel = ViewModel;
		}

		public void	Job()
		{
			do
			{
				//  Thread will pause here if signalled
				_pauseEvent.WaitOne(Timeout.Infinite);
				ViewModel.DataUpdate(null);
			}
			// If not signalled to shut down, do it all again...
			while (!_shutdownEvent.WaitOne(0));
		}

		public void	Start()
		{
			_thread = new Thread(Job);
			_thread.Start();
		}

		public void	Resume()
		{
			_pauseEvent.Set();
		}

		public void	Stop()
		{
			// Shutdown is set before the thread is woken, so the single pass that follows ends the
			// loop. Join then blocks until that DataUpdate returns.
			_shutdownEvent.Set();
			_pauseEvent.Set();
			_thread.Join();
		}
	}

	/// <summary>
	/// Same start, resume and stop protocol as Worker_Update, driving TreemapUpdate.
	/// </summary>
	public class	Worker_Treemapping
	{
        private TWStockHeatmapViewModel ViewModel;
		private Thread				_thread;
		private ManualResetEvent	_shutdownEvent	= new ManualResetEvent(false);
		private AutoResetEvent		_pauseEvent		= new AutoResetEvent(true);

		public Worker_Treemapping(TWStockHeatmapViewModel ViewModel)
		{
			this.ViewModel = ViewModel;
		}

        public void Job()
        {
            do
            {
                //  Thread will pause here if signalled
                _pauseEvent.WaitOne(Timeout.Infinite);
                ViewModel.TreemapUpdate(null);
            }
            // If not signalled to shut down, do it all again...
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

        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
	}

	/// <summary>
	/// Same protocol again, driving ShowToolTip.
	/// </summary>
	public class Worker_ToolTip
	{
        private TWStockHeatmapViewModel ViewModel;
        private Thread _thread;
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public Worker_ToolTip(TWStockHeatmapViewModel ViewModel)
        {
            this.ViewModel = ViewModel;
        }

        public void Job()
        {
            do
            {
                //  Thread will pause here if signalled
                _pauseEvent.WaitOne(Timeout.Infinite);
                ViewModel.ShowToolTip(null);
            }
            // If not signalled to shut down, do it all again...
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

        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
	}
    #endregion
}
