using System.Windows;

namespace BRASATEC.Desktop.Wpf.Application
{
    /// <summary>
    /// Keeps the size, position and state of the application's windows between runs.
    /// </summary>
    public interface IWindowStateManager
    {
        /// <summary>
        /// Gives the window the placement last saved under <paramref name="name"/>, and saves its
        /// placement under that name when it closes.
        /// </summary>
        void Attach(string name, Window window);
    }
}
