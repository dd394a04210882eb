using System;
using System.Collections.Generic;

namespace BRASATEC.Analysis
{
    /// <summary>
    /// A list of results that may grow large. This form keeps its items in memory; Dispose
    /// releases them.
    /// </summary>
    public class MemoryMappedList<T> : List<T>, IDisposable
    {
        public void Dispose()
        {
            Clear();
            TrimExcess();
        }
    }

    /// <summary>
    /// A fixed-size matrix that may grow large. This form keeps its cells in memory; Dispose
    /// releases them.
    /// </summary>
    public class MemoryMappedMatrix<T> : IDisposable
    {
        private T[][] cells;

        private MemoryMappedMatrix()
        {
        }

        /// <summary>
        /// A matrix of the given size with every cell at its default value.
        /// </summary>
        public static MemoryMappedMatrix<T> Create(int rows, int columns)
        {
            var matrix = new MemoryMappedMatrix<T>();
            matrix.cells = new T[rows][];
            for (int r = 0; r < rows; r++)
                matrix.cells[r] = new T[columns];
            return matrix;
        }

        public T this[int row, int column]
        {
            get { return cells[row][column]; }
            set { cells[row][column] = value; }
        }

        /// <summary>
        /// A copy of one row.
        /// </summary>
        public T[] GetRow(int row)
        {
            return (T[])cells[row].Clone();
        }

        public void Dispose()
        {
            cells = null;
        }
    }
}
