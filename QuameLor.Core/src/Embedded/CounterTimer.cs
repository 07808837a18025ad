/*
 * Wraps a Windows Forms timer that counts its own ticks and hands the running count to the
 * attached handler on each tick. The timer starts disabled. StartTicking attaches a handler and
 * starts it. Stop pauses it without resetting the count.
 */
using System;
using Timer = System.Windows.Forms.Timer;

namespace Embedded
{
    internal class CounterTimer : IDisposable
    {
        private Timer _timer;
        private int _counter;

        internal CounterTimer(int interval) { _counter = 0; _timer = new Timer() { Interval = interval, Enabled = false }; _timer.Tick += HandleTimerTick; }

        private event CounterTickDelegate Ticked;

        internal int TickInterval { get { return _timer.Interval; } }

        /// <summary>
        /// A call while the timer is already running returns early, so its handler is never
        /// attached.
        /// </summary>
        internal void StartTicking(CounterTickDelegate handler) { if (_timer.Enabled) return; Ticked += handler; _timer.Start(); }

        internal void Stop() { var timer = _timer; if (null == timer) return; timer.Stop(); }

        public void Dispose() { Stop(); _timer = null; Ticked = null; _counter = 0; }

        private void HandleTimerTick(object sender, EventArgs e) { _counter++; var handler = Ticked; if (null == handler) return; handler(this, _counter); }

        internal delegate void CounterTickDelegate(CounterTimer sender, int counter);
    }
}
