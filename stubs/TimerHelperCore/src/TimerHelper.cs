// Stand-in for TimerHelperCore.TimerHelper (served by no registry), used by 031_PlayerLog PlayerLogView to pulse
// the loading progress bar: raises TimerEvent on a pool thread every interval until Stop().
using System;
using System.Threading;

namespace TimerHelperCore
{
	public class TimerHelper : IDisposable
	{
		private readonly object _sync = new object ();
		private Timer _timer;
		private bool _runOnce;

		public event EventHandler TimerEvent;

		/// <summary>Starts (or restarts) the timer; with runOnce the event is raised a single time.</summary>
		public void Start (TimeSpan interval, bool runOnce)
		{
			lock (_sync) {
				StopTimer ();
				_runOnce = runOnce;
				_timer = new Timer (OnTick, null, interval, runOnce ? Timeout.InfiniteTimeSpan : interval);
			}
		}

		public void Stop ()
		{
			lock (_sync)
				StopTimer ();
		}

		public void Dispose ()
		{
			Stop ();
		}

		private void StopTimer ()
		{
			if (_timer != null) {
				_timer.Dispose ();
				_timer = null;
			}
		}

		private void OnTick (object state)
		{
			lock (_sync) {
				if (_timer == null)
					return;
				if (_runOnce)
					StopTimer ();
			}
			var handler = TimerEvent;
			if (handler != null)
				handler (this, EventArgs.Empty);
		}
	}
}
