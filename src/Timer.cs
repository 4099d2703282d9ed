/*
 * Static stopwatch shared by the whole process: call StartTimer, then EndTimer, then Timediff for
 * the elapsed milliseconds between them.
 */
using System;

namespace QBSearchIndexer
{
    class Timer
    {
        static DateTime startTime;
        static DateTime endTime;

        static double timeDiff;

        public static void StartTimer()
        {
            startTime = DateTime.Now;
        }

        public static void EndTimer()
        {
            endTime = DateTime.Now;
        }

        public static double Timediff()
        {
            // Uses local DateTime.Now, so clock changes between the calls skew the result. Before
            // any call both times are default, giving 0.
            timeDiff = (endTime - startTime).TotalMilliseconds;
            return timeDiff;
        }
    }
}
