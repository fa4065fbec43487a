using System;
using System.Timers;

namespace PhotoInsightCore
{
    /// <summary>Calls back every period, from Start until Stop.</summary>
    public class Scheduler : IDisposable
    {
        private readonly Timer timer;

        public Scheduler(Action callback, int periodInSeconds)
        {
            timer = new Timer(periodInSeconds * 1000.0) {AutoReset = true};
            timer.Elapsed += (sender, args) => callback();
        }

        public bool IsStarted => timer.Enabled;

        public void Start()
        {
            timer.Start();
        }

        public void Stop()
        {
            timer.Stop();
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
