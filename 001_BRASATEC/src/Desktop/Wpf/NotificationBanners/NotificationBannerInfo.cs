namespace BRASATEC.Desktop.Wpf.NotificationBanners
{
    /// <summary>
    /// A notification to show to the user, with the actions the user can pick.
    /// </summary>
    public class NotificationBannerInfo
    {
        /// <summary>
        /// Names the banner in the actions reported for it.
        /// </summary>
        public string ID { get; set; }

        public string MainMessage { get; set; }

        public string AdditionalInfo { get; set; }

        public NotificationBannerType Type { get; set; }

        /// <summary>
        /// Whether the banner offers a "more info" link, reported as the action
        /// <see cref="NotificationBannersViewModel.MoreInfoAction"/>.
        /// </summary>
        public bool ShowMoreInfo { get; set; }

        public string MoreInfoTooltip { get; set; }

        public NotificationBannerAction[] Options { get; set; }
    }
}
