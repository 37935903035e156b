using System;

namespace Common
{
    /// <summary>
    /// Times are stored and exchanged with the cloud as epoch milliseconds (UTC).
    /// </summary>
    public static class DateUtils
    {
        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long ConvertDataTimeLong(DateTime time)
        {
            return (long)(time.ToUniversalTime() - epoch).TotalMilliseconds;
        }

        public static DateTime ConvertLongDateTime(long time)
        {
            return epoch.AddMilliseconds(time).ToLocalTime();
        }
    }
}
