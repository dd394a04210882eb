/*
 * Keeps an exercise's holdout tasks as a list of HoldoutTask objects and exposes them through
 * index-based methods, each reading or writing one property of the task at that index. Indices
 * follow list order, so adding appends a new last index and removing shifts later tasks down.
 */
using System.Collections.Generic;

namespace BRASATEC.Analysis.Simulation.Conjoint.Core
{
    /// <summary>
    /// The holdout tasks of an exercise, in task order. The task methods of IHoldoutTaskInfo read
    /// and write the tasks of the list by index.
    /// </summary>
    public class HoldoutTaskInfo : List<HoldoutTask>, IHoldoutTaskInfo
    {
        public int TaskCount => Count;

        /// <summary>
        /// Like every indexed method here, an idx outside 0 to TaskCount - 1 throws
        /// ArgumentOutOfRangeException from the list indexer.
        /// </summary>
        public string GetTaskLabel(int idx)
        {
            return this[idx].Label;
        }

        public void SetTaskLabel(int idx, string label)
        {
            this[idx].Label = label;
        }

        public bool GetIncludeTask(int idx)
        {
            return this[idx].Include;
        }

        public void SetIncludeTask(int idx, bool include)
        {
            this[idx].Include = include;
        }

        /// <summary>
        /// Returns the array the task holds, not a copy, so changing its entries changes the stored
        /// task.
        /// </summary>
        public string[][] GetTask(int idx)
        {
            return this[idx].Concepts;
        }

        /// <summary>
        /// Copies each field of the task at idx into the ref arguments; the arrays come back as the
        /// same references the task holds.
        /// </summary>
        public void GetTask(int idx, ref string label, ref bool include, ref string[][] concepts,
                ref double[] shares, ref bool includenone, ref double noneshare)
        {
            HoldoutTask task = this[idx];
            label = task.Label;
            include = task.Include;
            concepts = task.Concepts;
            shares = task.Shares;
            includenone = task.IncludeNone;
            noneshare = task.NoneShare;
        }

        /// <summary>
        /// Stores the given array reference itself, so later changes by the caller show in the
        /// task.
        /// </summary>
        public void SetTask(int idx, string[][] task)
        {
            this[idx].Concepts = task;
        }

        /// <summary>
        /// Returns the index of the new task, the last.
        /// </summary>
        public int AddTask(string label, bool include, string[][] task, double[] shares,
                bool includenone, double noneshare)
        {
            Add(new HoldoutTask
            {
                Label = label,
                Include = include,
                Concepts = task,
                Shares = shares,
                IncludeNone = includenone,
                NoneShare = noneshare
            });
            // Add appends at the end, so with two tasks already present the new task's index is 2.
            return Count - 1;
        }

        public void RemoveTask(int idx)
        {
            // Every task after idx moves down one index, so indices a caller kept past idx now
            // name the next task.
            RemoveAt(idx);
        }

        public double[] GetShares(int idx)
        {
            return this[idx].Shares;
        }

        public void SetShares(int idx, double[] shares)
        {
            this[idx].Shares = shares;
        }

        public bool GetIncludeNone(int idx)
        {
            return this[idx].IncludeNone;
        }

        public void SetIncludeNone(int idx, bool include)
        {
            this[idx].IncludeNone = include;
        }

        public double GetNoneShare(int idx)
        {
            return this[idx].NoneShare;
        }

        public void SetNoneShare(int idx, double share)
        {
            this[idx].NoneShare = share;
        }
    }
}
