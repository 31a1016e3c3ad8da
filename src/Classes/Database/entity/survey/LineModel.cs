/*
 * Survey line entity in the project_lines table of the current survey file, with UI-only state
 * that is not stored: highlight, hidden flag, the show/hide icon derived from it, and the loaded
 * points. Insert writes a new row through a context opened on that survey file with migration
 * enabled.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WiFiScanner.Classes.Database.entity.survey
{
    [Table("project_lines")]
    public class LineModel: SurveyBaseModel
    {
        /// <summary>
        /// Identity key, filled in by SQLite when Insert saves.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        public string LineName { get; set; }
        public int PorjectID { get; set; }
        public LineType LineType { get; set; }
        public bool isDeleted { get; set; }

        #region Non-Persistent properties
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public bool IsHighlighted { get; set; }

        [NotMapped]
        private bool _isHidden;
        [NotMapped]
        public bool IsHidden { 
            get
            {
                return _isHidden;
            }
            set
            {
                // The icon type and colour are computed from IsHidden, so both are announced as
                // changed only when Set reports that the flag changed, letting bindings refresh
                // them.
                if (Set(ref _isHidden, value))
                {
                    OnPropertyChanged(nameof(LineVisibilityIconType));
                    OnPropertyChanged(nameof(LineVisibilityIconColor));
                }
            }
        }

        /// <summary>
        /// The line list's show/hide icon: an eye while the line is shown, eye-off while hidden.
        /// </summary>
        [NotMapped]
        public MahApps.Metro.IconPacks.PackIconMaterialKind LineVisibilityIconType => IsHidden ? MahApps.Metro.IconPacks.PackIconMaterialKind.EyeOffOutline : MahApps.Metro.IconPacks.PackIconMaterialKind.EyeOutline;

        /// <summary>
        /// The colour of the show/hide icon: white while the line is shown, grey while hidden.
        /// </summary>
        [NotMapped]
        public System.Windows.Media.Brush LineVisibilityIconColor => IsHidden ? System.Windows.Media.Brushes.Gray : System.Windows.Media.Brushes.White;

        [NotMapped]
        public List<LinePointsModel> LinePoints { get; set; } = new List<LinePointsModel>();
        #endregion

        /// <summary>
        /// Hides BaseModel.Insert rather than overriding it, so a call through a BaseModel
        /// reference throws.
        /// </summary>
        public void Insert()
        {
            using (DBContext _dbContext = new DBContext(Helpers.SurveyDBHelper.Instance.CurrentSurveyFilePath, true))
            {
                _dbContext.LineModel.Add(this);
                _dbContext.SaveChanges();
            }
        }

        public override string ToString()
        {
            // LinePoints starts as an empty list, so a new line prints 0 points.
            return "LineID: " + Id + ", Total LinePoints:" + LinePoints.Count;
        }
    }
}
