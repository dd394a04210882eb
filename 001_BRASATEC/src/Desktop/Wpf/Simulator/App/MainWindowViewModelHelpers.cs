/*
 * Keeps a static reference to a registered window so view-model code can open or close its
 * backstage menu. SetBackstageOpen does nothing until a MainWindow instance has been registered.
 */
using System.Windows;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal static class MainWindowViewModelHelpers
    {
        public static void RegisterMainWindow(Window main)
        {
            _mainwindow = main;
        }

        public static void SetBackstageOpen(bool open)
        {
            if (_mainwindow is MainWindow mainwindow)
            {
                mainwindow.ApplicationMenu2010.IsOpen = open;
            }
        }

        private static Window _mainwindow;
    }
}
