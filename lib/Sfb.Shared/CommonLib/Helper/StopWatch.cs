using System.Diagnostics;

namespace CommonLib.Helper
{
    /// <summary>
    /// Measures running time.
    /// </summary>
    public class StopWatch
    {
        private readonly Stopwatch stopwatch = new Stopwatch();

        /// <summary>
        /// Gets a value indicating whether the watch is running.
        /// </summary>
        public bool IsRunning => this.stopwatch.IsRunning;

        /// <summary>
        /// Starts or resumes measuring.
        /// </summary>
        public void Start() => this.stopwatch.Start();

        /// <summary>
        /// Stops measuring.
        /// </summary>
        public void Stop() => this.stopwatch.Stop();

        /// <summary>
        /// Stops measuring and sets the elapsed time to zero.
        /// </summary>
        public void Reset() => this.stopwatch.Reset();
    }
}
