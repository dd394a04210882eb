using System.Collections.Generic;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public interface IUtilityRunManager
    {
        int RunCount { get; }

        IEnumerable<string> RunLabels { get; }

        string GetLabel(int idx);
        IUtilityDataProvider GetRun(int idx);

        /// <summary>
        /// Runs can be fetched by label as well as by index; SelectedUtilityRun also holds a label.
        /// </summary>
        IUtilityDataProvider GetRun(string label);

        string SelectedUtilityRun { get; set; }
    }
}
