using System;
using System.Threading;

namespace Plugin.SEM.Infrastructure.Shared
{
    /// <summary>
    /// Raises Elapsed once after a burst of Raise calls: the first call starts the interval, later ones within it
    /// join it.
    /// </summary>
    public class RateLimiter
    {
        private readonly Timer timer;
        private readonly TimeSpan interval;
        private int pending;

        public RateLimiter(TimeSpan interval)
        {
            this.interval = interval;
            timer = new Timer(_ =>
            {
                Interlocked.Exchange(ref pending, 0);
                Elapsed?.Invoke(this, EventArgs.Empty);
            });
        }

        public event EventHandler Elapsed;

        public void Raise()
        {
            if (Interlocked.Exchange(ref pending, 1) == 0)
            {
                timer.Change(interval, Timeout.InfiniteTimeSpan);
            }
        }
    }
}
