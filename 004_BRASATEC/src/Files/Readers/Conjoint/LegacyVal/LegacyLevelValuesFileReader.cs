using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BRASATEC.Files.Readers.Conjoint.LegacyVal
{
    /// <summary>
    /// Reads a .val file, which gives the attribute labels and level values that an .hbu file
    /// lacks: for each attribute, a line with its label and a line with its level values,
    /// separated by spaces, in the invariant culture. Empty lines are skipped.
    /// </summary>
    public class LegacyLevelValuesFileReader
    {
        public LegacyLevelValuesFileReader(string file)
        {
            string[] lines = File.ReadAllLines(file).Where(l => !string.IsNullOrWhiteSpace(l)).ToArray();

            var labels = new List<string>();
            var values = new List<double[]>();
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                labels.Add(lines[i].Trim());
                values.Add(lines[i + 1].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray());
            }
            AttributeLabels = labels.ToArray();
            LevelValues = values.ToArray();
        }

        /// <summary>
        /// The label of each attribute, in attribute order.
        /// </summary>
        public string[] AttributeLabels { get; }

        /// <summary>
        /// The level values of each attribute, by attribute and level.
        /// </summary>
        public double[][] LevelValues { get; }
    }
}
