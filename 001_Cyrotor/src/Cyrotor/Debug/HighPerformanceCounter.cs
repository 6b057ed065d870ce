namespace Cyrotor.Debug
{
    /// <summary>
    /// Measures time with the high resolution timer: Start and Stop add the time in between to
    /// Duration (in seconds) and count one call; Clear keeps the totals as the "last clear" figures
    /// and starts again from zero.
    /// </summary>
    public struct HighPerformanceCounter
    {
        private static double secondsPerTick = 1.0 / System.Diagnostics.Stopwatch.Frequency;

        private long startTimestamp;

        private long ticks;

        public bool Started { get; private set; }

        public int Count { get; private set; }

        public double Duration
        {
            get { return this.ticks * HighPerformanceCounter.secondsPerTick; }
        }

        public int CountLastClear { get; private set; }

        public double DurationLastClear { get; private set; }

        public double DurationPerCallLastClear
        {
            get { return this.CountLastClear > 0 ? this.DurationLastClear / this.CountLastClear : 0.0; }
        }

        public static void InitFreq()
        {
            HighPerformanceCounter.secondsPerTick = 1.0 / System.Diagnostics.Stopwatch.Frequency;
        }

        public void Start()
        {
            this.startTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
            this.Started = true;
        }

        public void Stop()
        {
            if (!this.Started)
            {
                return;
            }

            this.ticks += System.Diagnostics.Stopwatch.GetTimestamp() - this.startTimestamp;
            this.Count++;
            this.Started = false;
        }

        public void Clear()
        {
            this.DurationLastClear = this.Duration;
            this.CountLastClear = this.Count;
            this.ticks = 0;
            this.Count = 0;
        }
    }
}
