namespace BRASATEC.Analysis
{
    /// <summary>
    /// Matrix operations on jagged arrays.
    /// </summary>
    public static class MatrixMath
    {
        /// <summary>
        /// Rows become columns. The matrix must be rectangular.
        /// </summary>
        public static T[][] Transpose<T>(T[][] matrix)
        {
            int rows = matrix.Length;
            int columns = rows == 0 ? 0 : matrix[0].Length;
            var result = new T[columns][];
            for (int c = 0; c < columns; c++)
            {
                result[c] = new T[rows];
                for (int r = 0; r < rows; r++)
                    result[c][r] = matrix[r][c];
            }
            return result;
        }

        /// <summary>
        /// The matrix times a column vector: one entry per row, the row's dot product with the
        /// vector. Each row must be as long as the vector.
        /// </summary>
        public static double[] Multiply(double[][] matrix, double[] vector)
        {
            var result = new double[matrix.Length];
            for (int r = 0; r < matrix.Length; r++)
            {
                double sum = 0;
                for (int c = 0; c < vector.Length; c++)
                    sum += matrix[r][c] * vector[c];
                result[r] = sum;
            }
            return result;
        }
    }
}
