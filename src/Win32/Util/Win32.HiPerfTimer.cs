/*
 * Times intervals with the Windows high-resolution performance counter through P/Invoke: Start and
 * Stop record raw counter readings, Duration is their difference in counter ticks, and
 * DurationSeconds divides by the frequency read once in the static constructor.
 */
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace Win32.Util
{
    public class HiPerfTimer
    { 
        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceCounter( out long lpPerformanceCount); 
        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceFrequency(out long lpFrequency); 
 
        protected static long _frequency;
        protected long _startTime;
        protected long _endTime;
 
        /// <summary>
        /// Runs once before first use; a failure throws Win32Exception, which surfaces as a
        /// TypeInitializationException on that first use.
        /// </summary>
        static HiPerfTimer()
        {
            if (!QueryPerformanceFrequency(out _frequency))
            { 
                throw new Win32Exception(); 
            } 
        } 
 
        public static long Frequncy
        {
            get
            {
                return _frequency;
            }
        } 
 
        public static long Time
        { 
            get 
            { 
                long time;
                if (!QueryPerformanceCounter(out time)) 
                {
                    throw new Win32Exception();
                }
                return time; 
            } 
        } 
 
        public void Start()
        {
            _startTime = Time;
        }
 
        public long Stop()
        {
            _endTime = Time; 
            return Duration; 
        } 
 
        public long Duration
        {
            get
            {
                return _endTime - _startTime; 
            } 
        } 
 
        /// <summary>
        /// For example 5,000,000 ticks at a frequency of 10,000,000 per second give 0.5 seconds.
        /// </summary>
        public double DurationSeconds
        {
            get
            {
                return (double)Duration / _frequency;
            }
        }
    }
}
