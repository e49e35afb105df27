using System;

namespace PrinoVex.Helpers
{
    internal class TriggerOnDelayCompleted
    {
        private readonly System.Timers.Timer _Timer;

        public TriggerOnDelayCompleted() : this(1000) { }

        /// <summary>
        /// The timer fires once per start; interval is the default delay in milliseconds.
        /// </summary>
        public TriggerOnDelayCompleted(int interval)
        {
            // An interval of 0 gives no default delay: the caller passes one to each SetDelay.
            _Timer = new System.Timers.Timer { AutoReset = false };
            if (interval > 0) _Timer.Interval = interval;
            _Timer.Elapsed += (_, _) => RaiseDelayCompleted();
        }

        public TriggerOnDelayCompleted(int interval, Action onDelayCompleted) : this(interval) => OnDelayCompleted += onDelayCompleted;

        public void SetDelay(int interval) => Restart(interval);

        /// <summary>
        /// Starts the delay again with the last interval.
        /// </summary>
        public void SetDelay() => Restart((int)_Timer.Interval);

        public void Cancel() => Stop();

        public event Action? OnDelayCompleted;

        public void Restart(int interval)
        {
            // Stopping first discards elapsed time so the delay restarts in full; interval is
            // milliseconds and must be positive.
            _Timer.Stop();
            _Timer.Interval = interval;
            _Timer.Start();
        }

        public event DelayCompletedHandler? DelayCompleted;

        public delegate void DelayCompletedHandler(TriggerOnDelayCompleted source, EventArgs args);

        private void RaiseDelayCompleted()
        {
            DelayCompleted?.Invoke(this, null!);
            OnDelayCompleted?.Invoke();
        }

        public void Stop()
        {
            _Timer.Stop();
        }
    }
}
