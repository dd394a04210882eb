/*
 * Places every respondent in one segment, whatever the id.
 */
using System.Collections.Generic;

namespace BRASATEC.Analysis.Simulation
{
    public class SingleSegmentProvider : ISegmentationProvider
    {
        /// <summary>
        /// One segment containing every respondent, labelled "Total@INTERNAL".
        /// </summary>
        public int SegmentCount { get { return 1; } }

        public IEnumerable<string> SegmentLabels { get { return new[] { "Total@INTERNAL" }; } }

        /// <summary>
        /// The single true flag matches the one label and the SegmentCount of 1.
        /// </summary>
        public bool[] GetRespSegments(string id) { return new[] { true }; }
    }
}
