/*
 * Keeps a static reference to the registered main window so that callers can open or close its
 * backstage menu. RegisterMainWindow must be called first; otherwise SetBackstageOpen does
 * nothing.
 */
using System.Windows;
using GlobalSuppressions = System.Diagnostics.CodeAnalysis.SuppressMessageAttribute;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    internal static class MainWindowViewModelHelpers
    {
        private static Window _mainwindow;
        public static void RegisterMainWindow(Window main)
        {
            _mainwindow = main;
        }

        public static void SetBackstageOpen(bool open)
        {
            var main = _mainwindow as MainWindow;
            if (main != null)
            {
                main.ApplicationMenu2010.IsOpen = open;
            }
        }
    }
}
