/*
 * Supplies the server's notion of UTC now as ticks or DateTime. Normally it is the local clock
 * plus clientTimeOffsetTicks, which UpdateServerTime sets from a server Unix time and
 * OffsetLocalTime shifts; while any FreezeGun is alive, the top of a static stack overrides it. It
 * also checks client times against now within a tolerance.
 */
using System;
using System.Collections.Generic;

namespace GameServer
{
    public static class ServerTime
    {
        /// <summary>
        /// Freezes time for a using block; nested guns must be disposed in reverse order, since
        /// Dispose pops whatever is on top.
        /// </summary>
        public class FreezeGun : IDisposable
        {
            DateTime _time;

            public FreezeGun(DateTime time)
            {
                _time = time;
                overrideTimeStack.Push(_time);
            }

            public void Dispose()
            {
                overrideTimeStack.Pop();
            }

            public DateTime GetTime()
            {
                return _time;
            }
        }

        private static bool useOverride { get { return overrideTimeStack.Count > 0; } }
        private static DateTime overrideTime { get { return overrideTimeStack.Peek(); } }
        private static Stack<DateTime> overrideTimeStack = new Stack<DateTime>();
        public static long clientTimeOffsetTicks = 0L;


        private static DateTime epochTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static DateTime serverTime = new DateTime();

        public static long UtcNowTicks
        {
            get
            {
                // An override ignores the offset entirely.
                return useOverride ? overrideTime.Ticks : (DateTime.UtcNow.Ticks + clientTimeOffsetTicks);
            }
        }

        public static DateTime UtcNow
        {
            get
            {
                return new DateTime(UtcNowTicks, DateTimeKind.Utc);
            }
        }

        public static void ValidateClientTime(long ticks, double secondsTolerance, bool validateTimeInPast)
        {
            var utcNowTicks = UtcNowTicks;
            var dt = ticks - utcNowTicks;
            if(validateTimeInPast)
            {
                // Without the flag, only times ahead of now are limited and any past time passes;
                // with it, both directions are limited. Example: tolerance 5 s is 50,000,000
                // ticks; a client 10 s ahead gives 100,000,000 and throws.
                dt = Math.Abs(dt);
            }
            var toleranceTicks = secondsTolerance * TimeSpan.TicksPerSecond;
            if (dt > toleranceTicks)
            {
                throw new ServerTimeValidationException(string.Format("ticks: {0} utc: {1} delta:{2}, tolerance:{3}", ticks, utcNowTicks, dt, toleranceTicks));
            }
        }
        public static void ValidateClientTime(DateTime time, double secondsTolerance, bool validateTimeInPast)
        {
            ValidateClientTime(time.Ticks, secondsTolerance, validateTimeInPast);
        }

        public static double ClientTimeToUnixTime()
        {
            return ServerTime.ToUnixTime(ServerTime.UtcNow);
        }

        // The client TimeSpan.FromSeconds conversion is sensitive to large numbers so we maintain it here instead
        public static double ToUnixTime(DateTime t)
        {
            return (t - epochTime).TotalSeconds;
        }

        public static void UpdateServerTime(double unixTime)
        {
            serverTime = epochTime.AddSeconds(unixTime);
            // Example: a server 100 s ahead of the local clock gives an offset of 1,000,000,000
            // ticks, so UtcNowTicks follows the server.
            clientTimeOffsetTicks = serverTime.Ticks - DateTime.UtcNow.Ticks;
        }

        public static void OffsetLocalTime(double localSeconds)
        {
            clientTimeOffsetTicks += TimeSpan.FromSeconds(localSeconds).Ticks;
        }
    }
}
