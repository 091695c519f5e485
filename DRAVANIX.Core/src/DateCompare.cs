/*
 * Returns true when the date string parses to a time later than now minus filterTime; empty or
 * unparsable strings keep MinValue and give false.
 */
using System;
using DRAVANIX.Core;

namespace DRAVANIX.Core
{
    public class DateCompare
    {
        public static bool CompareTimeSpan(TimeSpan filterTime, string date)
        {
            DateTime parsedTime = DateTime.MinValue;
            if (!string.IsNullOrEmpty(date))
            {
                DateTime.TryParse(date, out parsedTime);
            }

            var cutoffTime = DateTime.Now.Subtract(filterTime);
            return cutoffTime < parsedTime;

        }
    }
}
