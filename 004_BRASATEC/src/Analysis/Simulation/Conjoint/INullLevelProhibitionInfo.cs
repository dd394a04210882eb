/*
 * Null-level prohibition settings: an enforce switch, minimum and maximum ints, and a map from
 * attribute to null level, kept sorted by attribute.
 */
using System.Collections.Generic;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public interface INullLevelProhibitionInfo
    {
        bool Enforce { get; set; }
        int Minimum { get; set; }
        int Maximum { get; set; }

        SortedDictionary<int, int> NullLevelByAttribute { get; set; }
    }
}
