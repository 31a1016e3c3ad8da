/*
 * Survey line point stored in line_points of the current survey file, extending MarkerBase with a
 * survey type and project id. Its scan rows live in wifi_survey_point_scan_data, linked by
 * LinePointID; LoadScannedData fetches and keeps them in ScanData, while LoadFilteredScannedData
 * runs a fresh query each time and leaves ScanData untouched.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace WiFiScanner.Classes.Database.entity.survey
{
    [Table("line_points")]
    public class LinePointsModel: MarkerBase
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(LinePointsModel));

        [NotMapped]
        public List<WiFiSurveyPointScanData> ScanData { get; set; }
        public SurveyType surveyType { get; set; }
        public int ProjectID { get; set; }

        [NotMapped]
        public object Arrow { get; set; }

        /// <summary>
        /// Overrides MarkerBase.Insert, which throws; Id is assigned by the database on save.
        /// </summary>
        public override void Insert()
        {
            using (DBContext _dbContext = new DBContext(Helpers.SurveyDBHelper.Instance.CurrentSurveyFilePath, true))
            {
                _dbContext.LinePointsModel.Add(this);
                _dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// This will fetch all the wifi data against this Line Point ID
        /// </summary>
        /// <returns></returns>
        public List<WiFiSurveyPointScanData> LoadScannedData()
        {
            // Only a non-empty cached list short-circuits, so a point with no scan rows is queried
            // again on every call.
            if (this.ScanData!=null && this.ScanData.Count > 0)
            {
                return this.ScanData;
            }
            using (DBContext _dbContext = new DBContext(Helpers.SurveyDBHelper.Instance.CurrentSurveyFilePath, true))
            {
                ScanData = _dbContext.WiFiSurveyPointScanData.Where(lpm => lpm.LinePointID == this.Id).ToList();
                
            }

            logger.Debug("Number of loaded scanned data are: " + this.ScanData.Count);
            return ScanData;
        }

        /// <summary>
        /// This will fetch all the wifi data against this Line Point ID but filtered
        /// by a BSSID or QueryPath
        /// </summary>
        /// <returns></returns>
        public List<WiFiSurveyPointScanData> LoadFilteredScannedData(string by, string criteria, string queryCriteria = null)
        {
            List<WiFiSurveyPointScanData> ret = new List<WiFiSurveyPointScanData>();
            using (DBContext _dbContext = new DBContext(Helpers.SurveyDBHelper.Instance.CurrentSurveyFilePath, true))
            {
                // by selects the filter: "bssid" compares BSSID to criteria ignoring case, "query"
                // appends queryCriteria verbatim as SQL after the point-id test, and any other
                // value returns an empty list.
                if(by=="bssid")
                {
                    ret = _dbContext.WiFiSurveyPointScanData.Where(lpm => lpm.LinePointID == this.Id &&
                    criteria.Equals(lpm.BSSID, System.StringComparison.OrdinalIgnoreCase)).ToList();
                }else if(by=="query")
                {
                    // queryCriteria must be a complete SQL condition over
                    // wifi_survey_point_scan_data columns; criteria plays no part on this path.
                    string query = "SELECT * from wifi_survey_point_scan_data WHERE LinePointID = " + this.Id + " and " + queryCriteria;

                    ret = _dbContext.WiFiSurveyPointScanData.SqlQuery(query).ToList();
                }
            }
            return ret;
        }

        public override string ToString()
        {
            return "ID:" + this.Id + "+ Point(" + this.X + "," + this.Y + ") ";
        }

    }
}
