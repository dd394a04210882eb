namespace BRASATEC.Desktop.Wpf.NotificationBanners
{
    /// <summary>
    /// How a notification is shown.
    /// </summary>
    public enum NotificationBannerType
    {
        /// <summary>
        /// A bar across the top of the main window.
        /// </summary>
        Banner
    }
}
