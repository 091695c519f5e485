using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DRAVANIX.Data
{
    /// <summary>
    /// One connection log line (table ConnectionLog). Every member is a column, since the log is
    /// also read with SELECT *; IsDebug and IsLive are 1 or 0, CreatedDate is in ticks.
    /// </summary>
    [Table("ConnectionLog")]
    public class ConnectionLog
    {
        [Key]
        public long ID { get; set; }
        public long? NASID { get; set; }
        public string NASName { get; set; }
        public string IP { get; set; }
        public long? Port { get; set; }
        public long? Type { get; set; }
        public string Location { get; set; }
        public decimal? Duration { get; set; }
        public string Description { get; set; }
        public long? CreatedDate { get; set; }
        public long IsDebug { get; set; }
        public long IsLive { get; set; }
    }
}
