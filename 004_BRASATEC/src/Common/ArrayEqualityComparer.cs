using System.Collections.Generic;

namespace BRASATEC
{
    /// <summary>
    /// Compares arrays by their elements, so two arrays holding the same values in the same
    /// order are the same key.
    /// </summary>
    internal class ArrayEqualityComparer<T> : IEqualityComparer<T[]>
    {
        public static readonly ArrayEqualityComparer<T> Default = new ArrayEqualityComparer<T>();

        public bool Equals(T[] x, T[] y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (x == null || y == null || x.Length != y.Length)
            {
                return false;
            }
            for (int i = 0; i < x.Length; i++)
            {
                if (!EqualityComparer<T>.Default.Equals(x[i], y[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public int GetHashCode(T[] obj)
        {
            int hash = 17;
            foreach (T item in obj)
            {
                hash = unchecked(hash * 31 + (item == null ? 0 : EqualityComparer<T>.Default.GetHashCode(item)));
            }
            return hash;
        }
    }
}
