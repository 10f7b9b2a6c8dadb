using System;

namespace Utils.Helpers
{
    /// <summary>
    /// Seconds since 1970-01-01 UTC. Local times are converted to UTC first; Unspecified is taken
    /// as UTC. Read-back values are UTC.
    /// </summary>
    public static class UnixTimeStamp
    {
        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static double DateTimeToUnixTime(DateTime dateTime)
        {
            var utc = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime;
            return (utc - epoch).TotalSeconds;
        }

        public static DateTime UnixTimeToDateTime(double unixTime)
        {
            return epoch.AddSeconds(unixTime);
        }
    }
}
