/*
 * Holds the outcome of one simulator run: a success flag with an error message, non-empty
 * warnings, one SimulationShareInfo per segment name, and optional per-respondent shares kept in a
 * memory-mapped list. Instances come from Create or, for a failed run, from Fail, and should be
 * disposed so that list is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRASATEC.Analysis;
using BRASATEC.Data;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    internal class SimulatorOutput : IDisposable
    {
        public bool Success { get; private set; } = true;

        private List<string> warnings = new List<string>();

        private Dictionary<string, SimulationShareInfo> shares = new Dictionary<string, SimulationShareInfo>();

        private SimulatorOutput() { }

        public static SimulatorOutput Create()
        {
            return new SimulatorOutput();
        }

        public static SimulatorOutput Fail(string error)
        {
            return new SimulatorOutput() { Success = false, ErrorMessage = error };
        }

        public string ErrorMessage { get; set; }

        public IEnumerable<string> Warnings { get { return warnings; } }

        public void AddWarning(string warning)
        {
            if(!string.IsNullOrEmpty(warning))
            {
                warnings.Add(warning);
            }
        }

        public Dictionary<string, object> SummaryInfo { get; set; }

        public IDictionary<string, SimulationShareInfo> SharesBySegment { get { return shares; } }

        public void AddShares(string segment, SimulationShareInfo shareinfo)
        {
            // Assigning by key replaces any earlier result for the same segment.
            shares[segment] = shareinfo;
        }

        public MemoryMappedList<IndividualShareInfo> IndividualResults { get; private set; }
        public Dictionary<int, int> IndividualIndices { get; private set; }

        public void AddIndividual(int idx, string id, bool[] segmentmembership, double[] shares)
        {
            // The list and the index map are created together on the first individual, so both
            // stay null when none are added.
            if (IndividualResults == null)
            {
                IndividualResults = new MemoryMappedList<IndividualShareInfo>();
                IndividualIndices = new Dictionary<int, int>();
            }
            // Maps the caller's index to the position the item gets in IndividualResults; a
            // repeated idx throws here before anything is appended, keeping the two in step.
            IndividualIndices.Add(idx, IndividualIndices.Count);
            IndividualResults.Add(new IndividualShareInfo() { ID = id, SegmentMembership = segmentmembership, Shares = shares });
        }
        public void Dispose()
        {
            (IndividualResults as IDisposable)?.Dispose();
        }
    }
}
