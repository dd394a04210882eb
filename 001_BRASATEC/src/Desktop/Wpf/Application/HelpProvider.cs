using System.IO;

namespace BRASATEC.Desktop.Wpf.Application
{
    /// <summary>
    /// Opens the application's compiled help file.
    /// </summary>
    public static class HelpProvider
    {
        /// <summary>
        /// The help file, relative to the application's folder or rooted.
        /// </summary>
        public static string HelpFile { get; set; }

        /// <summary>
        /// Opens the help file at the topic with the given keyword; without a help file nothing
        /// opens.
        /// </summary>
        public static void ShowHelpTopic(string topic)
        {
            string file = GetHelpFilePath();
            if (file == null)
                return;
            System.Windows.Forms.Help.ShowHelp(null, file, System.Windows.Forms.HelpNavigator.KeywordIndex, topic);
        }

        /// <summary>
        /// Opens the help file at its contents.
        /// </summary>
        internal static void ShowHelp()
        {
            string file = GetHelpFilePath();
            if (file == null)
                return;
            System.Windows.Forms.Help.ShowHelp(null, file);
        }

        private static string GetHelpFilePath()
        {
            if (string.IsNullOrEmpty(HelpFile))
                return null;
            string file = Path.IsPathRooted(HelpFile) ? HelpFile : Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, HelpFile);
            return File.Exists(file) ? file : null;
        }
    }
}
