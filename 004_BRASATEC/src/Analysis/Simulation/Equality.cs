/*
 * Equality and ordering comparers for int, double, string and jagged double arrays, for use in
 * hashed collections and sorting. Each GetHashCode is built only from the element values, either
 * as a sum or as combined element hashes, so different arrays can easily share a hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRASATEC.Analysis.Simulation
{
    internal class Int32ArrayComparer : IEqualityComparer<Int32[]>, IComparer<Int32[]>
    {
        /// <summary>
        /// Compares element by element and returns at the first difference. y must be at least as
        /// long as x, and when x is a prefix of y the result is 0.
        /// </summary>
        public int Compare(int[] x, int[] y)
        {
            for (int i = 0; i < x.Length; i++)
            {
                if (x[i] > y[i])
                {
                    return 1;
                }
                if (x[i] < y[i])
                {
                    return -1;
                }
            }
            return 0;
        }

        public bool Equals(int[] x, int[] y)
        {
            return x.CompareTo(y);
        }

        /// <summary>
        /// The hash ignores element order, so {1,2} and {2,1} both give 3.
        /// </summary>
        public int GetHashCode(int[] obj)
        {
            return obj.Sum();
        }
    }

    internal class DoubleArrayComparer : IEqualityComparer<double[]>, IComparer<double[]>
    {
        /// <summary>
        /// Orders by length first, so {9} sorts before {1,1}, and compares element by element only
        /// when the lengths are equal. A NaN element is neither greater nor less, so that position
        /// counts as equal.
        /// </summary>
        public int Compare(double[] x, double[] y)
        {
            if (x.Length < y.Length)
            {
                return -1;
            }
            if (x.Length > y.Length)
            {
                return 1;
            }
            for (int i = 0; i < x.Length; i++)
            {
                if (x[i] > y[i])
                {
                    return 1;
                }
                if (x[i] < y[i])
                {
                    return -1;
                }
            }
            return 0;
        }

        public bool Equals(double[] x, double[] y)
        {
            return x.CompareTo(y);
        }

        /// <summary>
        /// Convert.ToInt32 rounds the sum to the nearest integer, with ties going to even. For
        /// example, {0.25,0.5} sums to 0.75 and hashes to 1.
        /// </summary>
        public int GetHashCode(double[] obj)
        {
            return Convert.ToInt32(obj.Sum());
        }
    }

    internal class StringArrayComparer : IEqualityComparer<string[]>
    {
        public bool Equals(string[] x, string[] y)
        {
            return x.Compare(y);
        }

        /// <summary>
        /// Null elements contribute 0 and every other element its own hash, and the hashes are
        /// combined through Xor.
        /// </summary>
        public int GetHashCode(string[] obj)
        {
            return obj.Select(k => k == null ? 0 : k.GetHashCode()).Xor();
        }
    }

    internal class DoubleMatrixComparer : IEqualityComparer<double[][]>
    {
        /// <summary>
        /// Walks x's rows, as counted by RowCount, and returns false at the first row whose values
        /// differ from y's row at the same index.
        /// </summary>
        public bool Equals(double[][] x, double[][] y)
        {
            for (int i = 0; i < x.RowCount(); i++)
            {
                if (x[i].SequenceEqual(y[i]) == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Adds every element of every row and rounds the total with Convert.ToInt32.
        /// </summary>
        public int GetHashCode(double[][] obj)
        {
            return Convert.ToInt32(obj.Select(x => x.Sum()).Sum());
        }
    }
}
