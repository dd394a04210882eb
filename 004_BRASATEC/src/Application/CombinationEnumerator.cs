using System.Collections.Generic;
using System.Linq;

namespace BRASATEC.Application
{
    /// <summary>
    /// Enumerates every combination that takes one value from each dimension. The last
    /// dimension changes fastest: values {1,2} and {5,6,7} give (1,5), (1,6), (1,7), (2,5), ...
    /// </summary>
    public class CombinationEnumerator<T>
    {
        private readonly T[][] values;

        private CombinationEnumerator(T[][] values)
        {
            this.values = values;
        }

        /// <summary>
        /// Combines the given values of each dimension.
        /// </summary>
        public static CombinationEnumerator<T> Create(T[][] values)
        {
            return new CombinationEnumerator<T>(values);
        }

        /// <summary>
        /// Combines the indexes 0 to count-1 of each dimension.
        /// </summary>
        public static CombinationEnumerator<int> Create(int[] counts)
        {
            return new CombinationEnumerator<int>(counts.Select(c => Enumerable.Range(0, c).ToArray()).ToArray());
        }

        /// <summary>
        /// Returns the number of combinations of dimensions with the given counts. The count is
        /// a double, so it becomes infinity rather than overflow.
        /// </summary>
        public static double GetTotalCombinations(int[] counts)
        {
            double total = 1;
            foreach (int count in counts)
            {
                total *= count;
            }
            return total;
        }

        /// <summary>
        /// Yields each combination as a new array. There is none when a dimension has no value.
        /// </summary>
        public IEnumerable<T[]> GetCombinations()
        {
            if (values.Any(v => v.Length == 0))
            {
                yield break;
            }

            int[] index = new int[values.Length];
            while (true)
            {
                yield return index.Select((i, d) => values[d][i]).ToArray();

                int dim = values.Length - 1;
                while (dim >= 0 && ++index[dim] == values[dim].Length)
                {
                    index[dim] = 0;
                    dim--;
                }
                if (dim < 0)
                {
                    yield break;
                }
            }
        }
    }
}
