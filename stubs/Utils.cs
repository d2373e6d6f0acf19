// Stand-in for the Aunp client SDK's Aunp.Utils: only the members that AunpEx calls.
using System;
using System.Globalization;

namespace Aunp.Utils
{
    public static class Log
    {
        public static void d(string tag, string msg)
        {
            Console.WriteLine("D/" + tag + ": " + msg);
        }

        public static void e(string tag, string msg)
        {
            Console.WriteLine("E/" + tag + ": " + msg);
        }
    }

    public static class Util
    {
        public static string parseString(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns 0 when the value is not a number.
        /// </summary>
        public static int parseInt(string value)
        {
            int result;
            int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
            return result;
        }
    }

    public static class TimeUtils
    {
        /// <summary>
        /// The one format in which the game server stand-in writes its times.
        /// </summary>
        internal const string SERVER_TIME_FORMAT = "yyyy-MM-dd HH:mm:ss.fff";

        public static DateTime getServerTimeToDate(string time)
        {
            return DateTime.ParseExact(time, SERVER_TIME_FORMAT, CultureInfo.InvariantCulture);
        }
    }
}
