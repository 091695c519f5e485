/*
 * Holds one aggregated speed sample: nullable average receive and transmit speeds, an entry count
 * and a long timestamp.
 */
using DRAVANIX.Client.Model.Base;

namespace DRAVANIX.Client.Model
{
    public class QuadrantLogModel : ModelBase
    {
        public long Id { get; set; }
        public decimal? RxAvgSpeed { get; set; }
        public decimal? TxAvgSpeed { get; set; }
        public long? NasCount { get; set; }
        public long? TimeStamp { get; set; }
    }
}
