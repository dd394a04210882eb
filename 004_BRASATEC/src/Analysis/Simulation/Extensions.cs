/*
 * Extension helpers for numeric vectors: element-wise scaling and exponentiation, normalising to a
 * unit sum, rounding to integers, finding the largest entry, distance measures, and typed reads
 * from string dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BRASATEC.Analysis.Simulation
{
    public static class Extensions
    {
        public static double[] Multiply(this double[] ad, double val)
        {
            return (from d in ad select d * val).ToArray();
        }

        public static double[] Exp(this double[] ad)
        {
            return (from d in ad select Math.Exp(d)).ToArray();
        }

        /// <summary>
        /// Arrays with one element or none, or with a zero sum, come back as the same instance.
        /// Otherwise each value is divided by the sum, so {1,3} becomes {0.25,0.75}.
        /// </summary>
        public static double[] Normalize(this double[] values)
        {
            if (values.Count() <= 1)
            {
                return values;
            }

            double dSum = values.Sum();
            if (dSum == 0)
            {
                return values;
            }

            return (from d in values select d / dSum).ToArray();
        }

        /// <summary>
        /// Returns a deferred query: the source is enumerated once for Count, once for Sum, and
        /// again each time the result is enumerated.
        /// </summary>
        public static IEnumerable<double> Normalize(this IEnumerable<double> values)
        {
            if (values.Count() <= 1)
            {
                return values;
            }

            double dSum = values.Sum();
            if (dSum == 0)
            {
                return values;
            }

            return from d in values select d / dSum;
        }

        /// <summary>
        /// Midpoints round away from zero, so 2.5 gives 3 and -2.5 gives -3.
        /// </summary>
        public static int[] Round(this double[] ad)
        {
            return (from d in ad select Convert.ToInt32(Math.Round(d, MidpointRounding.AwayFromZero))).ToArray();
        }

        /// <summary>
        /// Returns the index of the first occurrence of the maximum, so ties go to the lowest
        /// index: {2,5,5} gives 1.
        /// </summary>
        public static int FirstChoice(this double[] ad)
        {
            var self = new List<double>(ad);
            return self.IndexOf(ad.Max());
        }

        public static double EuclideanDistance(this double[] pointa, double[] pointb)
        {
            if (pointa == null || pointb == null)
            {
                throw new NullReferenceException();
            }
            if (pointa.Length != pointb.Length)
            {
                throw new Exception("The vectors are not the same length");
            }

            return Math.Sqrt(pointa.Select((x, i) => x - pointb[i]).Sum(x => x * x));
        }

        /// <summary>
        /// Gives the length of the vector from the origin, so {3,4} gives 5.
        /// </summary>
        public static double EuclideanDistance(this double[] pointa)
        {
            if (pointa == null)
            {
                throw new NullReferenceException();
            }

            return Math.Sqrt(pointa.Sum(x => x * x));
        }

        /// <summary>
        /// Raises each component to power, sums the results and takes the power-th root; {3,4} with
        /// power 2 gives 5.
        /// </summary>
        public static double EuclideanDistance(this double[] pointa, int power)
        {
            if (pointa == null)
            {
                throw new NullReferenceException();
            }

            return Math.Pow(pointa.Sum(x => Math.Pow(x, power)), 1.0 / power);
        }

        public static double ManhattanDistance(this double[] pointa, double[] pointb)
        {
            if (pointa == null || pointb == null)
            {
                throw new NullReferenceException();
            }
            if (pointa.Length != pointb.Length)
            {
                throw new Exception("The vectors are not the same length");
            }

            return pointa.Select((x, i) => Math.Abs(x - pointb[i])).Sum();
        }

        /// <summary>
        /// A missing key yields defaultvalue. Otherwise the stored string is converted with the
        /// invariant culture, so "1.5" reads as 1.5 whatever the machine's locale.
        /// </summary>
        public static T GetValueAsType<T>(this IDictionary<string, string> dictionary, string key, T defaultvalue = default)
        {
            if (dictionary.ContainsKey(key) == false)
            {
                return defaultvalue;
            }

            return (T)Convert.ChangeType(dictionary[key], typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
