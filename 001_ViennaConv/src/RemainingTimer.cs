using System;
using System.Diagnostics;

namespace ViennaConv
{
    /// <summary>
    /// RemainingTimer estimates the time left of a job from the elapsed time and the position
    /// reached. TargetValue is the full length in seconds, Mark records the position in seconds,
    /// and ToString gives the estimate as hh:mm:ss.
    /// </summary>
    public class RemainingTimer
    {
        private readonly Stopwatch watch = new Stopwatch();
        private readonly object sync = new object();
        private double position = 0d;
        private double elapsedAtMark = 0d;

        public double TargetValue { get; set; }

        /// <summary>
        /// This starts the timing again from zero and forgets the last mark.
        /// </summary>
        public void Start()
        {
            lock (sync)
            {
                position = 0d;
                elapsedAtMark = 0d;
                watch.Restart();
            }
        }

        public void Mark(double position)
        {
            lock (sync)
            {
                if (!watch.IsRunning)
                {
                    watch.Start();
                }
                this.position = position;
                elapsedAtMark = watch.Elapsed.TotalSeconds;
            }
        }

        public void StopAndReset()
        {
            lock (sync)
            {
                watch.Reset();
                position = 0d;
                elapsedAtMark = 0d;
                TargetValue = 0d;
            }
        }

        /// <summary>
        /// The rate so far (position per elapsed second) gives the time for the rest. Example: 30 s
        /// of a 120 s target done in 10 s leaves 90 / 3 = 30 s, shown as "00:00:30". Before the
        /// first mark the time is unknown and "--:--:--" is shown.
        /// </summary>
        public override string ToString()
        {
            lock (sync)
            {
                if (position <= 0d || elapsedAtMark <= 0d || TargetValue <= 0d)
                {
                    return "--:--:--";
                }
                double rest = Math.Max(TargetValue - position, 0d) * elapsedAtMark / position;
                TimeSpan remaining = TimeSpan.FromSeconds(Math.Round(rest));
                return string.Format("{0:00}:{1:00}:{2:00}", (int)remaining.TotalHours, remaining.Minutes, remaining.Seconds);
            }
        }
    }
}
