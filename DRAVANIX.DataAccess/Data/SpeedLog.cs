using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DRAVANIX.Data
{
    /// <summary>
    /// One speed sample of a connected NAS (table SpeedLog), counted into the QuadrantLog row
    /// QuadrantLogId; the time stamps are in ticks.
    /// </summary>
    [Table("SpeedLog")]
    public class SpeedLog
    {
        [Key]
        public long Id { get; set; }
        public long? NasEntryId { get; set; }
        public string NasName { get; set; }
        public string IpAddress { get; set; }
        public long? VpnType { get; set; }
        public long? TimeStamp { get; set; }
        public long? TimeStampOfConnection { get; set; }
        public decimal? RxAvgSpeed { get; set; }
        public decimal? TxAvgSpeed { get; set; }
        public long? QuadrantLogId { get; set; }
    }
}
