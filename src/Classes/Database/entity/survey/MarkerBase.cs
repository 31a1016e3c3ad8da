/*
 * Abstract base for survey markers: stored integer position, owning line, details, type, state and
 * a deleted flag, plus UI objects kept only in memory; subclasses must override Insert.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Windows;

namespace WiFiScanner.Classes.Database.entity.survey
{
    public abstract class MarkerBase: SurveyBaseModel
    {
        [Key,DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; } = -1;
        public int X { get; set; }
        public int Y { get; set; }
        public int LineID { get; set; }
        public string Details { get; set; }
        public MarkerType MarkerType { get; set; }
        public MarkerState PointState { get; set; }

        [NotMapped]
        public System.Windows.Shapes.Ellipse lineEllipse { get; set; }
        [NotMapped]
        public object UIObject { get; set; }
        /// <summary>
        /// Read-only and rebuilt from X and Y on each access.
        /// </summary>
        public Point Point { get {
                return new Point(X, Y);
            } }

        public bool isDeleted { get; set; }


        public override void Insert()
        {
            throw new System.MissingMethodException("MarkerBase.Insert: method should be implemented in child classes...");
        }
    }
}
