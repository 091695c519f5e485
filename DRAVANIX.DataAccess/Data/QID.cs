using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DRAVANIX.Data
{
    /// <summary>
    /// A signed-in cloud account (table QID). Its column QID is held in QID1, since a member may
    /// not share the class name.
    /// </summary>
    [Table("QID")]
    public class QID
    {
        [Key]
        public long ID { get; set; }
        [Column("QID")]
        public string QID1 { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public decimal? CreatedAt { get; set; }
    }
}
