/*
 * Holds the first and last row and column indices that bound a submatrix.
 */
namespace PluSolver
{
    public class SubMatrixBoundariess
    {
        public int StartColumn;
        public int EndColumn;
        public int StartRow;
        public int EndRow;
    }
}
