using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BRASATEC.Application
{
    /// <summary>
    /// Keeps a set of labels in use and makes new labels unique against them. A label is
    /// registered either case-sensitively or ignoring case; a label registered ignoring case
    /// also blocks every label that differs from it only in case. Labels added without a case
    /// flag are registered as CaseSensitive says.
    /// </summary>
    public class UniqueLabelManager
    {
        // label -> registered ignoring case
        private readonly Dictionary<string, bool> labels = new Dictionary<string, bool>();

        /// <summary>
        /// Creates a manager holding the given labels (none when null). With ignoreCase, labels
        /// added without a case flag are registered ignoring case. Callers pass false for
        /// appendNonUniqueLabels: a label in use is not appended to but has its trailing number
        /// counted up (see Uniqueify).
        /// </summary>
        public UniqueLabelManager(IEnumerable<string> labels = null, bool ignoreCase = false, bool appendNonUniqueLabels = false)
        {
            CaseSensitive = !ignoreCase;
            if (labels != null)
            {
                AddRange(labels);
            }
        }

        /// <summary>
        /// False when labels added without a case flag (by AddRange(labels) or Uniqueify) are
        /// registered ignoring case.
        /// </summary>
        public bool CaseSensitive { get; set; }

        /// <summary>
        /// Registers a label as in use.
        /// </summary>
        public void Add(string label, bool ignoreCase)
        {
            bool registered;
            labels[label] = labels.TryGetValue(label, out registered) ? registered | ignoreCase : ignoreCase;
        }

        /// <summary>
        /// Registers several labels as in use.
        /// </summary>
        public void AddRange(IEnumerable<string> labels, bool ignoreCase)
        {
            foreach (string label in labels)
            {
                Add(label, ignoreCase);
            }
        }

        /// <summary>
        /// Registers several labels as in use, as CaseSensitive says.
        /// </summary>
        public void AddRange(IEnumerable<string> labels)
        {
            AddRange(labels, !CaseSensitive);
        }

        /// <summary>
        /// Frees a label, so it is unique again.
        /// </summary>
        public void Remove(string label)
        {
            labels.Remove(label);
        }

        /// <summary>
        /// Returns true when the label is not in use.
        /// </summary>
        public bool IsUnique(string label)
        {
            return !labels.Any(l => l.Value ? string.Equals(l.Key, label, StringComparison.OrdinalIgnoreCase) : l.Key == label);
        }

        /// <summary>
        /// Returns the candidate when it is unique. Otherwise a trailing number of the candidate
        /// is counted up ("Scenario1" gives "Scenario2", "Scenario3", ...) until the label is
        /// unique; a candidate without a trailing number counts as number 1, so "Label" gives
        /// "Label2". When add is true, the returned label is registered as in use, as
        /// CaseSensitive says.
        /// </summary>
        public string Uniqueify(string candidate, bool add)
        {
            string label = candidate;
            if (!IsUnique(label))
            {
                int digits = 0;
                while (digits < candidate.Length && char.IsDigit(candidate[candidate.Length - 1 - digits]))
                {
                    digits++;
                }
                string stem = candidate.Substring(0, candidate.Length - digits);
                long number = digits > 0 ? long.Parse(candidate.Substring(stem.Length), CultureInfo.InvariantCulture) : 1;
                do
                {
                    number++;
                    label = stem + number.ToString(CultureInfo.InvariantCulture);
                }
                while (!IsUnique(label));
            }

            if (add)
            {
                Add(label, !CaseSensitive);
            }
            return label;
        }

        /// <summary>
        /// Returns a unique label for the candidate and registers it as in use.
        /// </summary>
        public string Uniqueify(string candidate)
        {
            return Uniqueify(candidate, true);
        }
    }
}
