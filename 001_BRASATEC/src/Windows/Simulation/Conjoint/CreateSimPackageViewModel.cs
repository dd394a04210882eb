/*
 * Backs a five-tab wizard that gathers the options for a simulator package: which utility runs and
 * scenarios to include, the default simulation method, per-feature show/edit permissions, and a
 * branding image with its colour. Create seeds every list from the project and from the
 * application's saved permission profiles, and restores the project's last profile and method
 * choices. Editing any permission runs UpdatePermissionDependency, which reapplies the
 * dependencies between permissions and switches the profile selector to "Custom" once the settings
 * match no stored profile. FinishCommand records the chosen package file name and closes the
 * window, while CancelCommand clears Success; the caller reads the chosen state back from the
 * public properties.
 */
using Microsoft.Win32;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Data.XmlSerializers.Core;
using BRASATEC.Desktop.Licensing;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Extensions.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BRASATEC.Windows.Simulation.Conjoint
{
	class CreateSimPackageViewModel : ViewModelBase
	{
		#region Public Data Objects

		/// <summary>
		/// Checkbox row. The callback fires only when the box becomes checked, not when it is
		/// cleared, and never from the constructor, which writes the backing field directly.
		/// </summary>
		public class SelectableItem : ViewModelBase
		{
			public string Label { get; private set; }
			private bool _ischecked;
			public bool IsChecked
			{
				get { return _ischecked; }
				set
				{
					_ischecked = value;
					// The handler runs before the change notification, so it can clear other items
					// first; clearing goes through this setter with false and so cannot fire the
					// handler again.
					if (_ischecked)
						IsCheckedClicked?.Invoke(this, EventArgs.Empty);
					RaisePropertyChanged(nameof(IsChecked));
				}
			}

			private event EventHandler IsCheckedClicked;

			public SelectableItem(string label, bool ischecked, EventHandler ischeckedhandler)
			{
				Label = label;
				_ischecked = ischecked;
				IsCheckedClicked += ischeckedhandler;
			}
		}

		/// <summary>
		/// One permission row with Show/Edit values and CanShow/CanEdit flags that say whether the
		/// user may change them. A change to any of the four calls DirtyAction, which the owner
		/// wires to UpdatePermissionDependency.
		/// </summary>
		public class PermissionItem : ViewModelBase
		{
			public SimulatorPermission Permission { get; private set; }
			public string Description => Permission.ToDescription();

			private bool _showFlag = true;
			public bool Show
			{
				get { return _showFlag; }
				set
				{
					if (value == _showFlag) return;
					_showFlag = value;
					RaisePropertyChanged(nameof(Show));

					// The guard is per item: it stops changes this item receives while its own
					// callback runs from calling the action again. Changes to other items still
					// call it, and the early return on an unchanged value ends that chain once the
					// values settle.
					if (_supressedDirtyAction) return;
					_supressedDirtyAction = true;
					DirtyAction?.Invoke();
					_supressedDirtyAction = false;
				}
			}

			private bool _editFlag = true;
			public bool Edit
			{
				get { return _editFlag; }
				set
				{
					if (value == _editFlag) return;
					_editFlag = value;
					RaisePropertyChanged(nameof(Edit));

					if (_supressedDirtyAction) return;
					_supressedDirtyAction = true;
					DirtyAction?.Invoke();
					_supressedDirtyAction = false;
				}
			}

			private bool _canShowFlag = true;
			public bool CanShow
			{
				get { return _canShowFlag; }
				set
				{
					if (value == _canShowFlag)
						return;
					_canShowFlag = value;
					RaisePropertyChanged(nameof(CanShow));

					if (_supressedDirtyAction)
						return;
					_supressedDirtyAction = true;
					DirtyAction?.Invoke();
					_supressedDirtyAction = false;
				}
			}

			private bool _canEditFlag = true;
			public bool CanEdit
			{
				get { return _canEditFlag; }
				set
				{
					if (value == _canEditFlag)
						return;
					_canEditFlag = value;
					RaisePropertyChanged(nameof(CanEdit));

					if (_supressedDirtyAction)
						return;
					_supressedDirtyAction = true;
					DirtyAction?.Invoke();
					_supressedDirtyAction = false;
				}
			}

			/// <summary>
			/// Re-entrancy flag shared by the four setters of this item.
			/// </summary>
			private bool _supressedDirtyAction = false;
			internal Action DirtyAction { get; set; }

			public PermissionItem(SimulatorPermission permission, bool show, bool edit, Action dirtyaction)
			{
				Permission = permission;
				// DirtyAction is still null here, so these assignments never trigger the
				// dependency update.
				Show = show;
				Edit = edit;
				DirtyAction = dirtyaction;
			}
		}




		private ProjectViewModel _projectvm;
		private const int MaxTabs = 5;
		/// <summary>
		/// Tab indices in page order; the Back and Next handlers and the tab control's
		/// SelectedIndex binding both rely on these numbers.
		/// </summary>
		private const int Introduction = 0;
		private const int Utilities = 1;
		private const int Scenario = 2;
		private const int PermissionsTab = 3;
		private const int Branding = 4;


		public ObservableCollection<SelectableItem> UtilityRuns { get; set; } =
			new ObservableCollection<SelectableItem>();

		public ObservableCollection<SelectableItem> DefaultSimMethods { get; set; } =
			new ObservableCollection<SelectableItem>();

		public ObservableCollection<SelectableItem> Scenarios { get; set; } =
			new ObservableCollection<SelectableItem>();

		private int _selectedtabindex;

		/// <summary>
		/// Profile whose values currently fill Permissions.
		/// </summary>
		private PermissionsProfile _currentprofile = new PermissionsProfile();
		/// <summary>
		/// Selectable profiles by name: a copy of the application's saved profiles plus a "Custom"
		/// entry holding the profile as first loaded.
		/// </summary>
		private readonly Dictionary<string, PermissionsProfile> _profiles = new Dictionary<string, PermissionsProfile>();
		private string _selectedprofile;
		private string _errortext = string.Empty;

		#endregion

		#region Public Methods

		private CreateSimPackageViewModel()
		{
			BackCommand = new BasicCommand(BackTab, CanBackTab);
			NextCommand = new BasicCommand(NextTab, CanNextTab);
			FinishCommand = new BasicCommand(FinishTab, CanFinishTab);
			CancelCommand = new BasicCommand(CancelWindow);

			ChooseBrandingImageCommand = new BasicCommand(ChooseBrandingImage);

			SaveProfileCommand = new BasicCommand(SaveProfile, CanSaveProfile);
			RemoveProfileCommand = new BasicCommand(RemoveProfile, CanRemoveProfile);

			Success = true;
		}

		/// <summary>
		/// Order matters: AvailableProfiles and _profiles must exist before SelectedProfile is set,
		/// because its setter reads _profiles, and Permissions must be built before
		/// UpdatePermissionDependency runs.
		/// </summary>
		public static CreateSimPackageViewModel Create(ProjectViewModel projectvm)
		{
			var createSimPackageViewModel = new CreateSimPackageViewModel();
			createSimPackageViewModel._projectvm = projectvm;

			foreach (var utilityLabel in projectvm.UtilityRunLabels)
				createSimPackageViewModel.UtilityRuns.Add(new SelectableItem(utilityLabel, true, (o, e) => { }));

			foreach (var scenario in projectvm.Scenarios)
				createSimPackageViewModel.Scenarios.Add(new SelectableItem(scenario.Label, true, (o, e) => { }));

			var profiles = new List<string>();
			foreach (var k in GlobalApplicationProperties.AppSettings.PermissionsProfiles.Keys)
			{
				createSimPackageViewModel._profiles[k] = GlobalApplicationProperties.AppSettings.PermissionsProfiles[k];
				profiles.Add(k);
			}

			profiles.Add("Custom");
			createSimPackageViewModel.AvailableProfiles = new ObservableCollection<string>(profiles);

			// The project stores both the name of its last profile and the profile values
			// themselves.
			if (createSimPackageViewModel._projectvm.Project.AdditionalSettings.ContainsKey("SelectedPermissionsProfile"))
			{
				var profilename =
					createSimPackageViewModel._projectvm.Project.AdditionalSettings["SelectedPermissionsProfile"];
				createSimPackageViewModel._currentprofile =
					XmlSerializer<PermissionsProfile>.ReadFromString(createSimPackageViewModel._projectvm.Project
						.AdditionalSettings["CurrentPermissionsProfile"]);

				createSimPackageViewModel._profiles["Custom"] = createSimPackageViewModel._currentprofile;
				// Only when the name is still offered is the named profile looked up, thanks to
				// short-circuiting. If the saved values differ from that profile, for example
				// after the user changed it, the values are kept and shown as "Custom".
				if (!createSimPackageViewModel.AvailableProfiles.Contains(profilename) ||
				    !createSimPackageViewModel._currentprofile.Equals(
					    createSimPackageViewModel._profiles[profilename]))
					createSimPackageViewModel.SelectedProfile = "Custom";
				else
					createSimPackageViewModel.SelectedProfile = profilename;
			}
			else
			{
				// With no saved choice, the first application profile is used. Setting
				// SelectedProfile also rebuilds Permissions from that profile.
				createSimPackageViewModel._currentprofile = GlobalApplicationProperties.AppSettings.PermissionsProfiles
					.Values.First();
				createSimPackageViewModel.SelectedProfile =
					GlobalApplicationProperties.AppSettings.PermissionsProfiles.Keys.First();
				createSimPackageViewModel._profiles["Custom"] = createSimPackageViewModel._currentprofile;
			}

			// Stored as the method's description text; when absent, the description of FirstChoice
			// is used. An item starts checked only if its label equals this text.
			var simmethod = projectvm.Project.AdditionalSettings.GetValueAsType("ClientSimDefaultSimulationMethod",
				SimulationMethod.FirstChoice.ToDescription());
			foreach (var method in EnumerationExtensions.GetValues<SimulationMethod>())
			{
				var label = method.ToDescription();
				createSimPackageViewModel.DefaultSimMethods.Add(new SelectableItem(label, simmethod == label,
					createSimPackageViewModel.UpdateSimulationMethod));
			}

			// Rebuilt here because the "Custom" branch above does not touch Permissions.
			createSimPackageViewModel.Permissions = createSimPackageViewModel.ToPermissionItems(
				createSimPackageViewModel._currentprofile);

			createSimPackageViewModel.UpdatePermissionDependency();

			return createSimPackageViewModel;
		}

		public bool Success { get; private set; }

		public int SelectedTabIndex
		{
			get { return _selectedtabindex; }
			set
			{
				_selectedtabindex = value;
				RaisePropertyChanged(nameof(SelectedTabIndex));
			}
		}

		public string ErrorText
		{
			get { return _errortext; }
			private set
			{
				_errortext = value;
				RaisePropertyChanged(nameof(ErrorText));
			}
		}

		public string PackageFileName { get; private set; }

		#endregion

		#region Introduction

		/// <summary>
		/// The Utilities tab appears only with two or more utility runs; with a single run there is
		/// nothing to choose. The Back and Next handlers skip it on the same test.
		/// </summary>
		public Visibility UtilitiesVisible
		{
			get
			{
				return UtilityRuns != null && UtilityRuns.Count() > 1 ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		#endregion

		#region Utility Runs

		/// <summary>
		/// Maps the first checked label back to the enum via its description.
		/// </summary>
		public SimulationMethod SelectedSimulationMethod => DefaultSimMethods.Where(s => s.IsChecked).First().Label
			.FromDescription<SimulationMethod>();

		private void UpdateSimulationMethod(object sender, EventArgs e)
		{
			foreach (var method in DefaultSimMethods)
			{
				if (method == sender)
					continue;

				method.IsChecked = false;
			}
		}

		#endregion

		#region Scenarios

		#endregion

		#region Permission

		/// <summary>
		/// Builds one row for each enum value except the fixed permissions, using the profile's
		/// (show, edit) pair. Each row calls UpdatePermissionDependency when changed.
		/// </summary>
		private ObservableCollection<PermissionItem> ToPermissionItems(PermissionsProfile profile)
		{
			var permissions = new ObservableCollection<PermissionItem>();

			foreach (
				SimulatorPermission permission in
				Enum.GetValues(typeof(SimulatorPermission)).Cast<SimulatorPermission>())
			{
				if (permission.IsOneOf(SimulatorPermissionsManager.FixedPermissions.ToArray()))
					continue;

				var perm = profile[permission];

				permissions.Add(new PermissionItem(permission, perm.Item1, perm.Item2, () => UpdatePermissionDependency()));
			}

			return permissions;
		}

		/// <summary>
		/// Reads the rows back into a profile. Fixed permissions are always written as (false,
		/// false), and a settings permission is turned off whenever its parent is hidden. For
		/// example, if SimulationMethod has Show false, SimulationMethodSettings becomes (false,
		/// false) whatever its row says.
		/// </summary>
		public PermissionsProfile ToPermissionsProfile()
		{
			var returnprofile = new PermissionsProfile();

			foreach (var perm in Permissions)
				returnprofile[perm.Permission] = (perm.Show, perm.Edit);

			foreach (var perm in SimulatorPermissionsManager.FixedPermissions)
				returnprofile[perm] = (false, false);

			//Deal with the subordinates
			if (!returnprofile[SimulatorPermission.SimulationMethod].Item1)
				returnprofile[SimulatorPermission.SimulationMethodSettings] = (false, false);

			if (!returnprofile[SimulatorPermission.RangeBehavior].Item1)
				returnprofile[SimulatorPermission.RangeBehaviorSettings] = (false, false);

			return returnprofile;
		}

		/// <summary>
		/// Each Single call needs the permission to appear exactly once in Permissions, so none of
		/// these seven permissions may be among the fixed ones.
		/// </summary>
		private void UpdatePermissionDependency()
		{
			// By default a permission's Edit box is usable only while it is shown.
			foreach (var perm in Permissions)
				perm.CanEdit = perm.Show;

			var count = Permissions.Where(p => p.Permission == SimulatorPermission.SimulationMethod).Single();
			var canedit = Permissions.Where(p => p.Permission == SimulatorPermission.SimulationMethodSettings).Single();
			// A settings row can be shown only while its parent is shown, and edited only while
			// both are shown.
			canedit.CanShow = count.Show;
			canedit.CanEdit = canedit.Show && count.Show;

			count = Permissions.Where(p => p.Permission == SimulatorPermission.RangeBehavior).Single();
			var can = Permissions.Where(p => p.Permission == SimulatorPermission.RangeBehaviorSettings).Single();
			can.CanShow = count.Show;
			can.CanEdit = can.Show && count.Show;

			// These five are always editable when shown, and the user cannot change that.
			count = Permissions.Where(p => p.Permission == SimulatorPermission.IndividualResults).Single();
			count.Edit = true;
			count.CanEdit = false;

			count = Permissions.Where(p => p.Permission == SimulatorPermission.NoneOption).Single();
			count.Edit = true;
			count.CanEdit = false;

			count = Permissions.Where(p => p.Permission == SimulatorPermission.UtilityReport).Single();
			count.Edit = true;
			count.CanEdit = false;

			count = Permissions.Where(p => p.Permission == SimulatorPermission.PowerPointReport).Single();
			count.Edit = true;
			count.CanEdit = false;

			count = Permissions.Where(p => p.Permission == SimulatorPermission.ExcelReport).Single();
			count.Edit = true;
			count.CanEdit = false;

			//Get temp profile of updated settings;
			PermissionsProfile tempprofile = ToPermissionsProfile();

			// The check includes the "Custom" entry, so settings that still match what was loaded
			// keep the current selection. Switching to "Custom" leaves Permissions as they are,
			// because that setter branch does not rebuild them.
			if (!_profiles.Any(kv => tempprofile.Equals(kv.Value)))
				SelectedProfile = "Custom";
		}

		public ObservableCollection<PermissionItem> Permissions { get; set; }

		public ObservableCollection<string> AvailableProfiles { get; set; }

		/// <summary>
		/// Choosing a named profile replaces the rows with a fresh set built from it and raises
		/// Permissions so the grid rebinds. "Custom" only changes the label. The name must be a key
		/// in _profiles.
		/// </summary>
		public string SelectedProfile
		{
			get { return _selectedprofile; }
			set
			{
				_selectedprofile = value;
				if (_selectedprofile != "Custom")
				{
					_currentprofile = _profiles[_selectedprofile];
					Permissions = ToPermissionItems(_currentprofile);
					UpdatePermissionDependency();
					RaisePropertyChanged(nameof(Permissions));
				}

				RaisePropertyChanged(nameof(SelectedProfile));
			}
		}

		public BasicCommand SaveProfileCommand { get; set; }

		/// <summary>
		/// "Basic" and "Expert" are treated as built-in names that cannot be overwritten.
		/// </summary>
		private bool CanSaveProfile(object obj)
		{
			return SelectedProfile != "Basic" && SelectedProfile != "Expert";
		}

		/// <summary>
		/// The command parameter is cast to Window and used as the owner of the name dialog.
		/// </summary>
		private void SaveProfile(object obj)
		{
			var addcust = AddCustomPermissionsProfileViewModel.Create(AvailableProfiles);
			WindowViewLoadService.ShowWindow(addcust, true, (Window)obj);

			if (addcust.Success)
			{
				var profilename = addcust.ProfileName.Trim();
				var profiletosave = ToPermissionsProfile();
				// An existing name is overwritten in both dictionaries without being added to the
				// list again. A new name is added to all three collections.
				if (GlobalApplicationProperties.AppSettings.PermissionsProfiles.ContainsKey(profilename))
				{
					GlobalApplicationProperties.AppSettings.PermissionsProfiles[profilename] = profiletosave;
					_profiles[profilename] = profiletosave;
				}
				else
				{
					GlobalApplicationProperties.AppSettings.PermissionsProfiles.Add(profilename, profiletosave);
					AvailableProfiles.Add(profilename);
					_profiles.Add(profilename, profiletosave);
				}

				// Reselecting the saved name rebuilds the rows from the stored profile, and the
				// dependency check then matches it.
				SelectedProfile = profilename;
			}
		}

		public BasicCommand RemoveProfileCommand { get; set; }

		private bool CanRemoveProfile(object obj)
		{
			// Besides the built-in names, "Custom" is never a stored profile that can be removed.
			return SelectedProfile != "Basic" && SelectedProfile != "Expert" && SelectedProfile != "Custom";
		}

		private void RemoveProfile(object obj)
		{
			if (MessageBox.Show("Are you sure you want to delete profile?", "Delete Profile", MessageBoxButton.YesNo,
				MessageBoxImage.Question) == MessageBoxResult.No)
				return;

			// The name is copied before SelectedProfile changes. Selection moves to "Custom" first
			// so the selected value no longer names the entry being removed, and the current rows
			// stay on screen as custom settings.
			var profilename = SelectedProfile.Copy();
			SelectedProfile = "Custom";
			AvailableProfiles.Remove(profilename);
			_profiles.Remove(profilename);
			GlobalApplicationProperties.AppSettings.PermissionsProfiles.Remove(profilename);
		}

		#endregion

		#region Branding

		public BasicCommand ChooseBrandingImageCommand { get; private set; }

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

		private void ChooseBrandingImage(object parameter)
		{
			try
			{
				var dialog = new OpenFileDialog
				{
					Title = "Select Image",
					DefaultExt = ".jpg",
					Filter = "Image Files (*.jpg;*.jpeg;*.gif;*.png;*.bmp)|*.jpg;*.jpeg;*.gif;*.png;*.bmp"
				};

				if (dialog.ShowDialog().GetValueOrDefault())
				{
					BrandingImageFile = dialog.FileName;
					RaisePropertyChanged(nameof(BrandingImageFile));

					var imgsrc = new BitmapImage();
					imgsrc.BeginInit();
					// OnLoad reads the whole file during EndInit, so the image does not depend on
					// the file afterwards.
					imgsrc.CacheOption = BitmapCacheOption.OnLoad;
					imgsrc.UriSource = new Uri(dialog.FileName, UriKind.Absolute);
					imgsrc.EndInit();

					BrandingImage = imgsrc;
					RaisePropertyChanged(nameof(BrandingImage));
					// Any failure, from the dialog through bitmap decoding, is reported in a
					// message box and leaves the earlier values of properties not yet set.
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
			get { return _brandingcolor; }
			set
			{
				_brandingcolor = value;
				RaisePropertyChanged(nameof(BrandingColor));
				RaisePropertyChanged(nameof(BrandingColorBrush));
			}
		}

		/// <summary>
		/// A new brush on every read. The BrandingColor setter raises this name too so bindings
		/// refresh.
		/// </summary>
		public Brush BrandingColorBrush => new SolidColorBrush(_brandingcolor);

		/// <summary>
		/// Takes the most frequent colour among pixels with alpha above 10 as the background
		/// estimate. Formats other than 32 bits per pixel, or images with no such pixel, give
		/// black.
		/// </summary>
		private Color EstimateBackgroundColor(BitmapSource source)
		{
			if (source.Format.BitsPerPixel != 32)
				return Colors.Black;

			var size = new Size(source.PixelWidth, source.PixelHeight);
			var pixelBufferSize = (int)size.Width * (int)size.Height * (source.Format.BitsPerPixel / 8);
			// Bytes per row, rounded up to whole bytes. For a 2x2 image: (2*32+7)/8 = 8 bytes per
			// row, a 16-byte buffer, and pixel (row 1, col 0) at offset (1*2+0)*4 = 8.
			var stride = (((int)size.Width * source.Format.BitsPerPixel) + 7) / 8;
			var pixelBuffer = new byte[pixelBufferSize];

			source.CopyPixels(pixelBuffer, stride, 0);

			var colorDict = new Dictionary<Color, int>();

			for (var row = 0; row < size.Height; row++)
			{
				for (var col = 0; col < size.Width; col++)
				{
					var offset = (int)(row * size.Width + col) * 4;
					// Reads the four bytes of each pixel in blue, green, red, alpha order.
					var blue = pixelBuffer[offset + 0];
					var green = pixelBuffer[offset + 1];
					var red = pixelBuffer[offset + 2];
					var alpha = pixelBuffer[offset + 3];

					if (alpha > 10)
					{
						var color = Color.FromArgb(alpha, red, green, blue);

						if (!colorDict.ContainsKey(color))
							colorDict[color] = 1;
						else
							colorDict[color]++;
					}
				}
			}

			if (colorDict.Count == 0)
				return Colors.Black;

			// Keeps the entry with the higher count. On equal counts the right-hand entry wins, so
			// the later one in enumeration order is returned.
			return colorDict.Aggregate((l, r) => l.Value > r.Value ? l : r).Key;
		}

		#endregion

		#region Back/Next/Ok/Cancel

		public BasicCommand BackCommand { get; private set; }

		/// <summary>
		/// Mirrors NextTab: from Scenario it returns to Utilities only when that tab is visible.
		/// From Introduction nothing happens, and CanBackTab disables the command there.
		/// </summary>
		private void BackTab(object parameter)
		{
			switch (SelectedTabIndex)
			{
				case Utilities:
					SelectedTabIndex = Introduction;
					break;
				case Scenario:
					if (UtilitiesVisible == Visibility.Visible)
						SelectedTabIndex = Utilities;
					else
						SelectedTabIndex = Introduction;
					break;
				case PermissionsTab:
					SelectedTabIndex = Scenario;
					break;
				case Branding:
					SelectedTabIndex = PermissionsTab;
					break;
			}
		}

		private bool CanBackTab(object parameter)
		{
			return SelectedTabIndex > Introduction;
		}

		public BasicCommand NextCommand { get; private set; }

		/// <summary>
		/// From Branding there is no next tab; CanNextTab disables the command there.
		/// </summary>
		private void NextTab(object parameter)
		{
			switch (SelectedTabIndex)
			{
				case Introduction:
					if (UtilitiesVisible == Visibility.Visible)
						SelectedTabIndex = Utilities;
					else
						SelectedTabIndex = Scenario;
					break;
				case Utilities:
					SelectedTabIndex = Scenario;
					break;
				case Scenario:
					SelectedTabIndex = PermissionsTab;
					break;
				case PermissionsTab:
					SelectedTabIndex = Branding;
					break;
			}
		}

		private bool CanNextTab(object parameter)
		{
			return SelectedTabIndex < Branding;
		}

		public BasicCommand FinishCommand { get; private set; }

		/// <summary>
		/// If the save dialog is cancelled, the window stays open and PackageFileName keeps its old
		/// value. Success stays true from the constructor.
		/// </summary>
		private void FinishTab(object parameter)
		{
			var dialog = new SaveFileDialog
			{
				Title = "Save Project",
				DefaultExt = ".sim",
				Filter = SimulatorApp.SaveFileFilter,
				FileName = "Client Simulator.sim"
			};

			if (dialog.ShowDialog().GetValueOrDefault())
				PackageFileName = dialog.FileName;
			else
				return;

			var win = parameter as Window;
			win?.Close();
		}

		/// <summary>
		/// The can-execute check also sets ErrorText, so the first failing rule, checked as
		/// license, then utility runs, then scenarios, is shown to the user each time the command
		/// state is re-evaluated.
		/// </summary>
		private bool CanFinishTab(object parameter)
		{
			ErrorText = string.Empty;

			if (!GlobalApplicationProperties.LicenseManager.IsProductLicensed(LicenseManager.ProductCode
				.ClientSimulatorPackage))
			{
				ErrorText = "A valid license to create packages is required to continue.";
				return false;
			}

			if (UtilityRuns.Count == 0 || !UtilityRuns.Any(x => x.IsChecked))
			{
				ErrorText = "At least one utility run must be selected.";
				return false;
			}

			if (Scenarios.Count == 0 || !Scenarios.Any(x => x.IsChecked))
			{
				ErrorText = "At least one scenario must be selected.";
				return false;
			}

			// ErrorText was cleared at the start and only failing checks set it, so reaching this
			// point returns true.
			return string.IsNullOrEmpty(ErrorText);
		}

		public BasicCommand CancelCommand { get; private set; }

		/// <summary>
		/// The only place Success becomes false. The caller reads it to tell a cancel from a
		/// finish.
		/// </summary>
		private void CancelWindow(object parameter)
		{
			Success = false;

			var win = parameter as Window;
			win?.Close();
		}

		#endregion
	}
}
