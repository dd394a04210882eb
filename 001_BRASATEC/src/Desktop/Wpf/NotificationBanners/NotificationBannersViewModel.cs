using System.Collections.ObjectModel;
using System.Linq;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

namespace BRASATEC.Desktop.Wpf.NotificationBanners
{
    /// <summary>
    /// The banners shown in the main window. Banners arrive through PublishNotificationBannerEvent;
    /// when the user picks an action the banner is closed and the action is published through
    /// NotificationBannerActionEvent.
    /// </summary>
    public class NotificationBannersViewModel : BindableBase
    {
        /// <summary>
        /// The action reported when the user follows a banner's "more info" link.
        /// </summary>
        public const string MoreInfoAction = "Constant@MoreInfo";

        private readonly IEventAggregator _events;

        public NotificationBannersViewModel(IEventAggregator events)
        {
            _events = events;
            ActionCommand = new DelegateCommand<NotificationBannerActionParameters>(OnAction);
            _events.GetEvent<PublishNotificationBannerEvent>().Subscribe(Show);
        }

        public ObservableCollection<NotificationBannerInfo> Banners { get; } = new ObservableCollection<NotificationBannerInfo>();

        /// <summary>
        /// Run with the banner's ID and the picked action.
        /// </summary>
        public DelegateCommand<NotificationBannerActionParameters> ActionCommand { get; }

        private void Show(NotificationBannerInfo banner)
        {
            // A banner already shown is not shown twice.
            if (banner == null || Banners.Any(b => b.ID == banner.ID))
                return;
            Banners.Add(banner);
        }

        private void OnAction(NotificationBannerActionParameters parameters)
        {
            if (parameters == null)
                return;
            // The more-info link leaves the banner open.
            if (parameters.Action != MoreInfoAction)
            {
                var banner = Banners.FirstOrDefault(b => b.ID == parameters.ID);
                if (banner != null)
                    Banners.Remove(banner);
            }
            _events.GetEvent<NotificationBannerActionEvent>().Publish(parameters);
        }
    }
}
