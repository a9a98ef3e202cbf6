/*
 * Times a 50 ms sleep: Stop returns the Duration count, DurationSeconds is that count over
 * Frequncy, and the clock read by Time moves forward.
 */
using System.Threading;
using Win32.Util;

namespace ParserNet.Tests
{
    public class TimerTests
    {
        [Fact]
        public void TimerMeasuresASpan()
        {
            var timer = new HiPerfTimer();
            long before = HiPerfTimer.Time;

            timer.Start();
            Thread.Sleep(50);
            long stopped = timer.Stop();

            Assert.True(timer.Duration > 0);
            Assert.Equal(timer.Duration, stopped);
            Assert.Equal((double)timer.Duration / HiPerfTimer.Frequncy, timer.DurationSeconds);
            // The upper bound of 5 s leaves room for a slow machine.
            Assert.InRange(timer.DurationSeconds, 0.04, 5);
            Assert.True(HiPerfTimer.Time > before);
        }
    }
}
