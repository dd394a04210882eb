using System.Windows;
using System.Windows.Input;

namespace BRASATEC.Desktop.Wpf.Application
{
    /// <summary>
    /// Registers the handlers every window of the application shares.
    /// </summary>
    public static class RegisterMVVMHandlers
    {
        private static bool _registered;

        /// <summary>
        /// Binds the Help command (F1) of every window to the application's help file. Calling
        /// it again does nothing.
        /// </summary>
        public static void Register()
        {
            if (_registered)
                return;
            _registered = true;
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(ApplicationCommands.Help, (sender, e) => HelpProvider.ShowHelp()));
        }
    }
}
