namespace BRASATEC.Desktop.Wpf.NotificationBanners
{
    /// <summary>
    /// The action the user picked on a banner.
    /// </summary>
    public class NotificationBannerActionParameters
    {
        /// <summary>
        /// The banner's ID.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// The text of the picked action.
        /// </summary>
        public string Action { get; set; }
    }
}
