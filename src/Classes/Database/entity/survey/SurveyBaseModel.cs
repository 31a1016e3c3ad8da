/*
 * Update and Delete for survey entities, run against SurveyDBHelper's current survey file with
 * migration on; both log and swallow failures.
 */
using System;

namespace WiFiScanner.Classes.Database.entity.survey
{
    public class SurveyBaseModel:BaseModel
    {

        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(SurveyBaseModel));

        /// <summary>
        /// Declared virtual without override, so these hide BaseModel's Update and Delete: through
        /// a BaseModel reference the main-database versions run instead.
        /// </summary>
        public virtual void Update()
        {
            using (DBContext _dbContext = new DBContext(Helpers.SurveyDBHelper.Instance.CurrentSurveyFilePath,true))
            {
                try
                {
                    // Modified rewrites every mapped column of the row matched by key.
                    _dbContext.Entry(this).State = System.Data.Entity.EntityState.Modified; //Modified
                    _dbContext.SaveChanges();
                }catch(Exception ex)
                {
                    logger.Error("Unable to update...", ex);
                }
            }
        }

        public virtual void Delete()
        {
            using (DBContext _dbContext = new DBContext(Helpers.SurveyDBHelper.Instance.CurrentSurveyFilePath, true))
            {
                try
                {
                    _dbContext.Entry(this).State = System.Data.Entity.EntityState.Deleted;
                    _dbContext.SaveChanges();
                }
                catch (Exception ex)
                {
                    logger.Error("Unable to delete...", ex);
                }
            }
        }
    }
}
