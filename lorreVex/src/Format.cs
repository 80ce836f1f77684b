/*
 * Builds timestamp strings from the local clock on each read, and LogItem uses them to prefix
 * entries.
 */
using System;

namespace lorreVex
{
    public class Format
    {
        /// <summary>
        /// The slash and colons are replaced by the current culture's date and time separators.
        /// </summary>
        private static string DateFormat = "dd/MM/yyyy";
        private static string TimeFormat = "HH:mm:ss.fff";
        private static string DateTimeIntFormat = "yyyyMMddHHmmssfff";

        public static string Date
        {
            get
            {
                return DateTime.Now.ToString(DateFormat);
            }
        }

        public static string Time
        {
            get
            {
                return DateTime.Now.ToString(TimeFormat);
            }
        }

        public static string FullDateTime
        {
            get
            {
                return Date + " " + Time;
            }
        }

        public static string FullDateTimeInt
        {
            get
            {
                // Gives a 17-digit, year-first value that sorts in time order as plain text.
                return DateTime.Now.ToString(DateTimeIntFormat);
            }
        }
    }
}
