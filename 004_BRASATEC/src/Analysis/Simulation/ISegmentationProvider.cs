/*
 * Gives the segment count and labels, and returns a bool array for a respondent ID.
 */
using System.Collections.Generic;

namespace BRASATEC.Analysis.Simulation
{
    public interface ISegmentationProvider
    {
        int SegmentCount { get; }

        IEnumerable<string> SegmentLabels { get; }

        bool[] GetRespSegments(string id);
    }
}
