namespace BRASATEC.Desktop.Wpf.Application
{
    /// <summary>
    /// Settings a WPF application of the suite keeps besides the common ones.
    /// </summary>
    public interface IWPFApplicationSettings
    {
        /// <summary>
        /// Keeps the placements of the application's windows.
        /// </summary>
        IWindowStateManager WindowStateManager { get; }
    }
}
