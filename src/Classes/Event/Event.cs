/*
 * Records one undo/redo step: the affected marker or line point, its marker type, the command, and
 * its old and current X/Y positions.
 */
namespace WiFiScanner.Classes.Event
{
    class Event
    {
        public object marker { get; set; }
        public object LinePoint { get; set; }
        public MarkerType markerType { get; set; }
        public int oldXPosition { get; set; }
        public int oldYPosition { get; set; }
        public UndoRedoCMDType cmd { get; set; }
        public int curentXPosition { get; set; }
        public int curentYposition { get; set; }
    }
}
