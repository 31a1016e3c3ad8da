/*
 * Stores one scanned network seen at a survey line point in the wifi_survey_point_scan_data table,
 * saved by Insert into the current survey file.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using WiFiScanner.Classes.Helpers;
using System.ComponentModel.DataAnnotations;

namespace WiFiScanner.Classes.Database.entity.survey
{
  [Table("wifi_survey_point_scan_data")]
  public class WiFiSurveyPointScanData : SurveyBaseModel
  {
    /// <summary>
    /// Identity key, so the database assigns it when SaveChanges runs and any value set beforehand
    /// is not used.
    /// </summary>
    [Key, DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
    public int Id { get; set; }
    public int LinePointID { get; set; }

    public string BSSID { get; set; }
    public string SSID { get; set; }
    public int Channel { get; set; }
    public double Band { get; set; }
    public int RSSI { get; set; }

    public int ProjectID { get; set; } = 0;

    /// <summary>
    /// Centre frequency of the channel in its band, e.g. "5180 MHz" for channel 36 at 5 GHz.
    /// </summary>
    [NotMapped]
    public string FormatedFrequency
    {
      get
      {
        int frequency = Band < 3 ? (Channel == 14 ? 2484 : 2407 + Channel * 5) : (Band > 5 ? WFSUtils.SIX_GHz_START_FREQUENCY : 5000) + Channel * 5;
        return frequency + " MHz";
      }
    }

    /// <summary>
    /// The band as shown in the BSSID heat-map list, e.g. "5 GHz".
    /// </summary>
    [NotMapped]
    public string BandInfo => Band + " GHz";

    /// <summary>
    /// The channel as shown in the BSSID heat-map list.
    /// </summary>
    [NotMapped]
    public string ChannelInfo => Channel.ToString();

    /// <summary>
    /// The signal (RSSI) in dBm as shown in the BSSID heat-map list.
    /// </summary>
    [NotMapped]
    public int Dbm => RSSI;

    public void Insert()
    {
        using (DBContext context = new DBContext(SurveyDBHelper.Instance.CurrentSurveyFilePath, true))
        {
            context.WiFiSurveyPointScanData.Add(this);
            context.SaveChanges();
        }

    }

    public override string ToString()
    {
      // Fields are joined in a fixed order, so BSSID 00:11:22:33:44:55, SSID Lab, RSSI -62,
      // Channel 36 and Band 5 give "00:11:22:33:44:55,Lab,-62,36,5GHz".
      return this.BSSID + "," + this.SSID + "," + RSSI.ToString() + "," + Channel.ToString() + "," + Band.ToString() + "GHz";
    }
  }

}
