using System;

namespace PrinoVex.Helpers
{
    internal class TriggerOnDelayCompleted
    {
        private readonly System.Timers.Timer _Timer;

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
        }

        public void Stop()
        {
            _Timer.Stop();
        }
    }
}
