using System.Collections.Generic;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    /// <summary>
    /// Maps each netted share title to the indices of the options whose shares it sums.
    /// </summary>
    public interface INettedShareInfo : IDictionary<string, int[]>
    {
    }
}
