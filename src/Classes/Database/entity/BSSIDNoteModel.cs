using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WiFiScanner.Classes.Database.entity
{
    /// <summary>
    /// The user's note on one access point, in the bssid_notes table of the main database.
    /// </summary>
    [Table("bssid_notes")]
    public class BSSIDNoteModel : BaseModel
    {
        /// <summary>Row id.</summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        /// <summary>Access point MAC address, upper case.</summary>
        public string BSSID { get; set; }
        /// <summary>Note text.</summary>
        public string Note { get; set; }

        /// <summary>
        /// Adds this note to the main database, or writes its changes when it is already there.
        /// </summary>
        public void save(bool isInsert)
        {
            using (DBContext _dbContext = new DBContext())
            {
                if (isInsert)
                {
                    _dbContext.BSSIDNoteModel.Add(this);
                }
                else
                {
                    _dbContext.Entry(this).State = System.Data.Entity.EntityState.Modified;
                }
                _dbContext.SaveChanges();
            }
        }
    }
}
