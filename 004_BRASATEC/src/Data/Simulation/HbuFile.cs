using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using BRASATEC.Data.Conjoint;
using BRASATEC.Application;
using BRASATEC.Analysis;

namespace BRASATEC.Data.Simulation
{
    /// <summary>
    /// All properties have private setters, so only this class can fill them.
    /// An .hbu file is text, its values separated by spaces and its numbers in the invariant
    /// culture. Its header is a line with the attribute count, 1 when the last utility of each case
    /// belongs to the None option (else 0), the utility count of a case and the interaction count;
    /// a line with the level count of each attribute; a line with the coding method of each
    /// attribute (an AttributeCodingMethod name); a line per interaction with its two attributes;
    /// and a line per level with its attribute, its level and its label (attributes and levels
    /// counted from 1). Each case follows as a line with the respondent ID, the fit, the case's
    /// utility count and its None flag, and then its utilities on the lines after it.
    /// </summary>
    internal class HbuFile
    {
        #region Properties

        public int NumAttributes { get; private set; }
        public int[] NumLevels { get; private set; }

        public AttributeCodingMethod[] AttributeCodings { get; private set; }

        public Interaction[] Interactions { get; private set; }

        /// <summary>
        /// The level labels of each attribute, by attribute and level.
        /// </summary>
        public string[][] LevelLabels { get; private set; }

        /// <summary>
        /// True when the last utility of each case belongs to the None option.
        /// </summary>
        public bool NoneIncluded { get; private set; }

        public int NumUtilities { get; private set; }

        public UtilityRecord[] Cases { get; private set; }

        #endregion

        #region Methods

        public void Read(string strFile)
        {
            
            // Loads the whole file into memory at once.
            string strContents = File.ReadAllText(strFile);

            Queue<string> lines = new Queue<string>(strContents.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None)
                .Where(l => !string.IsNullOrWhiteSpace(l)));

            int[] header = Fields(lines.Dequeue()).Select(ToInt).ToArray();
            NumAttributes = header[0];
            NoneIncluded = header[1] == 1;
            NumUtilities = header[2];

            NumLevels = Fields(lines.Dequeue()).Select(ToInt).ToArray();
            AttributeCodings = Fields(lines.Dequeue()).Select(s => (AttributeCodingMethod)Enum.Parse(typeof(AttributeCodingMethod), s, true)).ToArray();

            Interactions = new Interaction[header[3]];
            for (int i = 0; i < Interactions.Length; i++)
            {
                int[] atts = Fields(lines.Dequeue()).Select(ToInt).ToArray();
                Interactions[i] = new Interaction(atts[0] - 1, atts[1] - 1);
            }

            LevelLabels = NumLevels.Select(n => new string[n]).ToArray();
            for (int i = NumLevels.Sum(); i > 0; i--)
            {
                // The label is the rest of the line, spaces included.
                string[] level = lines.Dequeue().Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                LevelLabels[ToInt(level[0]) - 1][ToInt(level[1]) - 1] = level.Length > 2 ? level[2].Trim() : string.Empty;
            }

            List<UtilityRecord> cases = new List<UtilityRecord>();
            while (lines.Count > 0)
            {
                string[] caseinfo = Fields(lines.Dequeue());
                UtilityRecord record = new UtilityRecord
                {
                    ID = caseinfo[0],
                    Fit = double.Parse(caseinfo[1], CultureInfo.InvariantCulture),
                    Weight = 1d,
                    Utilities = new double[ToInt(caseinfo[2])],
                };

                // The utilities may run over several lines.
                int iUtil = 0;
                while (iUtil < record.Utilities.Length)
                {
                    foreach (string value in Fields(lines.Dequeue()))
                        record.Utilities[iUtil++] = double.Parse(value, CultureInfo.InvariantCulture);
                }
                cases.Add(record);
            }
            Cases = cases.ToArray();
        }

        private static string[] Fields(string line)
        {
            return line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static int ToInt(string value)
        {
            return int.Parse(value, CultureInfo.InvariantCulture);
        }


        #endregion

        #region Child Class
        /// <summary>
        /// Two attributes (counted from 0), set once through the constructor.
        /// </summary>
        public class Interaction
        {
            public Interaction(int attribute1, int attribute2)
            {
                Attribute1 = attribute1;
                Attribute2 = attribute2;
            }

            public int Attribute1 { get; private set; }
            public int Attribute2 { get; private set; }
        }
        #endregion
    }
}
