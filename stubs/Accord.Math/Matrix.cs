/*
 * Stand-in for Accord.Math.Matrix of the Accord.NET library (not served here): MeshGrid and
 * Flatten, as the heat-map grid uses them.
 */
using System;

namespace Accord.Math
{
    /// <summary>
    /// Matrix helpers.
    /// </summary>
    public static class Matrix
    {
        /// <summary>
        /// Returns two x.Length by y.Length matrices X and Y with X[i, j] = x[i] and
        /// Y[i, j] = y[j], so each (X[i, j], Y[i, j]) is one point of the grid.
        /// </summary>
        public static Tuple<T[,], T[,]> MeshGrid<T>(this T[] x, T[] y)
        {
            T[,] gridX = new T[x.Length, y.Length];
            T[,] gridY = new T[x.Length, y.Length];
            for (int i = 0; i < x.Length; i++)
            {
                for (int j = 0; j < y.Length; j++)
                {
                    gridX[i, j] = x[i];
                    gridY[i, j] = y[j];
                }
            }
            return new Tuple<T[,], T[,]>(gridX, gridY);
        }

        /// <summary>
        /// Returns the entries of the matrix row by row in one array.
        /// </summary>
        public static T[] Flatten<T>(this T[,] matrix)
        {
            int rows = matrix.GetLength(0);
            int cols = matrix.GetLength(1);
            T[] values = new T[rows * cols];
            int k = 0;
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < cols; j++)
                {
                    values[k++] = matrix[i, j];
                }
            }
            return values;
        }
    }
}
