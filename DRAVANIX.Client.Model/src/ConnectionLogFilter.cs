/*
 * Plain filter criteria for connection logs: an entry name, a time span, a log type and a flag
 * that excludes live logs.
 */
using System;

namespace DRAVANIX.Client.Model
{
    public class ConnectionLogFilter
    {
        public string NasEntryName { get; set; }
        public TimeSpan TimePeriod { get; set; }
        public int Logtype { get; set; }
        public bool ExcludeLiveLogs { get; set; }
    }
}
