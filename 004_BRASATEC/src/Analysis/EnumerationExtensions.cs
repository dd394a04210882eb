using System;
using System.Collections.Generic;
using System.Linq;

namespace BRASATEC.Analysis
{
    /// <summary>
    /// Helpers for enumeration types.
    /// </summary>
    public static class EnumerationExtensions
    {
        /// <summary>
        /// Every value of an enumeration, in declaration order.
        /// </summary>
        public static IEnumerable<T> GetValues<T>() where T : struct
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }
    }
}
