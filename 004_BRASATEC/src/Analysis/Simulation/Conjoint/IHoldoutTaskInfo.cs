/*
 * Keeps holdout tasks by index. Each task has a label, an include flag, concepts as a string[][],
 * shares, and a none option with its own share. The GetTask overload with ref parameters reads all
 * of these at once, and AddTask takes them in the same order and returns an int.
 */
using System.Collections.Generic;
using BRASATEC.Analysis.Simulation.Conjoint.Core;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    /// <summary>
    /// The holdout tasks of an exercise, read in task order as HoldoutTask items or by index.
    /// </summary>
    public interface IHoldoutTaskInfo : IEnumerable<HoldoutTask>
    {
        int TaskCount { get; }

        string GetTaskLabel(int idx);
        void SetTaskLabel(int idx, string label);

        bool GetIncludeTask(int idx);
        void SetIncludeTask(int idx, bool include);

        string[][] GetTask(int idx);
        void GetTask(int idx, ref string label, ref bool include, ref string[][] concepts,
                ref double[] shares, ref bool includenone, ref double noneshare);
        /// <summary>
        /// Replaces only the concepts; the shares, include flags and none settings have their own
        /// setters.
        /// </summary>
        void SetTask(int idx, string[][] task);

        int AddTask(string label, bool include, string[][] task, double[] shares,
                bool includenone, double noneshare);
        void RemoveTask(int idx);

        double[] GetShares(int idx);
        void SetShares(int idx, double[] shares);

        bool GetIncludeNone(int idx);
        void SetIncludeNone(int idx, bool include);

        double GetNoneShare(int idx);
        void SetNoneShare(int idx, double share);
    }
}
