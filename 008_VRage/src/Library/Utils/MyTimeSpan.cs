/*
 * Measures intervals in stopwatch ticks: MyGameTimer's stopwatch starts when the timer is created,
 * Elapsed wraps its ticks, and subtracting two readings gives the interval between them.
 */
using System.Diagnostics;

namespace VRage.Library.Utils
{
    /// <summary>
    /// A time span in stopwatch ticks.
    /// </summary>
    public struct MyTimeSpan
    {
        public readonly long Ticks;

        public MyTimeSpan(long stopwatchTicks)
        {
            Ticks = stopwatchTicks;
        }

        public double Milliseconds
        {
            // Ticks divided by ticks per second gives seconds. For example, 25,000 ticks at a
            // frequency of 10,000,000 gives 2.5 ms. Using 1000.0 makes the arithmetic double, so
            // sub-millisecond fractions are kept.
            get { return Ticks * 1000.0 / Stopwatch.Frequency; }
        }

        public static MyTimeSpan operator -(MyTimeSpan a, MyTimeSpan b)
        {
            return new MyTimeSpan(a.Ticks - b.Ticks);
        }
    }

    /// <summary>
    /// Time since the timer was made.
    /// </summary>
    public class MyGameTimer
    {
        private readonly Stopwatch m_stopwatch = Stopwatch.StartNew();

        public MyTimeSpan Elapsed
        {
            get { return new MyTimeSpan(m_stopwatch.ElapsedTicks); }
        }
    }
}
