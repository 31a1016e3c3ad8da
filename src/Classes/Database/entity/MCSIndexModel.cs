/*
 * Maps mcs_index_mapping, keyed by the four-part combination of stream count, rate,
 * short-guard-interval flag and channel width; each row carries the ht, vht and he index for that
 * combination plus the mode it belongs to.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WiFiScanner.Classes.Database.entity
{
    [Table("mcs_index_mapping")]
    public class MCSIndexModel: BaseModel
    {
        [Key]
        [Column(Order =1)]
        public int Streams { get; set; }
        [Key]
        [Column(Order =2)]
        public double Rate { get; set; }
        [Key]
        [Column("sgi_enabled", Order =3)]
        public string SGIEnabled { get; set; }
        [Key]
        [Column("width", Order =4)]
        public int Width { get; set; }
        [Column("ht_index")]
        public int HTIndex { get; set; }
        [Column("vht_index")]
        public int VHTIndex { get; set; }
        [Column("he_index")]
        public int HEIndex { get; set; }
        [Column("mode")]
        public string BSSMode { get; set; }
    }
}
