using System;

namespace CyleNo.Connector
{
    /// <summary>
    /// Small conversions shared by the models.
    /// </summary>
    public static class Utils
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// A flag given as int? is false when it is missing or 0.
        /// </summary>
        public static bool IsFalse(int? value)
        {
            return !value.HasValue || value.Value == 0;
        }

        /// <summary>
        /// Milliseconds since the Unix epoch; a local or unspecified time is taken as local time.
        /// </summary>
        public static long ToUnixTicks(DateTime date)
        {
            return (long)(date.ToUniversalTime() - UnixEpoch).TotalMilliseconds;
        }
    }
}
