/*
 * Holds the project window's state and commands for a conjoint choice simulator, and loads
 * projects from four sources: an external caller, a legacy utility file, a CSV utility file, or a
 * simulator package. Each loader follows the same order: set ProjectDataSource, build or attach a
 * demographics view model, assign Project, pick an exercise label, raise change notifications,
 * rebuild currency options, set IsDirty, then publish ProjectLoadedEvent. Sign-in, sign-out and
 * licensing-tier events all raise the same four licensing-related properties, so bindings that
 * depend on the license state refresh together. Signing out is allowed only after the open project
 * has been closed, with a save prompt if it has unsaved changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Data.Conjoint.Attributes.Abstractions;
using BRASATEC.Data.Conjoint.Attributes.Core;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Licensing.LicenseManager;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.Licensing;
using BRASATEC.Desktop.Wpf.NotificationBanners;
using BRASATEC.Extensions.Core;
using BRASATEC.Windows.Infractructure.Core;
using BRASATEC.Windows.Infractructure.Events;
using BRASATEC.Desktop.Application;

namespace BRASATEC.Windows.Simulation.Conjoint
{
	internal partial class ProjectViewModel : BindableBase, IEditableTextLabelValidationInfoProvider
	{
		/// <summary>
		/// Starts as a message-box implementation and is replaced when a factory method receives
		/// another one. Every prompt goes through the null-conditional operator, so a null value
		/// suppresses the prompt.
		/// </summary>
		private IUserInteraction _userInteraction;

		private const string DefaultWindowTitle = "Valletec Software Choice Simulator";

		/// <summary>
		/// Backing field for WindowTitle. CreateNew always overwrites it, so the initial value
		/// matters only if the private constructor is used on its own.
		/// </summary>
		private string _windowtitle = DefaultWindowTitle;
		public string WindowTitle
		{
			get { return _windowtitle; }
			private set { _windowtitle = value; this.RaisePropertyChanged(nameof(WindowTitle)); }
		}

		private int _projectdataselectedtabidx;

		private bool _recentprojectloadinprogress;

		private IConjointProject _project;
		private bool _isdirty;

		private DemographicsViewModel _demographicsvm;
		private IConjointExerciseInfo _exercise;
		private string _selectedexerciselabel;
		private ScenarioViewModel _selectedscenario;

		private ObservableCollection<UtilityRunSummaryInfo> _utilityrunsummaries = new ObservableCollection<UtilityRunSummaryInfo>();
		private string _projectfile = string.Empty;
		private ObservableCollection<ScenarioViewModel> _scenarios = new ObservableCollection<ScenarioViewModel>();
		/// <summary>
		/// Keyed by string. Its contents are not managed in this part of the class.
		/// </summary>
		private Dictionary<string, bool> _selectedScenarios = new Dictionary<string, bool>();
		private readonly Dictionary<string, string> _selectedUtilityRuns = new Dictionary<string, string>();
		/// <summary>
		/// Six culture names, kept here as fixed currency presets.
		/// </summary>
		private readonly string[] _currencypresets = new[] { "en-US", "de-DE", "en-GB", "ja-JP", "zh-CN", "de-CH" };

		public ApplicationSettingsViewModel ApplicationSettings { get; set; }

		private ObservableCollection<Infragistics.Windows.Ribbon.GalleryItem> _confidenceintervallevels;
		private ObservableCollection<Infragistics.Windows.Ribbon.GalleryItem> _precisionlevels;

		/// <summary>
		/// Private, so instances come only from CreateNew or CreateFromInterface. Wires every
		/// command to its handler and can-execute predicate, hooks licensing and demographics
		/// events, and fills the ribbon galleries.
		/// </summary>
		private ProjectViewModel()
		{
			CreateNewProjectCommand = new BasicCommand(CreateNewProject, CanCreateNewProject);
			OpenProjectFolderCommand = new BasicCommand(OpenProjectFolder, o => HasProject);
			BrowseNewProjectDefaultFolderCommand = new BasicCommand(BrowseNewProjectDefaultFolder);
			AddUtilityRunCommand = new DelegateCommand<Window>(AddUtilityRunAsync);
			DownloadUtilityRunCommand = new DelegateCommand<DeleteUtilityRunInfo>(DownloadUtilityRunAsync);
			DeleteUtilityRunCommand = new DelegateCommand<DeleteUtilityRunInfo>(DeleteUtilityRunAsync);
			OpenProjectCommand = new BasicCommand(OpenProject);
			RecentProjectCommand = new BasicCommand(RecentProject);
			SampleProjectCommand = new BasicCommand(SampleProject);
			SaveProjectCommand = new BasicCommand(SaveProject, o => HasProject && IsDirty);
			SaveAsProjectCommand = new BasicCommand(SaveAsProject, o => HasProject);
			CloseProjectCommand = new BasicCommand(CloseProject, o => HasProject);
			CloseWindowCommand = new BasicCommand(CloseWindow);
			SignInCommand = new DelegateCommand<Window>(SignInAsync, o => !GlobalApplicationProperties.LicenseManager.IsUserSignedIn);
			NewScenarioCommand = new BasicCommand(NewScenario, o => HasProject);
			// ObservesProperty makes Prism re-check the can-execute predicate whenever HasProject
			// raises a change notification.
			ImportScenarioCommand = new DelegateCommand<Window>(ImportScenario, o => HasProject).ObservesProperty(() => HasProject);
			NewWtpScenarioCommand = new DelegateCommand<Window>(NewWtpScenario, o => HasProject).ObservesProperty(() => HasProject);
			// Needs an exercise, at least one scenario and a selected scenario. Delete and rename
			// below also refuse while the selected scenario is simulating.
			DuplicateScenarioCommand = new BasicCommand(DuplicateScenario, o => Exercise != null && HasScenarios && SelectedScenario != null);
			DeleteScenarioCommand = new BasicCommand(DeleteScenario, o => Exercise != null && SelectedScenario != null && !SelectedScenario.IsSimulating);
			RenameScenarioCommand = new BasicCommand(RenameScenario, o => Exercise != null && SelectedScenario != null && !SelectedScenario.IsSimulating);
			ShowAttributeInfoCommand = new BasicCommand(ShowAttributeInfo, o => Exercise != null);
			ShowConditionalPricingInfoCommand = new DelegateCommand<Window>(ShowConditionalPricingInfo, o => Exercise != null).ObservesProperty(() => Exercise);
			ShowPricingInfoCommand = new DelegateCommand<Window>(ShowPricingInfo, o => Exercise != null).ObservesProperty(() => Exercise);
			ShowProhibitionInfoCommand = new BasicCommand(ShowProhibitionInfo, o => Exercise != null);
			UtilityReportCommand = new BasicCommand(UtilityReport, o => SelectedUtilityRun != null);
			SimulateAllCommand = new BasicCommand(SimulateAll, o => HasScenarios);
			SimulateSomeCommand = new BasicCommand(SimulateSome, o => HasScenarios);
			ExcelReportCommand = new DelegateCommand<ScenarioViewModel.SimulationRunInfo>(ExcelReport, o => HasScenarios).ObservesProperty(() => HasScenarios);
			PowerPointReportCommand = new DelegateCommand<ScenarioViewModel.SimulationRunInfo>(PowerPointReportAsync, o => HasScenarios).ObservesProperty(() => HasScenarios);
			CreateSimPackageCommand = new BasicCommand(CreateSimPackage, o => HasScenarios);
			CreateExcelSimulatorCommand = new BasicCommand(CreateExcelSimulator, o => Exercise != null);
			CreateAnalystPackageCommand = new BasicCommand(CreateAnalystPackage, o => HasScenarios);
			CustomCurrencyOptionCommand = new BasicCommand(CustomCurrencyOption, o => HasProject);

			NotificationBanners = new NotificationBannersViewModel(SystemEvents.Events);
			NewProjectVM = NewProjectInfoViewModel.Create(this);

			Exercise = null;
			ProjectDataSource = ProjectDataSource.None;
			ApplicationSettings = new ApplicationSettingsViewModel();
			DemographicsVM = null;

			// The handlers for sign-in, sign-out and tier change all raise the same four
			// properties, because each of these events can change the signed-in state, the
			// permissions and client-mode visibility.
			GlobalApplicationProperties.LicenseManager.Events.GetEvent<UserSignedInEvent>().Subscribe(() =>
			{
				RaisePropertyChanged(nameof(IsUserSignedIn));
				RaisePropertyChanged(nameof(PermissionsManager));
				RaisePropertyChanged(nameof(this.ClientModeButtonVisibility));
				RaisePropertyChanged(nameof(this.IsClientMode));

			});

            // A plain .NET event with CancelEventArgs, unlike the aggregator events, so the
            // handler can veto the sign-out.
            GlobalApplicationProperties.LicenseManager.UserSigningOut += Licensing_UserSigningOut;

            GlobalApplicationProperties.LicenseManager.Events.GetEvent<UserSignedOutEvent>().Subscribe(() =>
			{
				RaisePropertyChanged(nameof(IsUserSignedIn));
				RaisePropertyChanged(nameof(PermissionsManager));
				RaisePropertyChanged(nameof(this.ClientModeButtonVisibility));
				RaisePropertyChanged(nameof(this.IsClientMode));
			});

			SystemEvents.Events.GetEvent<LicensingTierChangedEvent>().Subscribe(() =>
			{
				RaisePropertyChanged(nameof(IsUserSignedIn));
				RaisePropertyChanged(nameof(PermissionsManager));
				RaisePropertyChanged(nameof(this.ClientModeButtonVisibility));
				RaisePropertyChanged(nameof(this.IsClientMode));
			});

			// Uses OR, so a demographics change can only mark the project dirty. A payload of
			// false never clears an existing dirty flag.
			SystemEvents.Events.GetEvent<DemographicsChangedEvent>().Subscribe((isDirty) =>
			{
				IsDirty = IsDirty || isDirty;
				RaisePropertyChanged(nameof(DemographicsVM));
			});

			// Publishes the initial license state once the subscriptions are in place.
			RaisePropertyChanged(nameof(IsUserSignedIn));
			RaisePropertyChanged(nameof(PermissionsManager));
			RaisePropertyChanged(nameof(this.ClientModeButtonVisibility));
			RaisePropertyChanged(nameof(this.IsClientMode));
			// Gallery keys are the bare percentages, for example "95", and the padded Text is only
			// for display.
			ConfidenceIntervalLevels = new ObservableCollection<Infragistics.Windows.Ribbon.GalleryItem>
			{
				new Infragistics.Windows.Ribbon.GalleryItem {Key = "80", Text = "   80 %   "},
				new Infragistics.Windows.Ribbon.GalleryItem {Key = "90", Text = "   90 %   "},
				new Infragistics.Windows.Ribbon.GalleryItem {Key = "95", Text = "   95 %   "},
				new Infragistics.Windows.Ribbon.GalleryItem {Key = "99", Text = "   99 %   "},
			};
			// Builds eleven items for 0 through 10. Key and Text are the same padded string, for
			// example "   3   ", so anything that reads the key has to trim it.
			PrecisionLevels = new ObservableCollection<Infragistics.Windows.Ribbon.GalleryItem>();
			for (int i = 0; i <= 10; i++)
			{
				var text = $"   {i}   ";
				var galleryItem = new Infragistics.Windows.Ribbon.GalleryItem { Key = text, Text = text };
				PrecisionLevels.Add(galleryItem);
			}
			CurrencyOptions = GetCurrencyOptions();
            _userInteraction = new MessageBoxUserInteraction();

		}

		/// <summary>
		/// Turns appMenuVisible into Visible or Collapsed. A null or whitespace windowTitle falls
		/// back to the default title.
		/// </summary>
		public static ProjectViewModel CreateNew(bool appMenuVisible = true, string windowTitle = null, IUserInteraction userInteraction = null)
		{
			var res = new ProjectViewModel
			{
				AppMenuVisibility = appMenuVisible ? Visibility.Visible : Visibility.Collapsed
			};
			res.WindowTitle = !string.IsNullOrWhiteSpace(windowTitle) ? windowTitle : DefaultWindowTitle;

			// If passed in, there are additional arguments namely for the userInteraction.
			if (userInteraction != null)
			{
				res._userInteraction = userInteraction;
			}

			return res;
		}

		/// <summary>
		/// Throws if the project has no exercise labels, because an exercise label must be selected
		/// below. Demographics are attached only when the project supplies a provider.
		/// </summary>
		public static ProjectViewModel CreateFromInterface(bool appMenuVisible, string windowTitle, IConjointProject project, IUserInteraction userInteraction = null)
		{
			if (project.ExerciseLabels.Count == 0)
			{
				throw new Exception("There are no exercises included in the project.");
			}

			// userInteraction is not passed here. It is applied at the end, so any prompt raised
			// while the project is being set up still uses the message-box default.
			var res = CreateNew(appMenuVisible, windowTitle);

			if (project.DemographicProvider != null)
			{
				res.DemographicsVM = DemographicsViewModel.Create(project.DemographicProvider, res.PermissionsManager, res);
			}
			res.ProjectDataSource = ProjectDataSource.ExternalApplication;

			res.Project = project;
			// Uses the project's own selected label when it has one, otherwise the first label.
			// Example: labels ["A", "B"] with no selection give "A".
			res.SelectedExerciseLabel = project.SelectedExerciseLabel ?? project.ExerciseLabels.First();
			res.RaisePropertyChanged(nameof(ExerciseLabels));
			res.RaisePropertyChanged(nameof(SelectedExerciseLabel));
			res.RaisePropertyChanged(nameof(PrecisionLevel));
			res.CurrencyOptions = res.GetCurrencyOptions();
			res.RaisePropertyChanged(nameof(CurrencyOptions));

			// If passed in, there are additional arguments namely for the userInteraction.
			if (userInteraction != null)
			{
				res._userInteraction = userInteraction;
			}

			return res;
		}

		/// <summary>
		/// Builds a project from a legacy utility file. When attribute info is given, it is turned
		/// into an AttributeTable first; otherwise a null table is passed on to the creator.
		/// </summary>
		internal async Task LoadFromLegacyUtilityFileAsync(string file, AttributeInfoViewModel attinfovm = null, DemographicsViewModel demographicvm = null)
		{
			UIServices.SetBusyState();
			ProjectDataSource = ProjectDataSource.HbuFile;

			AttributeTable table = null;
			if (attinfovm != null)
			{
				table = new AttributeTable();
				foreach (AttributeInfoViewModel.AttributeViewModel att in attinfovm.Attributes)
				{
					// Every attribute uses the UnacceptableToBest rank order. IsContinuous decides
					// whether the variable is Continuous or Categorical.
					var tatt = new Data.Conjoint.Attributes.Abstractions.Attribute(att.AttributeLabel, AttributeRankOrder.UnacceptableToBest, att.IsPrice, (att.IsContinuous ? Data.Abstractions.VariableType.Continuous : Data.Abstractions.VariableType.Categorical));
					int nonconlvlvalue = 1;
					foreach (AttributeInfoViewModel.AttributeLevelViewModel lvl in att.Levels)
					{
						// Continuous level values are parsed with the current culture, so "1,5" is
						// read as 1.5 under de-DE. Categorical levels are numbered 1, 2, 3… in
						// list order, so Low/Mid/High get 1/2/3.
						tatt.Add(new AttributeLevel(lvl.Label, att.IsContinuous ? Convert.ToDouble(lvl.Value, GlobalApplicationProperties.AppSettings.CurrentCulture) : nonconlvlvalue++));
					}
					table.Add(tatt);
				}
			}

			// Without a supplied demographics model, an empty basic provider is created. A
			// supplied one is connected to this view model instead.
			if (demographicvm == null)
			{
				demographicvm = DemographicsViewModel.Create(BasicDemographicProvider.CreateNew(null), this.PermissionsManager, this);
			}
			else
			{
				demographicvm.ConnectToProjectVM(this);
			}
			Project = await HbuProjectCreator.CreateAsync(file, table, demographicvm.DemographicProvider);
			ProjectFile = file;
			DemographicsVM = demographicvm;
			SelectedExerciseLabel = Project.ExerciseLabels.First();
			RaisePropertyChanged(nameof(ExerciseLabels));
			RaisePropertyChanged(nameof(SelectedExerciseLabel));
			RaisePropertyChanged(nameof(PrecisionLevel));
			await UpdateUtilityRunSummariesAsync();
			CurrencyOptions = GetCurrencyOptions();
			RaisePropertyChanged(nameof(CurrencyOptions));
			// A freshly imported project has never been saved as a project file, so it starts
			// dirty.
			IsDirty = true;
			SystemEvents.Events.GetEvent<ProjectLoadedEvent>().Publish();
		}

		/// <summary>
		/// Same flow as the legacy loader, but the attribute info is required and the result is an
		/// AttributeModel.
		/// </summary>
		internal async Task LoadFromCSVUtilityFileAsync(string file, IAttributeModel model, global::BRASATEC.Windows.Simulation.Conjoint.AttributeInfoViewModel attinfovm, bool hasnone, DemographicsViewModel demographicvm = null)
		{
			UIServices.SetBusyState();

			ProjectDataSource = ProjectDataSource.CsvFile;

			var atttable = new AttributeModel();
			foreach (AttributeInfoViewModel.AttributeViewModel att in attinfovm.Attributes)
			{
				var tatt = new Data.Conjoint.Attributes.Abstractions.Attribute(att.AttributeLabel, AttributeRankOrder.UnacceptableToBest, att.IsPrice, (att.IsContinuous ? Data.Abstractions.VariableType.Continuous : Data.Abstractions.VariableType.Categorical));
				int nonconlvlvalue = 1;
				foreach (AttributeInfoViewModel.AttributeLevelViewModel lvl in att.Levels)
				{
					tatt.Add(new AttributeLevel(lvl.Label, att.IsContinuous ? Convert.ToDouble(lvl.Value, GlobalApplicationProperties.AppSettings.CurrentCulture) : nonconlvlvalue++));
				}
				atttable.Add(tatt);
			}

			// Copies the coding methods of the first model.Count attributes from the passed model,
			// by index, into the newly built model.
			for (int i = 0; i < model.Count; i++)
			{
				atttable.AttributeCodingMethods[i] = model.AttributeCodingMethods[i];
			}


			if (demographicvm == null)
			{
				demographicvm = DemographicsViewModel.Create(BasicDemographicProvider.CreateNew(null), this.PermissionsManager, this);
			}
			else
			{
				demographicvm.ConnectToProjectVM(this);
			}
			// Parses the file with the locale from the application settings. hasnone is passed
			// through to the creator.
			Project = await CSVProjectCreator.CreateAsync(file, this.ApplicationSettings.Locale, atttable, hasnone, demographicvm.DemographicProvider);
			ProjectFile = file;
			DemographicsVM = demographicvm;

			SelectedExerciseLabel = Project.ExerciseLabels.First();
			RaisePropertyChanged(nameof(ExerciseLabels));
			RaisePropertyChanged(nameof(SelectedExerciseLabel));
			RaisePropertyChanged(nameof(PrecisionLevel));
			await UpdateUtilityRunSummariesAsync();
			CurrencyOptions = GetCurrencyOptions();
			RaisePropertyChanged(nameof(CurrencyOptions));
			IsDirty = true;
			SystemEvents.Events.GetEvent<ProjectLoadedEvent>().Publish();
		}

		/// <summary>
		/// Opens a simulator package and returns false, after disposing it, if the licensing checks
		/// reject it. Otherwise it installs the package as the project, marks it clean and adds it
		/// to the recent-projects list.
		/// </summary>
		internal async Task<bool> LoadFromSimulatorPackageFileAsync(string file, bool showlicensingerror = true)
		{
			UIServices.SetBusyState();
			// The "loadingproject" flag is set here and removed only at the end of the successful
			// path.
			RuntimeServices.SetFlag("loadingproject");
			// Clears the current exercise before the archive is opened.
			Exercise = null;
			var proj = SimulatorArchive.Open(file);

			var license = GlobalApplicationProperties.LicenseManager;

			if (proj.ClientLicense != null)
			{
				var clientLicenseResult = Desktop.Wpf.Simulator.App.ClientSimulatorLicensingHelpers.VerifyClientLicense(proj);

				// A package that carries a client license is rejected only when the verification
				// result is outside the four accepted values and the user is neither signed in nor
				// licensed for SimulationAll. Either of those two is enough to override the
				// result.
				if (!clientLicenseResult.IsOneOf(Desktop.Wpf.Simulator.App.ClientSimulatorLicensingHelpers.LicenseValidationResult.ValidLicense,
					Desktop.Wpf.Simulator.App.ClientSimulatorLicensingHelpers.LicenseValidationResult.NotExpired,
					Desktop.Wpf.Simulator.App.ClientSimulatorLicensingHelpers.LicenseValidationResult.NotTrial,
					Desktop.Wpf.Simulator.App.ClientSimulatorLicensingHelpers.LicenseValidationResult.LicenseDoesNotMatch)
					&& !license.IsUserSignedIn
					&& !license.IsProductLicensed(ProductCode.SimulationAll))
				{
					if (showlicensingerror)
					{
						_userInteraction?.Present("The package you wish to open does not have a valid license.  Please contact the consultant or individual who created it to get a new package.",
							"Invalid Package License",
							UserInteractionOption.OK,
							UserInteractionIcon.Error);
					}
					proj.Dispose();
					return false;
				}

			}
			else
			{
				// A package without a client license needs the user to be both signed in and
				// licensed for SimulationAll.
				if (!(license.IsUserSignedIn && license.IsProductLicensed(ProductCode.SimulationAll)))
				{
					if (showlicensingerror)
					{
						_userInteraction?.Present("The package you wish to open requires you to sign in to a Valletec Software Account with a valid simulation license.  Please sign in and try opening the package again.",
							"Sign In Required",
							UserInteractionOption.OK,
							UserInteractionIcon.Error);
					}

					proj.Dispose();
					
					return false;
				}
			}

			Project = proj;
			ProjectDataSource = ProjectDataSource.SimPackageFile;

			// The licensing tier is read from the package only when more than one licensing mode
			// is available.
			if ((GlobalApplicationProperties.LicenseManager.LicensingModes?.Count ?? 0) > 1)
			{

				// Defaults to Retail when the package has no "LicensingTier" setting.
				var tierString = Project.AdditionalSettings.GetValueAsType<string>("LicensingTier", Desktop.Licensing.LicenseManager.LicensingMode.Retail.ToString());

				// Maps the stored names "Retail" and "Academic" to their enum names. For example,
				// "Academic" becomes StudentAcademic. Any other string is parsed as it is.
				if (tierString == "Retail")
				{
					tierString = Desktop.Licensing.LicenseManager.LicensingMode.Retail.ToString();
				}
				else if (tierString == "Academic")
				{
					tierString = Desktop.Licensing.LicenseManager.LicensingMode.StudentAcademic.ToString();
				}

				var fromSimulatorPackage = tierString.FromString<LicensingMode>();
				// The tier is switched only if the parsed mode is one of the available modes.
				if (GlobalApplicationProperties.LicenseManager.LicensingModes.Contains(fromSimulatorPackage))
				{
					GlobalApplicationProperties.LicenseManager.CurrentLicensingMode = fromSimulatorPackage;
				}
			}

			// Branding, permissions and client mode can all depend on the package and the tier
			// just applied, so they are refreshed before the demographics model is built from
			// PermissionsManager.
			RaisePropertyChanged(nameof(BrandingImage));
			RaisePropertyChanged(nameof(BrandingColor));
			RaisePropertyChanged(nameof(PermissionsManager));
			RaisePropertyChanged(nameof(this.ClientModeButtonVisibility));
			RaisePropertyChanged(nameof(this.IsClientMode));
			RaisePropertyChanged(nameof(ProjectDataSelectedTabIdx));
			DemographicsVM = DemographicsViewModel.Create(Project.DemographicProvider, this.PermissionsManager, this);
			SelectedExerciseLabel = Project.SelectedExerciseLabel ?? Project.ExerciseLabels.First();
			await UpdateUtilityRunSummariesAsync();
			RaisePropertyChanged(nameof(ExerciseLabels));
			RaisePropertyChanged(nameof(SelectedExerciseLabel));
			RaisePropertyChanged(nameof(Scenarios));
			RaisePropertyChanged(nameof(SelectedScenario));
			RaisePropertyChanged(nameof(PrecisionLevel));
			RaisePropertyChanged(nameof(DefaultSimulationMethod));
			CurrencyOptions = GetCurrencyOptions();
			RaisePropertyChanged(nameof(CurrencyOptions));

			// The scenarios loaded from the package are marked clean, along with the project,
			// since the package file matches what is on disk.
			foreach (var vm in Scenarios)
			{
				vm.IsDirty = false;
			}
			IsDirty = false;
			this.ProjectFile = file;
			MostRecentProjectManager.AddRecentProject(file);
			RaisePropertyChanged(nameof(RecentProjects));
			SystemEvents.Events.GetEvent<ProjectLoadedEvent>().Publish();
			RuntimeServices.RemoveFlag("loadingproject");
			return true;
		}

		public DelegateCommand<Window> SignInCommand
		{
			get;
			private set;
		}

		/// <summary>
		/// Shows a sign-in window owned by the given window. After sign-in completes, the licenses
		/// are refreshed, which can change what the license-dependent properties report.
		/// </summary>
		private async void SignInAsync(Window window)
		{
			var signInWindow = new RequestSignInWindow();
			signInWindow.Owner = window;
			await GlobalApplicationProperties.LicenseManager.SignInAsync(signInWindow);
			await GlobalApplicationProperties.LicenseManager.UpdateLicensesAsync();
		}

		public bool IsUserSignedIn => GlobalApplicationProperties.LicenseManager.IsUserSignedIn;

		/// <summary>
		/// Treats a null list of modes as zero. Example: two modes give true.
		/// </summary>
		public bool HasMultipleLicensingTiers => (GlobalApplicationProperties.LicenseManager.LicensingModes?.Count ?? 0) > 1;


		/// <summary>
		/// Null when the license manager has no list of modes. Otherwise it yields the description
		/// of each mode.
		/// </summary>
		public IEnumerable<string> LicensingTiers => GlobalApplicationProperties.LicenseManager.LicensingModes?.Select(t => t.ToDescription());

		/// <summary>
		/// Before sign-out goes ahead, any open project must be closed. Setting args.Cancel to true
		/// stops the sign-out.
		/// </summary>
		private void Licensing_UserSigningOut(object sender, CancelEventArgs args)
		{
			if (this.HasProject)
			{


				if (this.HasProject && this.IsDirty)
				{
					// A dirty project gets a Save/No/Cancel prompt. Cancel vetoes the sign-out and
					// Save saves first. No, or a null result when no prompt is available, closes
					// the project without saving.
					var result = _userInteraction?.Present($"Before signing out the current project must be closed, however the project has unsaved changes.  Would you like to save the changes and close the project before signing out?\n\n" +
						$"   Select Yes to save and close the project before signing out\n" +
						$"   Select No to close the project without saving and sign out\n" +
						$"   Select Cancel to return to the project without signing out",
						"Sign Out",
						UserInteractionOption.SaveNoCancel,
						UserInteractionIcon.Question);

					if (result.HasValue)
					{
						if (result.Value == UserInteractionResult.Cancel)
						{
							args.Cancel = true;
							return;
						}

						if (result.Value == UserInteractionResult.Save)
						{
							SaveProject("UserClick");
						}
					}


					// Runs for both Save and No. The "nosave" argument is passed here, after any
					// save has already been made.
					CloseProject("nosave");
				}
				else
				{
					// A clean project only needs OK/Cancel confirmation. Only an explicit Cancel
					// vetoes the sign-out, and otherwise the project is closed.
					if (_userInteraction?.Present($"Before signing out the current project must be closed.  Are you sure you want to sign out?",
						"Sign Out",
						UserInteractionOption.OKCancel,
						UserInteractionIcon.Question) == UserInteractionResult.Cancel)
					{
						args.Cancel = true;
						return;
					}

					CloseProject("nosave");
				}



			}
			else
			{
				// With no project open, only the sign-out itself is confirmed, and Cancel vetoes
				// it.
				if (_userInteraction?.Present($"Are you sure you want to sign out?",
						"Sign Out",
						UserInteractionOption.OKCancel,
						UserInteractionIcon.Question) == UserInteractionResult.Cancel)
				{
					args.Cancel = true;
				}
			}


		}
	}
}
