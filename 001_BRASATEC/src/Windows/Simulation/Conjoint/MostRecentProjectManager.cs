/*
 * Maintains the list of most recently used projects stored in the application settings, newest
 * first and capped at ten entries. Each change reads the stored array, edits a copy and writes the
 * whole array back.
 */
using System.Linq;
using BRASATEC.Extensions.Core;
using GlobalSuppressions = System.Diagnostics.CodeAnalysis.SuppressMessageAttribute;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    internal static class MostRecentProjectManager
    {
        private const int MaxItems = 10;

        public static RecentProjectInfo[] RecentProjects
        {
            get { return GetRecentProjects().Select(s => new RecentProjectInfo(s)).ToArray(); }
        }

        private static string[] GetRecentProjects()
        {
            return GlobalApplicationProperties.AppSettings.MostRecentlyUsed;
        }

        public static void AddRecentProject(string project)
        {
            if (string.IsNullOrEmpty(project))
            {
                return;
            }

            var list = GetRecentProjects().ToList();
            // Matching ignores case, so re-adding a path moves it to the front instead of
            // duplicating it; for example, [a, b, c] plus "B" gives [B, a, c].
            var exists = list.RemoveAll(s => string.Compare(project, s, true) == 0);
            list.Insert(0, project);
            GlobalApplicationProperties.AppSettings.MostRecentlyUsed = list.Where((s, i) => i < MaxItems).ToArray();
        }

        public static void RemoveRecentProject(string project)
        {
            var list = GetRecentProjects().ToList();
            var exists = list.RemoveAll(s => string.Compare(project, s, true) == 0);
            GlobalApplicationProperties.AppSettings.MostRecentlyUsed = list.Where((s, i) => i < MaxItems).ToArray();
        }
    }
}
