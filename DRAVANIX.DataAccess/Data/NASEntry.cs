/*
 * Maps one row of the NASEntry table for EF6, with a one-to-many link to its NASEntryProperties
 * rows. DBContext sets up that link as required, through the foreign key AssociatedNAS.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DRAVANIX.Data
{
    /// <summary>
    /// A saved NAS (table NASEntry); its sign-in and port settings are the NASEntryProperties
    /// rows whose AssociatedNAS is this ID.
    /// </summary>
    [Table("NASEntry")]
    public class NASEntry
    {
        public NASEntry()
        {
            // Starting with an empty set lets a new entry collect NASEntryProperty items before it
            // is saved, without a null check.
            this.NASEntryProperties = new HashSet<NASEntryProperty>();
        }

        [Key]
        public long ID { get; set; }
        public long NASEntryType { get; set; }
        public long? AssociatedQID { get; set; }
        public string Name { get; set; }
        public string IPAddress { get; set; }
        public string CloudDeviceId { get; set; }
        public string MACAddress { get; set; }
        public string ModelName { get; set; }
        public string DisplayModelName { get; set; }
        public string IconPath { get; set; }
        /// <summary>
        /// A flag held as a nullable long rather than a bool, so null, 0 and other values must each
        /// be handled.
        /// </summary>
        public long? IsVPNEnabled { get; set; }
        public long? VPNPort { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }
        public decimal? Latency { get; set; }
        public long? LastConnected { get; set; }

        /// <summary>
        /// Virtual so that EF can load the related rows lazily through a proxy while the context is
        /// still open.
        /// </summary>
        public virtual ICollection<NASEntryProperty> NASEntryProperties { get; set; }
    }
}
