using System;

namespace SelveRio
{
    /// <summary>
    /// Timestamps as seconds since 1970-01-01 UTC, the form the database keeps.
    /// </summary>
    public static class UnixTime
    {
        private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static double NOW
        {
            get { return (DateTime.UtcNow - EPOCH).TotalSeconds; }
        }

        public static DateTime toDateTimeUtc(double seconds)
        {
            return EPOCH.AddSeconds(seconds);
        }
    }
}
