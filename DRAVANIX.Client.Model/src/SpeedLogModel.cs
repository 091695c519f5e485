/*
 * Holds one per-entry speed log on top of ModelBase with no extra logic. Its identifiers, VPN
 * type, two long timestamps and average receive and transmit speeds are all nullable.
 */
using DRAVANIX.Client.Model.Base;

namespace DRAVANIX.Client.Model
{
    public class SpeedLogModel : ModelBase
    {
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
