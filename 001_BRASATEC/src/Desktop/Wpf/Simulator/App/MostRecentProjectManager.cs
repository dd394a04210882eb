/*
 * Maintains the recently used project list stored in the app settings, newest first and capped at
 * ten entries. Names are matched case-insensitively, so entries that differ only in case collapse
 * to one.
 */
using System.Collections.Generic;
using System.Linq;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal static class MostRecentProjectManager
    {
        private const int MaxItems = 10;

        /// <summary>
        /// Requires GlobalApplicationProperties.AppSettings to be set, as do the add and remove
        /// methods.
        /// </summary>
        public static RecentProjectInfo[] RecentProjects =>
            GetRecentProjects().Select(s => new RecentProjectInfo(s)).ToArray();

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

            List<string> list = GetRecentProjects().ToList();

            // For example, with list {"B", "a"}, adding "A" first removes "a" and then gives {"A",
            // "B"}.
            list.RemoveAll(s => string.Compare(project, s, ignoreCase: true) == 0);

            list.Insert(0, project);

            // Keeps only the first MaxItems entries, so the oldest entry drops off when the list
            // grows past ten.
            GlobalApplicationProperties.AppSettings.MostRecentlyUsed =
                list.Where((s, i) => i < MaxItems).ToArray();
        }

        /// <summary>
        /// There is no empty check here; the list is rewritten and trimmed to ten even when nothing
        /// matched.
        /// </summary>
        public static void RemoveRecentProject(string project)
        {
            List<string> list = GetRecentProjects().ToList();

            list.RemoveAll(s => string.Compare(project, s, ignoreCase: true) == 0);

            GlobalApplicationProperties.AppSettings.MostRecentlyUsed =
                list.Where((s, i) => i < MaxItems).ToArray();
        }
    }
}
