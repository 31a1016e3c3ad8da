/*
 * Base for entities that persist themselves: each call opens its own DBContext on the main
 * database file, sets an EF state on this detached object and saves, so no context outlives the
 * call. Subclasses must supply Insert; Update and Delete work by primary key for any mapped
 * entity.
 */
using System;
using WiFiScanner.Classes.Base;

namespace WiFiScanner.Classes.Database.entity
{
    public class BaseModel : ViewModelBase
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(BaseModel));

        public virtual void Insert()
        {
            throw new System.MissingMethodException("BaseModel.Insert: method should be implemented in child classes...");
        }

        public virtual void Update()
        {
            using (DBContext _dbContext = new DBContext())
            {
                try
                {
                    // Setting Modified attaches the object and marks every mapped column changed,
                    // so the whole row is rewritten by key; failures are only logged.
                    _dbContext.Entry(this).State = System.Data.Entity.EntityState.Modified;
                    _dbContext.SaveChanges();
                }
                catch (Exception ex)
                {
                    logger.Error("Unable to update...", ex);
                }
            }
        }

        public void Delete()
        {
            using (DBContext _dbContext = new DBContext())
            {
                try
                {
                    _dbContext.Entry(this).State = System.Data.Entity.EntityState.Deleted;
                    _dbContext.SaveChanges();
                }
                catch (Exception ex)
                {
                    logger.Error("Unable to delete...", ex);
                    // Unlike Update, the failure is rethrown after logging so callers see it.
                    throw;
                }
            }
        }
    }
}
