/*
 * Maps one NASEntryProperties row for EF6. Each row belongs to the NASEntry whose ID is in
 * AssociatedNAS, a relationship DBContext makes required.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DRAVANIX.Data
{
    /// <summary>
    /// Sign-in, VPN and port settings of a saved NAS (table NASEntryProperties). The flags
    /// SecureSignIn, StaySignedIn and DetectPortAutomatically are stored as 1 or 0.
    /// </summary>
    [Table("NASEntryProperties")]
    public class NASEntryProperty
    {
        [Key]
        public long ID { get; set; }
        /// <summary>
        /// Non-nullable to match WithRequired in DBContext, so every row points at exactly one
        /// NASEntry ID.
        /// </summary>
        public long AssociatedNAS { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Qtoken { get; set; }
        public long? IsUserOverriden { get; set; }
        public long? CreatedAt { get; set; }
        /// <summary>
        /// UpdatedAt is a nullable decimal while CreatedAt is a nullable long, so the two stamps
        /// cannot be compared without a conversion.
        /// </summary>
        public decimal? UpdatedAt { get; set; }
        public long? VPNType { get; set; }
        public long? Authentication { get; set; }
        public long? Encryption { get; set; }
        public string PreSharedKey { get; set; }
        public long? LANPort { get; set; }
        public long? LANSecurePort { get; set; }
        public long? InternetPort { get; set; }
        public long? InternetSecurePort { get; set; }
        /// <summary>
        /// All the port columns are nullable, so null marks a port that was never set, apart from a
        /// stored 0.
        /// </summary>
        public long? LANPortUser { get; set; }
        public long? InternetPortUser { get; set; }
        public long? VPNPortUser { get; set; }
        /// <summary>
        /// All three flags are nullable longs, so code must handle null as a case of its own, apart
        /// from 0 and 1.
        /// </summary>
        public long? DetectPortAutomatically { get; set; }
        public long? SecureSignIn { get; set; }
        public long? StaySignedIn { get; set; }
    }
}
