/*
 * Kind of edit that an undo or redo entry reverses or repeats.
 */
namespace WiFiScanner
{
    public enum UndoRedoCMDType
    {
        Create,

        Delete,

        Move
    }
}
