using System;
using System.Diagnostics;
using System.Threading;

namespace Sandbox.Engine.Platform
{
    /// <summary>
    /// Calls the tick once per step, sleeping out the rest of each step, until IsDone is set.
    /// </summary>
    public class FixedLoop
    {
        private readonly Stopwatch m_timer;
        private readonly TimeSpan m_tickTime;

        public bool IsDone;

        public FixedLoop(Stopwatch timer, TimeSpan? tickTime)
        {
            m_timer = timer ?? new Stopwatch();
            m_tickTime = tickTime ?? TimeSpan.FromSeconds(1.0 / 60);
        }

        public void Run(Action tick)
        {
            m_timer.Start();
            var next = m_timer.Elapsed;
            while (!IsDone)
            {
                tick();
                next += m_tickTime;
                var wait = next - m_timer.Elapsed;
                if (wait > TimeSpan.Zero)
                    Thread.Sleep(wait);
                else
                    next = m_timer.Elapsed;
            }
        }
    }
}
