/*
 * Holds one connection log record on top of ModelBase. The creation time is stored as raw ticks,
 * and a read-only DateTime view of it is computed from those ticks.
 */
using DRAVANIX.Client.Model.Base;
using System;

namespace DRAVANIX.Client.Model
{
    public class ConnectionLogModel : ModelBase
    {
        public string NASName { get; set; }
        public string IP { get; set; }
        public long ID { get; set; }
        public long? NASID { get; set; }
        public long? Port { get; set; }
        public long? Type { get; set; }
        public string Location { get; set; }
        public decimal? Duration { get; set; }
        public string Description { get; set; }
        public long? CreatedDate { get; set; }
        /// <summary>
        /// Passes CreatedDate to the DateTime ticks constructor: 0 gives DateTime.MinValue, null
        /// stays null, and a value outside the tick range throws ArgumentOutOfRangeException.
        /// </summary>
        public DateTime? CreatedDateParsed
        {
            get { if (CreatedDate != null) return new DateTime((long)CreatedDate);
                return null; 
            }
            
        }
        public bool IsDebug { get; set; }
        public bool IsLive { get; set; }
    }
}
