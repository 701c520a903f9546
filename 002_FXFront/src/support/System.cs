using System;

namespace FXCore {
    /// <summary>
    /// SystemTime
    /// </summary>
    /// <remarks>
    /// Returns time in milliseconds since the epoch.
    /// </remarks>
    public class SystemTime {
        private static DateTime baseDate = new DateTime(1970,1,1,0,0,0, DateTimeKind.Utc);

        public static long Now {
            get {
                // Both sides are in UTC. The cast truncates fractional milliseconds toward zero.
                TimeSpan ms = DateTime.Now.ToUniversalTime() - baseDate;
                return (long) ms.TotalMilliseconds;
            }
        }
    }
}
