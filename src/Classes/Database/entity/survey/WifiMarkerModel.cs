/*
 * Stores a Wi-Fi device marker placed during a survey in the wifi_markers table, with text details
 * and an image kept both as a string and as raw bytes.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Security.Cryptography;
using WiFiScanner.Classes.Helpers;

namespace WiFiScanner.Classes.Database.entity.survey
{
  [Table("wifi_markers")]
  public class WifiMarkerModel : MarkerBase
  {
    public string Name { get; set; }
    public string Sn { get; set; }
    public string Mac { get; set; }
    public string Ip { get; set; }
    public string Note { get; set; }
    public string Barcode { get; set; }
    public string Image { get; set; }

    private byte[] imageByte;

    // Local Database Context Property.
    public int ProjectID { get; set; } = 0;
    /// <summary>
    /// Reads and writes the private imageByte field directly, so callers share the same array
    /// rather than a copy.
    /// </summary>
    public byte[] ImageByte { get => imageByte; set => imageByte = value; }

    // Methods.

    public override void Insert()
    {
        // Opens a fresh context on the current survey file and saves immediately, as the other
        // survey models do.
        using (DBContext context = new DBContext(SurveyDBHelper.Instance.CurrentSurveyFilePath, true))
        {
            context.WifiMarkerModel.Add(this);
            context.SaveChanges();
        }
    }
  }
}
