using Prism.Events;

namespace BRASATEC.Desktop.Wpf.NotificationBanners
{
    /// <summary>
    /// Asks every part of the application to publish the banners it wants shown.
    /// </summary>
    public class RequestNotificationBannersEvent : PubSubEvent { }

    /// <summary>
    /// Shows a banner.
    /// </summary>
    public class PublishNotificationBannerEvent : PubSubEvent<NotificationBannerInfo> { }

    /// <summary>
    /// Reports the action the user picked on a banner.
    /// </summary>
    public class NotificationBannerActionEvent : PubSubEvent<NotificationBannerActionParameters> { }
}
