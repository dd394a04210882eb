/*
 * Wraps a recent project path for display, exposing the full path and its file name, so
 * "C:\data\study.xml" shows as "study.xml".
 */
using System.IO;
using GlobalSuppressions = System.Diagnostics.CodeAnalysis.SuppressMessageAttribute;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    internal class RecentProjectInfo
    {
        public RecentProjectInfo(string fullpath)
        {
            FullPath = fullpath;
        }

        public string FullPath { get; private set; }

        public string Label
        {
            get { return Path.GetFileName(FullPath); }
        }
    }
}
