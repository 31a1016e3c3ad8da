/*
 * Maps one row of the ap_info table in the main database, keyed by BSSID, holding per-network
 * radio fields and raw IEData bytes, and adds itself there through a short-lived DBContext.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace WiFiScanner.Classes.Database.entity
{
    [Table("ap_info")]
    public class APInfoModel: BaseModel
    {
        public string SSID { get; set; }
        [System.ComponentModel.DataAnnotations.Key]
        public string BSSID { get; set; }
        public int BssidAsNumber { get; set; }
        public int Channel { get; set; }
        public double ChannelBand { get; set; }
        public int ChannelWidth { get; set; }
        public int RSSI { get; set; }
        public String Mode { get; set; }
        [Column("LastSeen")]
        public double LastSeen { get; set; }
        public string VendorOUI { get; set; }
        public String Security { get; set; }
        public string CountryCode { get; set; }
        public byte[] IEData { get; set; }

        /// <summary>
        /// Declared without override, so it hides BaseModel.Insert: a call through a BaseModel
        /// reference reaches the throwing base version instead.
        /// </summary>
        public void Insert()
        {
            using (DBContext _dbContext = new DBContext())
            {
                _dbContext.APInfoModel.Add(this);
                _dbContext.SaveChanges();
            }
        }
    }
}
