using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WiFiScanner.Classes.Database.entity
{
    /// <summary>
    /// Row of the ping_results table, which the context declares and nothing reads or writes yet.
    /// </summary>
    [Table("ping_results")]
    public class PingResultsModel
    {
        /// <summary>Row id.</summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
    }
}
