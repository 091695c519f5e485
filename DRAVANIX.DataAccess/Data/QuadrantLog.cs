using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DRAVANIX.Data
{
    /// <summary>
    /// Average speeds over one five-minute span (table QuadrantLog); TimeStamp is in ticks.
    /// </summary>
    [Table("QuadrantLog")]
    public class QuadrantLog
    {
        [Key]
        public long Id { get; set; }
        public decimal? RxAvgSpeed { get; set; }
        public decimal? TxAvgSpeed { get; set; }
        public long? NasCount { get; set; }
        public long? TimeStamp { get; set; }
    }
}
