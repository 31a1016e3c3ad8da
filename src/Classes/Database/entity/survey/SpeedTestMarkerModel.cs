/*
 * Stores one speed-test result as a survey marker row in the speed_test_markers table, with the
 * network it was measured on and its up, down and delay figures.
 */
using System.ComponentModel.DataAnnotations.Schema;
using WiFiScanner.Classes.Helpers;

namespace WiFiScanner.Classes.Database.entity.survey
{
  [Table("speed_test_markers")]
  public class SpeedTestMarkerModel : MarkerBase
  {
    public string SSID { get; set; }
    
    public string BSSID { get; set; }
    
    public int Channel { get; set; }
    
    public double UpSpeed { get; set; }
    
    public double DownSpeed { get; set; }
    
    public double Delay { get; set; }

    public SpeedTestMarkerModel() : base() { }

    // Local Database Context Property.
    public int ProjectID { get; set; } = 0;
    /// <summary>
    /// Each call opens and disposes its own context on the current survey file, so the row is
    /// written as soon as this returns.
    /// </summary>
    public override void Insert()
    {
        using (DBContext context = new DBContext(SurveyDBHelper.Instance.CurrentSurveyFilePath, true))
        {
            context.SpeedTestMarkerModel.Add(this);
            context.SaveChanges();
        }
    }

  }
}
