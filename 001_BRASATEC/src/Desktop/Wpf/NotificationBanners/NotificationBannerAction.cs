namespace BRASATEC.Desktop.Wpf.NotificationBanners
{
    /// <summary>
    /// A button of a notification banner.
    /// </summary>
    public class NotificationBannerAction
    {
        /// <summary>
        /// The text of the button, which is also the action reported when it is clicked.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Whether the button is the one the banner asks the user to click.
        /// </summary>
        public bool IsCallToAction { get; set; }
    }
}
