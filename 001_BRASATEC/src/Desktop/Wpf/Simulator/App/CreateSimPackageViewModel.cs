/*
 * Runs a wizard that collects the settings for a simulator package. Its tabs are an introduction,
 * utility runs, scenarios, the default simulation method, permissions and branding. Create copies
 * run labels and scenarios from the project view model as checkable items, loads the named
 * permissions profiles from application settings plus a "Custom" entry, and restores the profile
 * stored in the project's additional settings. Edits to the permission grid go through each item's
 * DirtyAction into UpdatePermissionDependency, which reapplies the dependency rules and moves the
 * selection to Custom when the grid matches no stored profile. Finish asks for a target file name
 * and closes the window, leaving PackageFileName, the checked items and ToPermissionsProfile as
 * the result.
 */
using Microsoft.Win32;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation;
using BRASATEC.Data;
using BRASATEC.Desktop.Licensing;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Extensions.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.IO;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// Has only a private constructor, so instances come from Create, which fills every collection
    /// and the permission grid before the view binds to them.
    /// </summary>
    internal class CreateSimPackageViewModel : BindableBase
    {
        /// <summary>
        /// Starts true in the constructor, and only CancelWindow sets it to false.
        /// </summary>
        public bool Success { get; private set; }

        /// <summary>
        /// Tab indices in wizard order, used as values of SelectedTabIndex; BackTab and NextTab
        /// step between them and skip Utilities when it is collapsed.
        /// </summary>
        private const int Introduction = 0;
        private const int Utilities = 1;
        private const int Scenario = 2;
        private const int SimMethodTab = 3;
        private const int PermissionsTab = 4;
        private const int Branding = 5;

        /// <summary>
        /// Basic and Expert are locked against saving and removal by CanSaveProfile and
        /// CanRemoveProfile; Custom is appended to the list in Create and has no settings entry of
        /// its own, only a slot in _profiles.
        /// </summary>
        private const string CustomProfile = "Custom";
        private const string BasicProfile = "Basic";
        private const string ExpertProfile = "Expert";

        private ProjectViewModel _projectvm;

        /// <summary>
        /// Each item starts checked, and Create hooks its PropertyChanged so that every check
        /// change re-evaluates FinishCommand.
        /// </summary>
        public ObservableCollection<SelectableItem> UtilityRuns { get; set; } = new ObservableCollection<SelectableItem>();

        /// <summary>
        /// Holds one item per SimulationMethod value; UpdateSimulationMethod keeps at most one of
        /// them checked.
        /// </summary>
        public ObservableCollection<SelectableItem> DefaultSimMethods { get; set; } = new ObservableCollection<SelectableItem>();

        public ObservableCollection<SelectableItem> Scenarios { get; set; } = new ObservableCollection<SelectableItem>();

        private CreateSimPackageViewModel()
        {
            // ObservesProperty re-queries CanExecute whenever the named property raises a change,
            // which keeps Back and Next enabled only inside the valid tab range.
            BackCommand = new DelegateCommand(BackTab, CanBackTab).ObservesProperty(() => SelectedTabIndex);
            NextCommand = new DelegateCommand(NextTab, CanNextTab).ObservesProperty(() => SelectedTabIndex);
            // Observing the collection properties only reacts when a whole collection is replaced;
            // check changes on single items are forwarded separately in Create.
            FinishCommand = new DelegateCommand<Window>(FinishTab, CanFinishTab)
                .ObservesProperty(() => UtilityRuns)
                .ObservesProperty(() => Scenarios);
            CancelCommand = new DelegateCommand<Window>(CancelWindow);
            ChooseBrandingImageCommand = new DelegateCommand(ChooseBrandingImage);
            SaveProfileCommand = new DelegateCommand<Window>(SaveProfile, CanSaveProfile).ObservesProperty(() => SelectedProfile);
            RemoveProfileCommand = new DelegateCommand(RemoveProfile, CanRemoveProfile).ObservesProperty(() => SelectedProfile);
            Success = true;
        }

        /// <summary>
        /// The order of steps matters: _profiles must hold every name before SelectedProfile is
        /// assigned, because the setter looks up the name, and Permissions must exist before
        /// UpdatePermissionDependency runs.
        /// </summary>
        public static CreateSimPackageViewModel Create(ProjectViewModel projectvm)
        {
            CreateSimPackageViewModel vm = new CreateSimPackageViewModel();
            vm._projectvm = projectvm;

            foreach (string runlabel in projectvm.UtilityRunLabels)
            {
                // The handler is a no-op because runs and scenarios are independent checkboxes;
                // only the radio-style method items get a real handler.
                SelectableItem runitem = new SelectableItem(runlabel, true, (o, e) => { });
                runitem.PropertyChanged += (o, e) => vm.FinishCommand.RaiseCanExecuteChanged();
                vm.UtilityRuns.Add(runitem);
            }

            foreach (ScenarioViewModel scenario in projectvm.Scenarios)
            {
                SelectableItem scenarioitem = new SelectableItem(scenario.Label, true, (o, e) => { });
                scenarioitem.PropertyChanged += (o, e) => vm.FinishCommand.RaiseCanExecuteChanged();
                vm.Scenarios.Add(scenarioitem);
            }

            // Copies each application-wide profile into _profiles and collects the names, so the
            // dropdown lists the stored profiles in settings order with Custom last.
            List<string> profilenames = new List<string>();
            foreach (string key in GlobalApplicationProperties.AppSettings.PermissionsProfiles.Keys)
            {
                vm._profiles[key] = GlobalApplicationProperties.AppSettings.PermissionsProfiles[key];
                profilenames.Add(key);
            }
            profilenames.Add(CustomProfile);
            vm.AvailableProfiles = new ObservableCollection<string>(profilenames);

            // A stored selection is restored together with the serialized profile in
            // CurrentPermissionsProfile, so the exact saved grid comes back even if the named
            // profile was changed since.
            if (vm._projectvm.Project.AdditionalSettings.ContainsKey("SelectedPermissionsProfile"))
            {
                string savedprofile = vm._projectvm.Project.AdditionalSettings["SelectedPermissionsProfile"];
                vm._currentprofile = XmlSerializer<PermissionsProfile>.ReadFromString(vm._projectvm.Project.AdditionalSettings["CurrentPermissionsProfile"], "");
                // Custom is mapped to the restored profile before any selection is made, so the
                // grid comparison in UpdatePermissionDependency can still match it.
                vm._profiles[CustomProfile] = vm._currentprofile;
                // If the saved name no longer exists, the OR short-circuits before _profiles is
                // indexed with it. If the name exists but its stored definition now differs from
                // the restored one, Custom is chosen so the restored grid is kept rather than
                // overwritten.
                if (!vm.AvailableProfiles.Contains(savedprofile) || !vm._currentprofile.Equals(vm._profiles[savedprofile]))
                {
                    vm.SelectedProfile = CustomProfile;
                }
                else
                {
                    vm.SelectedProfile = savedprofile;
                }
            }
            else
            {
                // With no stored selection the first settings profile is used; First throws if the
                // settings hold no profiles at all.
                vm._currentprofile = GlobalApplicationProperties.AppSettings.PermissionsProfiles.Values.First();
                vm.SelectedProfile = GlobalApplicationProperties.AppSettings.PermissionsProfiles.Keys.First();
                vm._profiles[CustomProfile] = vm._currentprofile;
            }

            // Falls back to the description of the enum's default value. Each method item is
            // checked only when its description equals this string, so an unknown stored value
            // leaves every item unchecked.
            string defaultmethod = vm._projectvm.Project.AdditionalSettings.GetValueAsType<string>("ClientSimDefaultSimulationMethod", default(SimulationMethod).ToDescription());
            foreach (SimulationMethod method in Analysis.EnumerationExtensions.GetValues<SimulationMethod>())
            {
                string description = method.ToDescription();
                vm.DefaultSimMethods.Add(new SelectableItem(description, defaultmethod == description, vm.UpdateSimulationMethod));
            }

            // Rebuilds the grid from _currentprofile even when the SelectedProfile setter already
            // did so, because the Custom branch never rebuilds it.
            vm.Permissions = vm.ToPermissionItems(vm._currentprofile);
            vm.UpdatePermissionDependency();
            return vm;
        }

        private int _selectedtabindex;
        public int SelectedTabIndex
        {
            get { return _selectedtabindex; }
            set
            {
                _selectedtabindex = value;
                RaisePropertyChanged(nameof(SelectedTabIndex));
            }
        }

        private string _errortext = string.Empty;
        public string ErrorText
        {
            get { return _errortext; }
            private set
            {
                _errortext = value;
                RaisePropertyChanged(nameof(ErrorText));
            }
        }

        /// <summary>
        /// Stays null until FinishTab's save dialog is confirmed.
        /// </summary>
        public string PackageFileName {get;private set;}

        //read-only
        public Visibility UtilitiesVisible
        {
            get
            {
                // The tab only appears with two or more runs; with a single run there is nothing
                // to choose, so Next goes straight from Introduction to Scenario.
                return (UtilityRuns != null && UtilityRuns.Count() > 1) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        //read-only
        public SimulationMethod SelectedSimulationMethod
        {
            get
            {
                // Maps the first checked item's label back to the enum through its description,
                // which needs at least one checked item.
                return (DefaultSimMethods.Where(s => s.IsChecked).First()).Label.FromDescription<SimulationMethod>();
            }
        }

        /// <summary>
        /// Gives the method items radio-button behaviour. SelectableItem fires this handler only
        /// when an item becomes checked, so the items unchecked here do not call it again.
        /// </summary>
        private void UpdateSimulationMethod(object sender, EventArgs e)
        {
            foreach(SelectableItem s in DefaultSimMethods)
            {
                if (s != sender)
                {
                    s.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// _currentprofile is the profile last loaded by name or restored in Create. _profiles maps
        /// each name, Custom included, to its profile.
        /// </summary>
        private PermissionsProfile _currentprofile = new PermissionsProfile();
        private readonly Dictionary<string, PermissionsProfile> _profiles = new Dictionary<string, PermissionsProfile>();

        /// <summary>
        /// Makes one grid row per SimulatorPermission value, skipping the fixed ones. Each row's
        /// DirtyAction calls UpdatePermissionDependency, so any change to a row reapplies the
        /// rules.
        /// </summary>
        private ObservableCollection<PermissionItem> ToPermissionItems(PermissionsProfile profile)
        {
            ObservableCollection<PermissionItem> items = new ObservableCollection<PermissionItem>();
            foreach (SimulatorPermission p in Enum.GetValues(typeof(SimulatorPermission)).Cast<SimulatorPermission>())
            {
                //fixed permissions are just dropped for the slim
                if (p.IsOneOf(SimulatorPermissionsManager.FixedPermissions.ToArray()))
                {
                    continue;
                }

                // The profile indexer yields a (show, edit) pair for the permission.
                bool show = profile[p].Item1;
                bool edit = profile[p].Item2;
                items.Add(new PermissionItem(p, show, edit, () => { UpdatePermissionDependency(); }));
            }

            return items;
        }

        /// <summary>
        /// Turns the grid back into a profile. Rows the grid does not contain keep whatever a new
        /// PermissionsProfile holds until the overrides below.
        /// </summary>
        public PermissionsProfile ToPermissionsProfile ()
        {
            PermissionsProfile profile = new PermissionsProfile();
            foreach (PermissionItem i in Permissions)
            {
                profile[i.Permission] = (i.Show, i.Edit);
            }

            //fixed permissions are set to false here for the saved file
            foreach (SimulatorPermission p in SimulatorPermissionsManager.FixedPermissions)
            {
                // Fixed permissions never appear in the grid, so they are written explicitly as
                // hidden and not editable.
                profile[p] = (false, false);
            }

            //prevent the settings for a permission from showing without the permission being enabled
            if (!profile[SimulatorPermission.SimulationMethod].Item1)
            {
                profile[SimulatorPermission.SimulationMethodSettings] = (false, false);
            }
            if (!profile[SimulatorPermission.RangeBehavior].Item1)
            {
                profile[SimulatorPermission.RangeBehaviorSettings] = (false, false);
            }

            return profile;
        }

        /// <summary>
        /// The SelectedProfile setter replaces this collection and raises the change itself; this
        /// auto-property raises nothing.
        /// </summary>
        public ObservableCollection<PermissionItem> Permissions { get; set; }

        /// <summary>
        /// Property setters fire DirtyAction only on a real change, and each item blocks re-entry
        /// through its own calls, so the nested calls this method sets off stop once the values
        /// stop changing.
        /// </summary>
        private void UpdatePermissionDependency()
        {

            // A permission can be made editable only while it is shown.
            foreach (PermissionItem i in Permissions) { i.CanEdit = i.Show; }

            //look for dependency issues
            PermissionItem simMethodDep = Permissions.Where(p => p.Permission == SimulatorPermission.SimulationMethod).Single();
            PermissionItem simMethodSettingsPerm = Permissions.Where(p => p.Permission == SimulatorPermission.SimulationMethodSettings).Single();
            // A settings row can be shown only while its parent is shown, and it can be edited
            // only when both are shown.
            simMethodSettingsPerm.CanShow = simMethodDep.Show;
            simMethodSettingsPerm.CanEdit = simMethodSettingsPerm.Show && simMethodDep.Show;

            PermissionItem rangeBehaviorDep = Permissions.Where(p => p.Permission == SimulatorPermission.RangeBehavior).Single();
            PermissionItem rangeBehaviorSettingsPerm = Permissions.Where(p => p.Permission == SimulatorPermission.RangeBehaviorSettings).Single();

            rangeBehaviorSettingsPerm.CanShow = rangeBehaviorDep.Show;
            rangeBehaviorSettingsPerm.CanEdit = rangeBehaviorSettingsPerm.Show && rangeBehaviorDep.Show;

            PermissionItem individualResultsConcealed = Permissions.Where(p => p.Permission == SimulatorPermission.IndividualResults).Single();
            // These five rows are forced to editable and locked, so the Show box is the only
            // control users have over them.
            individualResultsConcealed.Edit = true;
            individualResultsConcealed.CanEdit = false;

            PermissionItem none = Permissions.Where(p => p.Permission == SimulatorPermission.NoneOption).Single();
            none.Edit = true;
            none.CanEdit = false;

            PermissionItem utility = Permissions.Where(p => p.Permission == SimulatorPermission.UtilityReport).Single();
            utility.Edit = true;
            utility.CanEdit = false;

            PermissionItem ppt = Permissions.Where(p => p.Permission == SimulatorPermission.PowerPointReport).Single();
            ppt.Edit = true;
            ppt.CanEdit = false;

            PermissionItem excel = Permissions.Where(p => p.Permission == SimulatorPermission.ExcelReport).Single();
            excel.Edit = true;
            excel.CanEdit = false;

            // Compares the resulting profile with every stored one, including the Custom slot; if
            // none is equal the selection moves to Custom, which leaves the grid as it stands.
            PermissionsProfile tempprofile = ToPermissionsProfile();
            if(!_profiles.Any(kv=>tempprofile.Equals(kv.Value)))
            {
                SelectedProfile = CustomProfile;
            }
        }

        public ObservableCollection<string> AvailableProfiles { get; set; }

        private string _selectedprofile;
        /// <summary>
        /// Selecting a named profile reloads the grid from it. Selecting Custom leaves the current
        /// grid alone so user edits survive. Names must be keys of _profiles.
        /// </summary>
        public string SelectedProfile
        {
            get
            {
                return _selectedprofile;
            }
            set
            {
                _selectedprofile = value;
                if (_selectedprofile != CustomProfile)
                {
                    _currentprofile = _profiles[_selectedprofile];
                    Permissions = ToPermissionItems(_currentprofile);
                    // If the loaded grid, after the dependency rules, equals no stored profile,
                    // this nested call switches the selection to Custom before this setter
                    // finishes.
                    UpdatePermissionDependency();
                    RaisePropertyChanged(nameof(Permissions));
                }

                RaisePropertyChanged(nameof(SelectedProfile));
            }
        }

        public DelegateCommand<Window> SaveProfileCommand { get; set; }
        /// <summary>
        /// Saving is allowed for Custom and user-made profiles, never over Basic or Expert.
        /// </summary>
        private bool CanSaveProfile(Window _)
        {
            return SelectedProfile != BasicProfile && SelectedProfile != ExpertProfile;
        }

        /// <summary>
        /// Asks for a name in a modal dialog and trims it, so " Team " is stored as "Team".
        /// </summary>
        private void SaveProfile(Window window)
        {
            AddCustomPermissionsProfileViewModel vm =
                AddCustomPermissionsProfileViewModel.Create(AvailableProfiles);
            WindowViewLoadService.ShowWindow(vm, isModal: true, owner: window);
            if(vm.Success)
            {
                string profilename = vm.ProfileName.Trim();

                PermissionsProfile profile = ToPermissionsProfile();
                // An existing name is overwritten both in application settings and in _profiles. A
                // new name is added to the settings, the dropdown list and _profiles.
                if (GlobalApplicationProperties.AppSettings.PermissionsProfiles.ContainsKey(profilename))
                {
                    GlobalApplicationProperties.AppSettings.PermissionsProfiles[profilename] = profile;
                    _profiles[profilename] = profile;
                }
                else
                {
                    GlobalApplicationProperties.AppSettings.PermissionsProfiles.Add(profilename, profile);
                    AvailableProfiles.Add(profilename);
                    _profiles.Add(profilename, profile);
                }

                // Selecting the saved name rebuilds the grid from the profile just stored.
                SelectedProfile = profilename;
            }
        }

        public DelegateCommand RemoveProfileCommand { get; set; }
        /// <summary>
        /// Custom cannot be removed, since it has no settings entry and the selection falls back to
        /// it.
        /// </summary>
        private bool CanRemoveProfile()
        {
            return SelectedProfile != BasicProfile && SelectedProfile != ExpertProfile && SelectedProfile != CustomProfile;
        }

        private void RemoveProfile()
        {
            if(MessageBox.Show("Are you sure you want to delete profile?", "Delete Profile", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }
            // Switching to Custom first means the setter never looks up the name being removed,
            // and the current grid stays in place as the Custom state.
            string currentsel = SelectedProfile;
            SelectedProfile = CustomProfile;
            AvailableProfiles.Remove(currentsel);
            _profiles.Remove(currentsel);
            GlobalApplicationProperties.AppSettings.PermissionsProfiles.Remove(currentsel);
        }


        public DelegateCommand ChooseBrandingImageCommand { get; private set; }

        private string _brandingimagefile = string.Empty;
        public string BrandingImageFile
        {
            get { return _brandingimagefile; }
            set
            {
                _brandingimagefile = value;
                RaisePropertyChanged(nameof(BrandingImageFile));
            }
        }

        /// <summary>
        /// Any exception from the dialog, the image load or the color estimate is shown in a
        /// message box instead of propagating.
        /// </summary>
        private void ChooseBrandingImage()
        {
            try
            {
                OpenFileDialog openfiledialog = new OpenFileDialog
                {
                    Title = "Select Image",
                    DefaultExt = ".jpg",
                    Filter = @"Image Files (*.jpg;*.jpeg;*.gif;*.png;*.bmp)|*.jpg;*.jpeg;*.gif;*.png;*.bmp",
                };
                var dr = openfiledialog.ShowDialog();
                if (dr == true)
                {
                    BrandingImageFile = openfiledialog.FileName;
                    RaisePropertyChanged(nameof(BrandingImageFile));

                    BitmapImage newimage = new BitmapImage();
                    newimage.BeginInit();
                    // OnLoad decodes the whole file during EndInit, so the image does not keep
                    // reading from the file afterwards.
                    newimage.CacheOption = BitmapCacheOption.OnLoad;
                    newimage.UriSource = new Uri(openfiledialog.FileName, UriKind.Absolute);
                    newimage.EndInit();
                    BrandingImage = newimage;
                    RaisePropertyChanged(nameof(BrandingImage));

                    // The estimated dominant color becomes the branding color, which also
                    // refreshes BrandingColorBrush.
                    BrandingColor = EstimateBackgroundColor(BrandingImage);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Select Branding Image", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        public BitmapImage BrandingImage { get; private set; }

        private Color _brandingcolor = Colors.Black;
        public Color BrandingColor
        {
            get
            {
                return _brandingcolor;
            }
            set
            {
                _brandingcolor = value;
                RaisePropertyChanged(nameof(BrandingColor));
                // BrandingColorBrush is computed from this color, so it has to be notified with
                // it.
                RaisePropertyChanged(nameof(BrandingColorBrush));
            }
        }

        public Brush BrandingColorBrush
        {
            get
            {
                // Builds a new brush on each read from the current color.
                return new SolidColorBrush(_brandingcolor);
            }
        }

        //Will attempt to find most used, non-transparent color to use as a background color
        private Color EstimateBackgroundColor(BitmapSource source)
        {
            if (source.Format.BitsPerPixel != 32)
            {
                return Colors.Black;
            }

            Size size = new Size(source.PixelWidth, source.PixelHeight);
	        // Row width in bytes, rounded up to whole bytes; for a 32-bit image 100 pixels wide,
	        // (3200 + 7) / 8 = 400.
	        int stride = ((int)size.Width * source.Format.BitsPerPixel + 7) / 8;
	        int bytes = (int)size.Width * (int)size.Height * (source.Format.BitsPerPixel / 8);
            byte[] pixels = new byte[bytes];
            source.CopyPixels(pixels, stride, 0);

            Dictionary<Color, int> colors = new Dictionary<Color,int>();
            for (int i = 0; i < size.Height;i++)
            {
                for (int j = 0; j < size.Width; j++)
                {
                    // Four bytes per pixel in row-major order; in a 4-pixel-wide image, row 1,
                    // column 2 starts at (1 * 4 + 2) * 4 = 24.
                    int pOffset = ((int)i * (int)size.Width + (int)j) * 4 ;
                    if(pixels[pOffset+3] > 10)
                    {
                        // Bytes are read as blue, green, red, alpha, the order of the Bgra32
                        // layout.
                        Color pixelcolor = Color.FromArgb(pixels[pOffset + 3], pixels[pOffset + 2],pixels[pOffset + 1], pixels[pOffset + 0]);
                        if(!colors.ContainsKey(pixelcolor))
                        {
                            colors[pixelcolor] = 1;
                        }
                        else
                        {
                            colors[pixelcolor]++;
                        }
                    }
                }
            }

            // On a tie the later entry in enumeration order wins. If every pixel is nearly
            // transparent the dictionary is empty and Aggregate throws, which ChooseBrandingImage
            // reports in its message box.
            return colors.Aggregate((l,r)=> l.Value > r.Value ? l:r).Key;
        }




        public DelegateCommand BackCommand { get; private set; }
        /// <summary>
        /// Mirrors NextTab; from Scenario it returns to Introduction whenever the Utilities tab is
        /// collapsed.
        /// </summary>
        private void BackTab()
        {
            switch(SelectedTabIndex)
            {
                case Utilities: SelectedTabIndex = Introduction; break;
                case Scenario: SelectedTabIndex = (UtilitiesVisible == Visibility.Visible) ? Utilities : Introduction; break;
                case SimMethodTab: SelectedTabIndex = Scenario; break;
                case PermissionsTab: SelectedTabIndex = SimMethodTab; break;
                case Branding: SelectedTabIndex = PermissionsTab; break;
                default: return;
            }
        }
        /// <summary>
        /// Back is disabled on the first tab and Next on the last, matching the index range from
        /// Introduction to Branding.
        /// </summary>
        private bool CanBackTab() => SelectedTabIndex > Introduction;

        public DelegateCommand NextCommand { get; private set; }
        private void NextTab()
        {
            switch (SelectedTabIndex)
            {
                case Introduction: SelectedTabIndex = (UtilitiesVisible == Visibility.Visible) ? Utilities : Scenario; break;
                case Utilities: SelectedTabIndex = Scenario; break;
                case Scenario: SelectedTabIndex = SimMethodTab; break;
                case SimMethodTab: SelectedTabIndex = PermissionsTab; break;
                case PermissionsTab: SelectedTabIndex = Branding; break;
                default: return;
            }
        }

        private bool CanNextTab() => SelectedTabIndex < Branding;

        public DelegateCommand<Window> FinishCommand { get; private set; }
        /// <summary>
        /// Cancelling the save dialog returns early with the window still open and PackageFileName
        /// unchanged; only a confirmed name closes the window.
        /// </summary>
        private void FinishTab(Window window)
        {
            SaveFileDialog dialog = new SaveFileDialog
            {
                Title = "Save Project",
                DefaultExt = ".sim",
                Filter = SimulatorApp.SaveFileFilter,
                FileName = "Client Simulator.sim"
            };

            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                PackageFileName = dialog.FileName;
            }
            else
            {
                return;
            }

            window.Close();
        }


        //FinishCommand also checks for Utility Runs and Scenario selections
        private bool CanFinishTab(Window _)
        {
            // Each evaluation resets ErrorText and fills it with the first failing check, so the
            // message always describes why Finish is disabled. Prism re-evaluates this when the
            // observed properties raise change notifications or a run or scenario item changes.
            ErrorText = string.Empty;
            // Checks run in order: licence, then runs, then scenarios. An unlicensed install with
            // nothing selected therefore reports only the licence message.
            if (!GlobalApplicationProperties.LicenseManager.IsProductLicensed(Desktop.Licensing.LicenseManager.ProductCode.InterviewDataProcessing))
            {
                ErrorText = "A valid license to create packages is required to continue.";
            }
            else if (UtilityRuns.Count == 0 || !UtilityRuns.Any(x => x.IsChecked))
            {
                ErrorText = "At least one utility run must be selected.";
            }
            else if (Scenarios.Count == 0 || !Scenarios.Any(x => x.IsChecked))
            {
                ErrorText = "At least one scenario must be selected.";
            }

            return string.IsNullOrEmpty(ErrorText);
        }


        public DelegateCommand<Window> CancelCommand { get; private set; }
        /// <summary>
        /// Marks the wizard as not completed before closing, so Success is false afterwards.
        /// </summary>
        private void CancelWindow(Window window)
        {
            Success = false;
            window.Close();
        }

        /// <summary>
        /// A checkbox row whose handler fires only when IsChecked is set to true. The constructor
        /// writes the field directly, so the initial state never calls the handler.
        /// </summary>
        public class SelectableItem : BindableBase
        {
            public bool IsChecked
            {
                get { return _ischecked; }
                set
                {
                    _ischecked = value;
                    if (_ischecked)
                    {
                        IsCheckedClicked?.Invoke(this, EventArgs.Empty);
                    }
                    // Raised on every assignment, even when the value is unchanged, so hooked
                    // listeners such as FinishCommand re-evaluate each time.
                    RaisePropertyChanged(nameof(IsChecked));
                }
            }

            private bool _ischecked;

            /// <summary>
            /// Private and only set through the constructor, so each item has exactly the one
            /// handler it was created with.
            /// </summary>
            private event EventHandler IsCheckedClicked;

            public string Label { get; private set; }

            public SelectableItem(string label, bool ischecked, EventHandler ischeckedhandler)
            {
                Label = label;
                _ischecked = ischecked;
                IsCheckedClicked += ischeckedhandler;
            }
        }

        /// <summary>
        /// A permission grid row with four flags. Each setter raises a change and calls DirtyAction
        /// only when the value really changes.
        /// </summary>
        public class PermissionItem : BindableBase
        {
            /// <summary>
            /// Set while this item's DirtyAction runs, so changes made to this same item during the
            /// callback do not call it again.
            /// </summary>
            private bool _supressedDirtyAction;

            public SimulatorPermission Permission { get; private set; }
            public string Description
            {
                get
                {
                    return Permission.ToDescription();
                }
            }

            public bool Show
            {
                get => _showFlag;
                set
                {
                    if (value != _showFlag)
                    {
                        _showFlag = value;
                        RaisePropertyChanged("Show");
                        if (!_supressedDirtyAction)
                        {
                            _supressedDirtyAction = true;
                            DirtyAction?.Invoke();
                            _supressedDirtyAction = false;
                        }
                    }
                }
            }

            public bool Edit
            {
                get => _editFlag;
                set
                {
                    if (value != _editFlag)
                    {
                        _editFlag = value;
                        RaisePropertyChanged("Edit");
                        if (!_supressedDirtyAction)
                        {
                            _supressedDirtyAction = true;
                            DirtyAction?.Invoke();
                            _supressedDirtyAction = false;
                        }
                    }
                }
            }

            public bool CanShow
            {
                get => _canShowFlag;
                set
                {
                    if (value != _canShowFlag)
                    {
                        _canShowFlag = value;
                        RaisePropertyChanged("CanShow");
                        if (!_supressedDirtyAction)
                        {
                            _supressedDirtyAction = true;
                            DirtyAction?.Invoke();
                            _supressedDirtyAction = false;
                        }
                    }
                }
            }

            public bool CanEdit
            {
                get => _canEditFlag;
                set
                {
                    if (value != _canEditFlag)
                    {
                        _canEditFlag = value;
                        RaisePropertyChanged("CanEdit");
                        if (!_supressedDirtyAction)
                        {
                            _supressedDirtyAction = true;
                            DirtyAction?.Invoke();
                            _supressedDirtyAction = false;
                        }
                    }
                }
            }
            /// <summary>
            /// Stays null through the constructor's Show and Edit assignments, so building a row
            /// never calls back into the view model.
            /// </summary>
            internal Action DirtyAction { get; set; }
            private bool _showFlag = true;
            private bool _editFlag = true;
            /// <summary>
            /// CanShow and CanEdit start true and are narrowed only by UpdatePermissionDependency.
            /// </summary>
            private bool _canShowFlag = true;
            private bool _canEditFlag = true;
            /// <summary>
            /// DirtyAction is assigned last on purpose: setting Show and Edit first keeps row
            /// creation from running the dependency update on a half-built grid.
            /// </summary>
            public PermissionItem(SimulatorPermission permission, bool show, bool edit, Action dirtyaction)
            {
                Permission = permission;
                Show = show;
                Edit = edit;
                DirtyAction = dirtyaction;
            }
             
        }
    }
}
