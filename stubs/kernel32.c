/*
 * Stand-in for Windows' Kernel32.dll, which Win32.Util.HiPerfTimer calls through DllImport.
 * It holds only the two functions the timer calls, counting from the machine's monotonic clock
 * in nanoseconds. src/ParserNet.csproj builds it with gcc when not on Windows.
 */
#include <stdint.h>
#include <time.h>

/* Win32 BOOL: non-zero on success. */
int QueryPerformanceCounter(int64_t *count)
{
    struct timespec now;
    if (clock_gettime(CLOCK_MONOTONIC, &now) != 0)
    {
        return 0;
    }
    *count = (int64_t)now.tv_sec * 1000000000 + now.tv_nsec;
    return 1;
}

/* The counter's ticks per second. */
int QueryPerformanceFrequency(int64_t *frequency)
{
    *frequency = 1000000000;
    return 1;
}
