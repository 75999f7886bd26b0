/*
 * Counts down a fixed Duration that can be paused and resumed, raising Alarm once the running time
 * adds up to it. A Stopwatch holds the time spent running; Tick starts a fresh DispatcherTimer for
 * what remains, and Wait stops both and drops the timer. A 10 s timer paused after 4 s and resumed
 * gets a 6 s interval. The DispatcherTimer runs on the dispatcher of the thread that calls Tick.
 */
using System;
using System.Diagnostics;
using System.Windows.Threading;

namespace Caldafen.Bigbox.Utils.Fu
{
    internal class PauseableTimer
    {
        private DispatcherTimer _timer;
        private readonly Stopwatch _elapsed;
        private readonly TimeSpan _duration;

        public event EventHandler Alarm;

        public PauseableTimer(TimeSpan duration)
        {
            _duration = duration;
            _elapsed = new Stopwatch();
        }    // ctor

        public TimeSpan Duration
        {
            get { return _duration; }
        }    // Duration

        public TimeSpan Remaining
        {
            get
            {
                TimeSpan rem = _duration - _elapsed.Elapsed;
                return rem > TimeSpan.Zero ? rem : TimeSpan.Zero;
            }
        }    // Remaining

        public void Reset()
        {
            Wait();
            _elapsed.Reset();
        }    // Reset

        public void Restart()
        {
            Reset();
            Tick();
        }    // Restart

        public void Tick()
        {
            // Does nothing while already running or when nothing remains, so after Alarm it must
            // be Reset or Restarted to run again.
            if (_timer == null)
            {
                TimeSpan rem = Remaining;
                if (rem > TimeSpan.Zero)
                {
                    _timer = new DispatcherTimer();
                    _timer.Interval = rem;
                    _timer.Tick += OnTick;
                    _timer.Start();
                    _elapsed.Start();
                }
            }
        }    // Tick

        public void Wait()
        {
            if (_timer != null)
            {
                _elapsed.Stop();
                _timer.Stop();
                _timer = null;
            }
        }    // Wait

        /// <summary>
        /// Wait runs first, so the timer fires only once and the elapsed time stops before handlers
        /// run.
        /// </summary>
        private void OnTick(Object sender, EventArgs e)
        {
            Wait();
            Alarm?.Invoke(this, e);
        }    // OnTick
    }    // PauseableTimer
}    // Caldafen.Bigbox.Utils.Fu
