/*
 * Drives a ribbon account menu showing the signed-in user, license details and a licensing-tier
 * choice. When loaded it takes the global license manager, subscribes RefreshUI to sign-in,
 * sign-out, license-cache and project loaded and closed events, and starts a timer that rechecks
 * the sign-in icon. RefreshUI updates caption, icon and tier buttons on the dispatcher thread,
 * while tier clicks write the chosen mode to the manager and the open project. The _loading flag
 * makes tier clicks during loading do nothing.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using BRASATEC.Desktop.Licensing.LicenseManager;
using Infragistics.Windows.Ribbon;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// Interaction logic for SawtoothAccountMenuTool.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal partial class SawtoothAccountMenuTool : MenuTool
    {
        /// <summary>
        /// A dependency property so hosting XAML can bind the project view model; it defaults to
        /// null, and tier changes touch a project only when one is set.
        /// </summary>
        public static readonly DependencyProperty ProjectVMProperty =
            DependencyProperty.Register("ProjectVM", typeof(ProjectViewModel), typeof(SawtoothAccountMenuTool), new PropertyMetadata(null));

        private DispatcherTimer _timer;
        private ILicenseManager _licenseManager;
        private bool _loading;

        public SawtoothAccountMenuTool()
        {
            InitializeComponent();
        }

        public ProjectViewModel ProjectVM
        {
            get => (ProjectViewModel)GetValue(ProjectVMProperty);
            set => SetValue(ProjectVMProperty, value);
        }

        private void MenuTool_Loaded(object sender, RoutedEventArgs e)
        {
            // Returns early in the designer, so no events, timer or license manager are touched.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            this._loading = true;
            this._licenseManager = GlobalApplicationProperties.LicenseManager;
            this._licenseManager.Events
                .GetEvent<Desktop.Licensing.LicenseManager.UserSignedInEvent>()
                .Subscribe(() => this.RefreshUI(this._licenseManager.IsUserSignedIn));
            this._licenseManager.Events
                .GetEvent<Desktop.Licensing.LicenseManager.UserSignedOutEvent>()
                .Subscribe(() => this.RefreshUI(this._licenseManager.IsUserSignedIn));
            this._licenseManager.Events
                .GetEvent<LicenseCacheUpdated>()
                .Subscribe(() => this.RefreshUI(this._licenseManager.IsUserSignedIn));
            SystemEvents.Events
                .GetEvent<ProjectLoadedEvent>()
                .Subscribe(() => this.RefreshUI(this._licenseManager.IsUserSignedIn));
            SystemEvents.Events
                .GetEvent<ProjectClosedEvent>()
                .Subscribe(() => this.RefreshUI(this._licenseManager.IsUserSignedIn));

            // Runs once immediately so the menu shows the current state without waiting for an
            // event.
            this.RefreshUI(this._licenseManager.IsUserSignedIn);

            // TimeSpan(6, 0, 0) is six hours; each tick only refreshes the icon and tooltip.
            this._timer = new DispatcherTimer() { Interval = new TimeSpan(6, 0, 0) };
            this._timer.Tick += Timer_Tick;
            this._timer.Start();

            // Runs after RefreshUI, so the tool starts with the user icon and no tooltip whatever
            // RefreshUI set.
            this.SmallImage = (ImageSource)Resources["UserIcon"];
            this.ToolTip = null;

            this._loading = false;
        }

        private void LicenseInformation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var listwindow = new LicenseListWindow();
                listwindow.Initialize(this._licenseManager);
                // Walks up from the parent through visual parents until a Window is found and
                // makes it the dialog's owner; if none is found the dialog opens unowned.
                DependencyObject obj = this.Parent;
                while (!(obj is Window) && obj != null)
                {
                    obj = VisualTreeHelper.GetParent(obj);
                }
                if (obj != null)
                {
                    listwindow.Owner = obj as Window;
                }
                listwindow.ShowDialog();
            }
            catch (Exception ex)
            {
                // Any failure creating, initializing or showing the list is shown in a message box
                // instead of propagating.
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void BrowseSawtoothAccount_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("http://account.fabrikam.example/");
            }
            catch
            {
                // Any failure to launch the browser falls back to a message telling the user to
                // visit the site by hand.
                MessageBox.Show("The Fabrikam Account website could not be automatically launched.  Please use your web browser to visit http://account.fabrikam.example.",
                    "Browse to Fabrikam Account", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private async void SignOut_Click(object sender, RoutedEventArgs e)
        {
            await this._licenseManager.SignOutAsync();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            this.RefreshExpiredTooltipAndWarningIcon();
        }

        private void TierButton_Click(object sender, RoutedEventArgs e)
        {
            // Ignores clicks while MenuTool_Loaded is running.
            if (this._loading)
                return;
            // Commercial is the result when the sender is none of the three tier buttons.
            var newValue = LicensingMode.Commercial;
            if (sender == this._retailLicenseTier)
                newValue = LicensingMode.Retail;
            if (sender == this._researchLicenseTier)
                newValue = LicensingMode.Research;
            if (sender == this._academicLicenseTier)
                newValue = LicensingMode.Academic;

            this._licenseManager.CurrentLicensingMode = newValue;
            // Check states are read back from the manager after setting the mode, so the buttons
            // show the mode the manager holds.
            this._retailLicenseTier.IsChecked = this._licenseManager.CurrentLicensingMode == LicensingMode.Retail;
            this._researchLicenseTier.IsChecked = this._licenseManager.CurrentLicensingMode == LicensingMode.Research;
            this._academicLicenseTier.IsChecked = this._licenseManager.CurrentLicensingMode == LicensingMode.Academic;

            if (this.ProjectVM != null && this.ProjectVM.Project != null)
            {
                // Stores the tier name on the project and marks it dirty so the choice is saved
                // with it; with no project loaded only the manager changes.
                this.ProjectVM.Project.AdditionalSettings["LicensingTier"] = newValue.ToString();
                this.ProjectVM.IsDirty = true;
            }

            // Published whether or not a project is open.
            SystemEvents.Events.GetEvent<LicensingTierChangedEvent>().Publish();
        }

        private void RefreshExpiredTooltipAndWarningIcon()
        {
            // Besides the signed-in branch of RefreshUI, only the timer tick calls this, so after
            // sign-out the warning icon and tooltip appear on the next tick.
            if (this._licenseManager.IsUserSignedIn)
            {
                this.SmallImage = (ImageSource)this.Resources["UserIcon"];
                this.ToolTip = null;
            }
            else
            {
                this.SmallImage = (ImageSource)this.Resources["WarningIcon"];
                this.ToolTip = "You must sign in before continuing.";
            }
        }

        private void RefreshUI(bool issignedin)
        {
            // Dispatcher.Invoke runs the update on the control's UI thread, so events raised on
            // other threads can still update elements.
            this.Dispatcher.Invoke(() =>
            {
                if (issignedin)
                {
                    this.Caption = " " + this._licenseManager.UserName;
                    this.RefreshExpiredTooltipAndWarningIcon();
                }
                else
                {
                    this.Caption = string.Empty;
                    this.SmallImage = (ImageSource)this.Resources["UserIcon"];
                    this.ToolTip = string.Empty;
                }

                // The tier menu shows only with two or more modes; a null LicensingModes makes the
                // comparison null > 1, which is false, so the menu collapses. Each tier button is
                // visible only if its mode is offered and checked only if it is current.
                if (this._licenseManager.LicensingModes?.Count > 1)
                {
                    this._licensingTiersMenu.Visibility = Visibility.Visible;
                    this._retailLicenseTier.Visibility = this._licenseManager.LicensingModes.Contains(LicensingMode.Retail) ? Visibility.Visible : Visibility.Collapsed;
                    this._retailLicenseTier.IsChecked = this._licenseManager.CurrentLicensingMode == LicensingMode.Retail;
                    this._researchLicenseTier.Visibility = this._licenseManager.LicensingModes.Contains(LicensingMode.Research) ? Visibility.Visible : Visibility.Collapsed;
                    this._researchLicenseTier.IsChecked = this._licenseManager.CurrentLicensingMode == LicensingMode.Research;
                    this._academicLicenseTier.Visibility = this._licenseManager.LicensingModes.Contains(LicensingMode.Academic) ? Visibility.Visible : Visibility.Collapsed;
                    this._academicLicenseTier.IsChecked = this._licenseManager.CurrentLicensingMode == LicensingMode.Academic;
                }
                else
                {
                    this._licensingTiersMenu.Visibility = Visibility.Collapsed;
                }
            });
        }
    }
}
