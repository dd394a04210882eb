/*
 * Ribbon menu that shows the signed-in user's account and the available licensing tiers. When it
 * loads outside the designer, it subscribes to sign-in, sign-out, license-cache and project load
 * and close events, each of which calls RefreshUI with the current sign-in state. It also starts a
 * six-hour timer that re-checks whether to show the sign-in warning icon. Tier buttons set the
 * license manager's licensing mode, record it on the project when one is open, and publish
 * LicensingTierChangedEvent. The _loading flag, shared between Loaded and TierButton_Click, makes
 * tier clicks do nothing while setup runs.
 */
using BRASATEC.Desktop.Licensing.LicenseManager;
using Infragistics.Windows.Ribbon;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Application.Telemetry;
using BRASATEC.Desktop.Licensing.LicenseManager.Messaging;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions.Actions;
using BRASATEC.Desktop.Licensing.LicenseManager.Responses.Offline;
using System.Linq;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    /// <summary>
    /// Interaction logic for ValletecAccountMenuTool.xaml
    /// </summary>
    internal partial class ValletecAccountMenuTool : MenuTool
    {
        public static readonly DependencyProperty ProjectVMProperty = DependencyProperty.Register(nameof(ProjectVM), typeof(ProjectViewModel), typeof(ValletecAccountMenuTool), new PropertyMetadata(null));
        private DispatcherTimer _timer;
        private BRASATEC.Desktop.Licensing.LicenseManager.ILicenseManager _licenseManager;
        private bool _loading; //avoid recursion with the licensing tier buttons

        public ValletecAccountMenuTool()
        {
            InitializeComponent();
        }

        public ProjectViewModel ProjectVM
        {
            set { SetValue(ProjectVMProperty, value); }
            get { return (ProjectViewModel)GetValue(ProjectVMProperty); }
        }

        private void MenuTool_Loaded(object sender, RoutedEventArgs e)
        {
            // The designer check keeps the license manager lookup, the event subscriptions and the
            // timer out of design-time rendering.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            _loading = true;

            //LICENSING SETUP
            _licenseManager = GlobalApplicationProperties.LicenseManager;
            // Each handler reads IsUserSignedIn when the event fires, so RefreshUI reflects the
            // license manager's current state rather than its state when Loaded ran.
            _licenseManager.Events.GetEvent<UserSignedInEvent>().Subscribe(() =>
            {
                RefreshUI(_licenseManager.IsUserSignedIn);
            });
            _licenseManager.Events.GetEvent<UserSignedOutEvent>().Subscribe(() =>
            {
                RefreshUI(_licenseManager.IsUserSignedIn);
            });
            _licenseManager.Events.GetEvent<LicenseCacheUpdated>().Subscribe(() =>
            {
                RefreshUI(_licenseManager.IsUserSignedIn);
            });

            SystemEvents.Events.GetEvent<ProjectLoadedEvent>().Subscribe(() =>
            {
                RefreshUI(_licenseManager.IsUserSignedIn);
            });
            SystemEvents.Events.GetEvent<ProjectClosedEvent>().Subscribe(() =>
            {
                RefreshUI(_licenseManager.IsUserSignedIn);
            });
            RefreshUI(_licenseManager.IsUserSignedIn);

            // TimeSpan(6, 0, 0) is six hours. Each tick only swaps the icon and tooltip, so a
            // signed-out user who first sees the plain user icon from RefreshUI gets the warning
            // icon at the next tick.
            _timer = new DispatcherTimer {Interval = new TimeSpan(6, 0, 0)};
            _timer.Tick += Timer_Tick;
            _timer.Start();

            SmallImage = (ImageSource)Resources["UserIcon"];
            ToolTip = null;

            _loading = false;
        }

        private void LicenseInformation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LicenseListWindow w = new LicenseListWindow();
                w.Initialize(_licenseManager);

                // Starts from the logical Parent and climbs the visual tree until it reaches a
                // Window. If none is found, the dialog opens without an owner.
                DependencyObject parent = Parent;
                while (parent != null && !(parent is Window))
                {
                    parent = VisualTreeHelper.GetParent(parent);
                }

                if (parent != null)
                {
                    w.Owner = parent as Window;
                }

                w.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void BrowseValletecAccount_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("http://account.software.example/");
            }
            catch
            {
                // If launching fails for any reason, the message tells the user to open the site
                // in a browser by hand.
                MessageBox.Show(
                    "The Valletec Software Account website could not be automatically launched.  Please use your web browser to visit http://account.software.example.",
                    "Browse to Valletec Software Account", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// This handler does not update the UI itself; the display changes only through the
        /// subscriptions set up in Loaded or through the timer.
        /// </summary>
        private async void SignOut_Click(object sender, RoutedEventArgs e)
        {
            await _licenseManager.SignOutAsync();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            RefreshExpiredTooltipAndWarningIcon();
        }

        private void TierButton_Click(object sender, RoutedEventArgs e)
        {
            if (_loading)
            {
                return;
            }

            // Falls back to Trial when the sender is none of the three tier buttons. For example,
            // clicking _researchLicenseTier sets Research, and the other two comparisons do not
            // match.
            LicensingMode license = LicensingMode.Trial;

            if (sender == _retailLicenseTier)
            {
                license = LicensingMode.Retail;
            }

            if (sender == _researchLicenseTier)
            {
                license = LicensingMode.Research;
            }

            if (sender == _academicLicenseTier)
            {
                license = LicensingMode.Academic;
            }

            _licenseManager.CurrentLicensingMode = license;

            // The check marks are read back from the license manager after the assignment, so at
            // most one tier appears checked and it matches the mode the manager holds.
            _retailLicenseTier.IsChecked = _licenseManager.CurrentLicensingMode == LicensingMode.Retail;
            _researchLicenseTier.IsChecked = _licenseManager.CurrentLicensingMode == LicensingMode.Research;
            _academicLicenseTier.IsChecked = _licenseManager.CurrentLicensingMode == LicensingMode.Academic;

            // The project stores the name of the requested tier, such as "Research", and is marked
            // dirty so the change is saved with the project. With no open project, only the
            // manager and the published event see the change.
            if (ProjectVM != null && ProjectVM.Project != null)
            {
                ProjectVM.Project.AdditionalSettings["LicensingTier"] = license.ToString();
                ProjectVM.IsDirty = true;
            }

            SystemEvents.Events.GetEvent<LicensingTierChangedEvent>().Publish();
        }

        private void RefreshExpiredTooltipAndWarningIcon()
        {
            if (!_licenseManager.IsUserSignedIn)
            {
                SmallImage = (ImageSource)Resources["WarningIcon"];
                ToolTip = "You must sign in before continuing.";
                return;
            }

            SmallImage = (ImageSource)Resources["UserIcon"];
            ToolTip = null;
        }

        private void RefreshUI(bool issignedin)
        {
            // Dispatcher.Invoke runs the update on this control's UI thread, whichever thread
            // raised the event, and the caller waits until the update finishes.
            Dispatcher.Invoke(() => {
                if (issignedin)
                {
                    Caption = " " + _licenseManager.UserName;
                    RefreshExpiredTooltipAndWarningIcon();
                }
                else
                {
                    // When signed out, the caption is cleared and the plain user icon is shown.
                    // The warning icon appears only after the timer tick runs.
                    Caption = string.Empty;
                    SmallImage = (ImageSource)Resources["UserIcon"];
                    ToolTip = string.Empty;
                }

                // A null mode list makes this comparison false, as does a single mode, so the tier
                // menu is hidden. With Retail and Academic available, the menu shows those two and
                // collapses Research.
                if (_licenseManager.LicensingModes?.Count > 1)
                {
                    _licensingTiersMenu.Visibility = Visibility.Visible;

                    _retailLicenseTier.Visibility = _licenseManager.LicensingModes.Contains(LicensingMode.Retail)
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                    _retailLicenseTier.IsChecked = _licenseManager.CurrentLicensingMode == LicensingMode.Retail;

                    _researchLicenseTier.Visibility = _licenseManager.LicensingModes.Contains(LicensingMode.Research)
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                    _researchLicenseTier.IsChecked = _licenseManager.CurrentLicensingMode == LicensingMode.Research;

                    _academicLicenseTier.Visibility =
                        _licenseManager.LicensingModes.Contains(LicensingMode.Academic) ? Visibility.Visible : Visibility.Collapsed;
                    _academicLicenseTier.IsChecked = _licenseManager.CurrentLicensingMode == LicensingMode.Academic;
                }
                else
                {
                    _licensingTiersMenu.Visibility = Visibility.Collapsed;
                }
            });
        }
    }
}
