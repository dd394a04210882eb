/*
 * A partial WPF view model wraps a conjoint project and the ribbon state around it. Its private
 * constructor wires Prism delegate commands to handlers and ties their enabled state to observed
 * properties such as HasProject, Exercise, SelectedScenario and Scenarios. It also subscribes to
 * licensing and demographics events so bindings re-read sign-in and dirty state. Instances come
 * only from CreateNew or CreateFromInterface. The three loaders follow the same sequence: set the
 * data source, build or accept a demographics view model, assign Project, select an exercise
 * label, refresh utility run summaries and currency options, then publish ProjectLoadedEvent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using Infragistics.Windows.Ribbon;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation;
using BRASATEC.Data;
using BRASATEC.Data.Conjoint;
using BRASATEC.Data.Conjoint.Demographic.Core;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Application;
using BRASATEC.Desktop.Data.Demographics;
using BRASATEC.Desktop.Licensing.LicenseManager;
using BRASATEC.Desktop.Wpf.AltSpecRules;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.Licensing;
using BRASATEC.Desktop.Wpf.ReportGrid;
using BRASATEC.Desktop.Wpf.Simulator.App.Properties;
using BRASATEC.Extensions.Core;
using Attribute = BRASATEC.Data.Conjoint.Attribute;
using Color = System.Windows.Media.Color;
using GalleryItem = Infragistics.Windows.Ribbon.GalleryItem;
using MessageBox = System.Windows.MessageBox;
using File = System.IO.File;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	/// <summary>
	/// Main ViewModel for the application, wrapping up the Analysis Engine and also user interface elements. 
	/// </summary>
	partial class ProjectViewModel : BindableBase
		, IEditableTextLabelValidationInfoProvider
	{
		/// <summary>
		/// Receives prompts such as the licence errors in LoadFromSimulatorPackageFileAsync. The
		/// constructor sets a message-box default, and the factories replace it only when the
		/// caller passes a non-null instance.
		/// </summary>
		private IUserInteraction _userInteraction;
		private const string DefaultWindowTitle = "Fabrikam Choice Simulator";
		/// <summary>
		/// Starts as the default title, though CreateNew always assigns WindowTitle again, so this
		/// value is only seen between construction and that assignment.
		/// </summary>
		private string _windowtitle = DefaultWindowTitle;
		private int _projectdataselectedtabidx;
		private bool _recentprojectloadinprogress;
		private IConjointProject _project;
		private bool _isdirty;
		private DemographicsViewModel _demographicsvm;
		private IConjointExerciseInfo _exercise;
		private string _selectedExerciseLabel;
		private ScenarioViewModel _selectedscenario;
		private ObservableCollection<GalleryItem> _confidenceintervallevels;
		private ObservableCollection<GalleryItem> _precisionlevels;
		private ObservableCollection<UtilityRunSummaryInfo> _utilityrunsummaries = new ObservableCollection<UtilityRunSummaryInfo>();
		private string _projectfile = string.Empty;
		private ObservableCollection<ScenarioViewModel> _scenarios = new ObservableCollection<ScenarioViewModel>();
		private Dictionary<string, bool> _selectedScenarios = new Dictionary<string, bool>();
		private readonly Dictionary<string, string> _selectedUtilityRuns = new Dictionary<string, string>();

		/// <summary>
		/// Private, so callers must use CreateNew or CreateFromInterface. Property values from
		/// their object initializers and later assignments are applied after this body has run.
		/// </summary>
		private ProjectViewModel()
		{
			/* Setup Commands */
			CreateNewProjectCommand = new DelegateCommand(CreateNewProject, CanCreateNewProject)
				.ObservesProperty(() => IsUserSignedIn);
			// ObservesProperty makes Prism re-query the can-execute predicate whenever the named
			// property raises PropertyChanged. A command therefore updates only when that
			// property's notification fires.
			OpenProjectFolderCommand = new DelegateCommand(OpenProjectFolder, CanOpenProjectFolder)
				.ObservesProperty(() => HasProject);
			BrowseNewProjectDefaultFolderCommand = new DelegateCommand(BrowseNewProjectDefaultFolder);
			// The Window parameter is passed through to the handler. The predicate ignores it and
			// checks only HasProject.
			AddUtilityRunCommand = new DelegateCommand<Window>(ImportFromFile, o => HasProject)
				.ObservesProperty(() => HasProject);
			DownloadUtilityRunCommand = new DelegateCommand<DeleteUtilityRunInfo>(DownloadUtilityRunAsync);
			DeleteUtilityRunCommand = new DelegateCommand<DeleteUtilityRunInfo>(DeleteUtilityRunAsync);
			OpenProjectCommand = new DelegateCommand(OpenProject);
			RecentProjectCommand = new DelegateCommand<string>(RecentProject);
			SampleProjectCommand = new DelegateCommand<string>(SampleProject);
			SaveProjectCommand = new DelegateCommand<object>(SaveProject, CanSaveProject)
				.ObservesProperty(() => IsDirty);
			SaveAsProjectCommand = new DelegateCommand(SaveAsProject, CanSaveAsProject)
				.ObservesProperty(() => HasProject);
			CloseProjectCommand = new DelegateCommand<string>(CloseProject, CanCloseProject)
				.ObservesProperty(() => HasProject);
			CloseWindowCommand = new DelegateCommand(CloseWindow);
			SignInCommand = new DelegateCommand<Window>(SignInAsync, CanSignInAsync)
				.ObservesProperty(() => IsUserSignedIn);
			CreateNewScenarioCommand = new DelegateCommand(CreateNewScenario, CanCreateNewScenario)
				.ObservesProperty(() => HasProject);
			ImportScenarioCommand = new DelegateCommand<Window>(ImportScenario, o => HasProject)
				.ObservesProperty(() => HasProject);
			NewWtpScenarioCommand = new DelegateCommand<Window>(NewWtpScenario, o => HasProject)
				.ObservesProperty(() => HasProject);
			// Re-evaluated when any of the three observed properties raises change notification.
			DuplicateScenarioCommand = new DelegateCommand(DuplicateScenario, CanDuplicateScenario);
			DuplicateScenarioCommand.ObservesProperty(() => Exercise);
			DuplicateScenarioCommand.ObservesProperty(() => SelectedScenario);
			DuplicateScenarioCommand.ObservesProperty(() => Scenarios); // Fires after Scenario collection has been changed

			// The predicate also reads SelectedScenario.IsSimulating, but only Exercise and
			// SelectedScenario are observed. The enabled state is re-queried when either of those
			// two raises a notification.
			DeleteScenarioCommand = new DelegateCommand<object>(DeleteScenario, o => Exercise != null && SelectedScenario != null && !SelectedScenario.IsSimulating);
			DeleteScenarioCommand.ObservesProperty(() => Exercise);
			DeleteScenarioCommand.ObservesProperty(() => SelectedScenario);

			RenameScenarioCommand = new DelegateCommand(RenameScenario, CanRenameScenario)
				.ObservesProperty(() => SelectedScenario);
			ShowAttributeInfoCommand = new DelegateCommand<Window>(ShowAttributeInfo, o => Exercise != null)
				.ObservesProperty(() => Exercise);
			ShowConditionalPricingInfoCommand = new DelegateCommand<Window>(ShowConditionalPricingInfo, o => Exercise != null)
				.ObservesProperty(() => Exercise);
			ShowPricingInfoCommand = new DelegateCommand<Window>(ShowPricingInfo, o => Exercise != null)
				.ObservesProperty(() => Exercise);
			ShowProhibitionInfoCommand = new DelegateCommand<Window>(ShowProhibitionInfo, o => Exercise != null)
				.ObservesProperty(() => Exercise);
			// Enabled only while a utility run is selected; any non-null SelectedUtilityRun
			// qualifies.
			UtilityReportCommand = new DelegateCommand<Window>(UtilityReport, o => SelectedUtilityRun != null)
				.ObservesProperty(() => SelectedUtilityRun);
			// This command and the report and package commands below re-check HasScenarios only
			// when Scenarios raises PropertyChanged. The package loader raises it explicitly after
			// loading.
			SimulateAllCommand = new DelegateCommand<object>(SimulateAll, o => HasScenarios)
				.ObservesProperty(() => Scenarios);
			SimulateSomeCommand = new DelegateCommand<object>(SimulateSome, o => HasScenarios)
				.ObservesProperty(() => Scenarios);
			ExcelReportCommand = new DelegateCommand<ScenarioViewModel.SimulationRunInfo>(ExcelReport, o => HasScenarios)
				.ObservesProperty(() => Scenarios);
			PowerPointReportCommand = new DelegateCommand<ScenarioViewModel.SimulationRunInfo>(PowerPointReportAsync, o => HasScenarios)
				.ObservesProperty(() => Scenarios);
			CreateSimPackageCommand = new DelegateCommand<object>(CreateSimPackage, o => HasScenarios)
				.ObservesProperty(() => Scenarios);
			CreateExcelSimulatorCommand = new DelegateCommand<object>(CreateExcelSimulator, o => Exercise != null)
				.ObservesProperty(() => Exercise);
			CreateAnalystPackageCommand = new DelegateCommand<object>(CreateAnalystPackage, o => HasScenarios)
				.ObservesProperty(() => Scenarios);
			CustomCurrencyOptionCommand = new DelegateCommand<Window>(CustomCurrencyOption, o => HasProject)
				.ObservesProperty(() => HasProject);

			/* Notification Banner Message */
			NotificationBanners = new NotificationBanners.NotificationBannersViewModel(SystemEvents.Events);

			/* Setup ViewModel for new project window */
			NewProjectVM = new NewProjectInfoViewModel(this, GlobalApplicationProperties.LicenseManager.CurrentLicensingMode);

			/* Setup Exercise and Scenarios */
			Exercise = null;

			/* Current data source is none */
			ProjectDataSource = ProjectDataSource.None;

			/* Setup application settings view model */
			ApplicationSettings = new ApplicationSettingsViewModel();

			/* Demographics view model should be None by default */
			DemographicsVM = null;

			// After sign-in, the same four properties are raised again so license-dependent
			// bindings refresh. The sign-out and tier-change handlers below raise the identical
			// set.
			GlobalApplicationProperties.LicenseManager.Events.GetEvent<UserSignedInEvent>().Subscribe(() =>
			{
				RaisePropertyChanged(nameof(IsUserSignedIn));
				RaisePropertyChanged(nameof(PermissionsManager));
				RaisePropertyChanged(nameof(ClientModeButtonVisibility));
				RaisePropertyChanged(nameof(IsClientMode));
			});

			// The plain .NET UserSigningOut event goes to a separate handler, while the Prism
			// UserSignedOutEvent subscription below only refreshes bindings.
			GlobalApplicationProperties.LicenseManager.UserSigningOut += Licensing_UserSigningOut;
			GlobalApplicationProperties.LicenseManager.Events.GetEvent<UserSignedOutEvent>().Subscribe(() =>
			{
				RaisePropertyChanged(nameof(IsUserSignedIn));
				RaisePropertyChanged(nameof(PermissionsManager));
				RaisePropertyChanged(nameof(ClientModeButtonVisibility));
				RaisePropertyChanged(nameof(IsClientMode));
			});

			SystemEvents.Events.GetEvent<LicensingTierChangedEvent>().Subscribe(() =>
			{
				RaisePropertyChanged(nameof(IsUserSignedIn));
				RaisePropertyChanged(nameof(PermissionsManager));
				RaisePropertyChanged(nameof(ClientModeButtonVisibility));
				RaisePropertyChanged(nameof(IsClientMode));
			});

			//update dirty when the demographics is changed
			//e.g. when they swap from Standard demographics to those from a Sim Package File
			SystemEvents.Events.GetEvent<DemographicsChangedEvent>().Subscribe((isDirty) =>
			{
				// The OR-assignment can only set IsDirty, never clear it. For example, IsDirty
				// true with an event value of false stays true, and false with true becomes true.
				IsDirty |= isDirty;
				RaisePropertyChanged(nameof(DemographicsVM));
			});

			// Raised once here so bindings pick up the licence state that already exists when the
			// view model is created.
			RaisePropertyChanged(nameof(IsUserSignedIn));
			RaisePropertyChanged(nameof(PermissionsManager));
			RaisePropertyChanged(nameof(ClientModeButtonVisibility));
			RaisePropertyChanged(nameof(IsClientMode));

			/* Setup confidence interval and precision levels for ribbon menu */
			ConfidenceIntervalLevels = new ObservableCollection<GalleryItem>
			{
				new GalleryItem { Key = "80", Text = @"   80 %   "  },
				new GalleryItem() { Key = "90", Text = @"   90 %   "  },
				new GalleryItem() { Key = "95", Text = @"   95 %   " },
				new GalleryItem() { Key = "99", Text = @"   99 %   " }
			};

			// Eleven entries are produced, for 0 through 10 inclusive. Unlike the confidence
			// items, Key keeps the padding, so i = 3 gives both Key and Text as "   3   ".
			PrecisionLevels = new ObservableCollection<GalleryItem>();

			for (int i = 0; i <= 10; i++)
			{
				string s = String.Format(@"   {0}   ", i);
				var item = new GalleryItem { Key = s, Text = s };
				PrecisionLevels.Add(item);
			}

			// Computed here with no project loaded; every loader recomputes it once Project is set
			// and raises CurrencyOptions.
			CurrencyOptions = GetCurrencyOptions();

			//create default user interaction.  May be overridden when creating instance(s).
			_userInteraction = new MessageBoxUserInteraction();
		}
		/// <summary>
		/// As a field initializer, this array is assigned before the constructor body runs, even
		/// though it appears after the constructor in the file.
		/// </summary>
		private readonly string[] _currencypresets = new[] { @"en-US", @"de-DE", @"en-GB", @"ja-JP", @"zh-CN", @"de-CH" };

		/// <summary>
		/// A null or whitespace title falls back to the default, so "  " yields DefaultWindowTitle.
		/// A null userInteraction keeps the message-box default.
		/// </summary>
		public static ProjectViewModel CreateNew(bool appMenuVisible = true, string windowTitle = null, IUserInteraction userInteraction = null)
		{
			// The initializer sets AppMenuVisibility after the constructor finishes; false maps to
			// Collapsed, so the button takes no layout space.
			var vm = new ProjectViewModel
			{
				AppMenuVisibility = appMenuVisible ? Visibility.Visible : Visibility.Collapsed,
			};

			if (string.IsNullOrWhiteSpace(windowTitle))
			{
				vm.WindowTitle = DefaultWindowTitle;
			}
			else
			{
				vm.WindowTitle = windowTitle;
			}

			if (userInteraction != null)
			{
				vm._userInteraction = userInteraction;
			}

			return vm;
		}


		/// <summary>
		/// Creates a new ProjectViewModel from an instance of <see cref="IConjointProject"/>
		/// </summary>
		/// <param name="appMenuVisible">Whether or not the Application Menu button should be visible on the ribbon.</param>
		/// <param name="windowTitle">The title of the window.</param>
		/// <param name="project">An instance of a project.</param>
		/// <returns></returns>
		public static ProjectViewModel CreateFromInterface(bool appMenuVisible, string windowTitle, IConjointProject project, IUserInteraction userInteraction = null)
		{
			// Rejects a project with no exercise labels before any view model exists. The First()
			// fallback below relies on the list being non-empty.
			if (project.ExerciseLabels.Count == 0)
			{
				throw new Exception("There are no exercises included in the project.");
			}

			// Passes null so CreateNew keeps the default interaction; the caller's instance is
			// applied at the end instead.
			ProjectViewModel vm = CreateNew(appMenuVisible, windowTitle, null);

			// When the project has no demographic provider, DemographicsVM keeps the null the
			// constructor gave it.
			if (project.DemographicProvider != null)
			{
				vm.DemographicsVM = DemographicsViewModel.Create(project.DemographicProvider, vm.PermissionsManager, vm);
			}

			// The data source is set before Project so that anything reacting to the Project
			// assignment already sees ExternalApplication.
			vm.ProjectDataSource = ProjectDataSource.ExternalApplication;
			vm.Project = project;
			// The project's own selection wins; otherwise the first label is used. This needs
			// Project already assigned.
			vm.SelectedExerciseLabel = project.SelectedExerciseLabel ?? project.ExerciseLabels.First();
			// Raised explicitly after Project and the selection are both in place, so bindings
			// read a consistent pair.
			vm.RaisePropertyChanged(nameof(ExerciseLabels));
			vm.RaisePropertyChanged(nameof(SelectedExerciseLabel));
			vm.RaisePropertyChanged(nameof(PrecisionLevel));
			vm.CurrencyOptions = vm.GetCurrencyOptions();
			vm.RaisePropertyChanged(nameof(CurrencyOptions));

			if (userInteraction != null)
			{
				vm._userInteraction = userInteraction;
			}

			return vm;
		}

		#region Public Properties Used for Data Binding

		public string WindowTitle
		{
			get { return _windowtitle; }
			// Private: the title changes only through the factories.
			private set
			{
				_windowtitle = value;
				RaisePropertyChanged(nameof(WindowTitle));
			}
		}

		public DelegateCommand<Window> SignInCommand { get; private set; }
		/// <summary>
		/// Enabled only while no user is signed in. The Window argument is ignored, and
		/// re-evaluation follows IsUserSignedIn notifications raised by the sign-in and sign-out
		/// handlers.
		/// </summary>
		private bool CanSignInAsync(Window a)
		{
			return !GlobalApplicationProperties.LicenseManager.IsUserSignedIn;
		}

		#endregion

		/// <summary>
		/// Loads a project from a legacy utility file.
		/// </summary>
		internal async Task LoadFromLegacyUtilityFileAsync(string file, AttributeInfoViewModel attinfovm = null, DemographicsViewModel demographicvm = null)
		{
			// Shows the busy indicator before the attribute build and the awaited file read.
			UIServices.SetBusyState();
			// Set before the file is read, so if CreateAsync throws, the data source has already
			// changed to HbuFile.
			ProjectDataSource = ProjectDataSource.HbuFile;

			AttributeTable attributes = null;

			// Without attribute info, attributes stays null and that null is passed straight to
			// HbuProjectCreator.
			if (attinfovm != null)
			{
				attributes = new AttributeTable();
				foreach (var atvm in attinfovm.Attributes)
				{

					Attribute attrib = new Attribute(
						label: atvm.AttributeLabel,
						isPrice: atvm.IsPrice,
						variableType: atvm.IsContinuous ? VariableDataType.ContinuousReal : VariableDataType.Categorical);

					// Categorical levels are numbered from 1 in list order. The ternary evaluates
					// only one branch, so i advances only for categorical attributes. Levels Red,
					// Blue become 1 and 2, while a continuous value "1,5" under a German culture
					// parses to 1.5.
					int i = 1;
					foreach (var lvl in atvm.Levels)
					{
						attrib.AddLevel(
							new AttributeLevel(
							label: lvl.Label,
							value: atvm.IsContinuous ? Convert.ToDouble(lvl.Value, GlobalApplicationProperties.AppSettings.CurrentCulture) : i++));
					}
					attributes.AddAttribute(attrib);
				}
			}

			// With no demographics supplied, a basic provider is created. An existing view model
			// is instead re-attached to this instance through ConnectToProjectVM.
			if (demographicvm == null)
			{
				demographicvm = DemographicsViewModel.Create(
					demographicProvider: BasicDemographicProvider.CreateNew(null),
					permissionsManager: PermissionsManager,
					simulatorVM: this);
			}
			else
			{
				demographicvm.ConnectToProjectVM(this);
			}

			// The demographics provider must exist before this call, which is why the block above
			// runs first.
			Project = await HbuProjectCreator.CreateAsync(
				file: file,
				attinfo: attributes,
				demographics: demographicvm.DemographicProvider);
			ProjectFile = file;
			// Assigned only after the project is created, so a failed read leaves the previous
			// DemographicsVM in place.
			DemographicsVM = demographicvm;

			// First() throws if the created project has no exercise labels.
			SelectedExerciseLabel = Project.ExerciseLabels.First();
			RaisePropertyChanged(nameof(ExerciseLabels));
			RaisePropertyChanged(nameof(SelectedExerciseLabel));
			RaisePropertyChanged(nameof(PrecisionLevel));
			// Runs after the exercise label is chosen, so the summaries reflect the newly loaded
			// project.
			await UpdateUtilityRunSummariesAsync();
			CurrencyOptions = GetCurrencyOptions();
			RaisePropertyChanged(nameof(CurrencyOptions));

			// An imported project starts dirty, unlike the package loader, which clears the flag.
			IsDirty = true;

			// Published last, once every property has been set and raised.
			SystemEvents.Events.GetEvent<ProjectLoadedEvent>().Publish();
		}

		/// <summary>
		/// Loads a project from a CSV file.
		/// </summary>
		internal async Task LoadFromCSVUtilityFileAsync(string file, IAttributeModel model, AttributeInfoViewModel attinfovm, bool hasnone, DemographicsViewModel demographicvm = null)
		{
			UIServices.SetBusyState();
			ProjectDataSource = ProjectDataSource.CsvFile;

			// Here attinfovm is dereferenced without a null check, so unlike the legacy loader it
			// is required.
			AttributeModel attributes = new AttributeModel();
			foreach (var atvm in attinfovm.Attributes)
			{

				Attribute attrib = new Attribute(
					label: atvm.AttributeLabel,
					isPrice: atvm.IsPrice,
					variableType: atvm.IsContinuous ? VariableDataType.ContinuousReal : VariableDataType.Categorical);

				// Same numbering as the legacy loader: categorical levels get 1, 2, 3… and
				// continuous values are parsed with the application culture.
				int i = 1;
				foreach (var lvl in atvm.Levels)
				{
					attrib.AddLevel(
						new AttributeLevel(
						label: lvl.Label,
						value: atvm.IsContinuous ? Convert.ToDouble(lvl.Value, GlobalApplicationProperties.AppSettings.CurrentCulture) : i++));
				}
				attributes.AddAttribute(attrib);
			}

			// Coding methods are copied by index from the caller's model onto the attributes just
			// added in order. Index i is expected to refer to the same attribute in both.
			for (int i = 0; i < model.Count; i++)
			{
				attributes.SetAttributeCodingMethod(i, model.AttributeCodingMethods[i]);
			}

			if (demographicvm == null)
			{
				demographicvm = DemographicsViewModel.Create(
					demographicProvider: BasicDemographicProvider.CreateNew(null),
					permissionsManager: PermissionsManager,
					simulatorVM: this);
			}
			else
			{
				demographicvm.ConnectToProjectVM(this);
			}

			// Unlike the legacy path, the CSV reader also receives the configured locale and
			// whether the file includes a none option.
			Project = await CSVProjectCreator.CreateAsync(
				file: file,
				locale: ApplicationSettings.Locale,
				model: attributes,
				hasnone: hasnone,
				demographics: demographicvm.DemographicProvider);
			ProjectFile = file;
			DemographicsVM = demographicvm;

			SelectedExerciseLabel = Project.ExerciseLabels.First();
			RaisePropertyChanged(nameof(ExerciseLabels));
			RaisePropertyChanged(nameof(SelectedExerciseLabel));
			RaisePropertyChanged(nameof(PrecisionLevel));
			await UpdateUtilityRunSummariesAsync();
			CurrencyOptions = GetCurrencyOptions();
			RaisePropertyChanged(nameof(CurrencyOptions));

			// The CSV import, like the legacy import, leaves the project marked unsaved.
			IsDirty = true;

			SystemEvents.Events.GetEvent<ProjectLoadedEvent>().Publish();
		}

		/// <summary>
		/// Loads a project from a simulation package file.
		/// </summary>
		internal async Task<bool> LoadFromSimulatorPackageFileAsync(string file, bool showlicensingerror = true)
		{
			// Exercise is cleared before the archive opens, so the current exercise is gone even
			// if the licence checks refuse the file.
			UIServices.SetBusyState();
			Exercise = null;

			// The archive is disposed on each refusal path below. On success it becomes the
			// Project.
			SimulatorArchive proj = SimulatorArchive.Open(file: file);

			var licenseManager = GlobalApplicationProperties.LicenseManager;
			if (proj.ClientLicense != null)
			{
				// A client-licensed package opens if its embedded licence verifies as one of the
				// licensed tiers (1 to 4; 0 is invalid), or, failing that, only when the user is
				// signed in or the machine holds a Simulator product licence. Each of the three
				// conditions must fail for the open to be refused.
				if (!ClientSimulatorLicensingHelpers.VerifyClientLicense(proj).IsOneOf(1, 2, 3, 4) &&
					!licenseManager.IsUserSignedIn &&
					!licenseManager.IsProductLicensed(ProductCode.Simulator))
				{
					if (showlicensingerror)
					{
						_userInteraction?.Present("The package you wish to open does not have a valid license.  Please contact the consultant or individual who created it to get a new package.", @"Invalid Package License", UserInteractionOption.Ok, UserInteractionIcon.Error);
					}
					// Disposing before returning false releases the opened archive, because it is
					// never assigned to Project.
					proj.Dispose();
					return false;
				}
			}
			else
			{
				// Without an embedded client licence, both conditions are required: a signed-in
				// user and a Simulator product licence. Failing either one refuses the open.
				if (!licenseManager.IsUserSignedIn || !licenseManager.IsProductLicensed(ProductCode.Simulator))
				{
					if (showlicensingerror)
					{
						_userInteraction?.Present("The package you wish to open requires you to sign in to a Fabrikam Account with a valid simulation license.  Please sign in and try opening the package again.", @"Sign In Required", UserInteractionOption.Ok, UserInteractionIcon.Error);
					}
					proj.Dispose();
					return false;
				}
			}

			// The "loadingproject" flag is set only once the licence checks have passed, so a
			// refused open leaves it as it found it; it is removed at the end of the load.
			RuntimeServices.SetFlag("loadingproject");
			// The archive object itself becomes the project.
			Project = proj;
			ProjectDataSource = ProjectDataSource.SimPackageFile;

			//change the licensing mode to the license mode encoded in the project, if appropriate
			if (GlobalApplicationProperties.LicenseManager.LicensingModes?.Count > 1)
			{
				// The tier is read from the package settings, defaulting to Commercial. "Retail"
				// is mapped to Commercial and "Academic" to EducationalOrNonProfit before parsing.
				// This block is skipped when LicensingModes is null, because ?.Count then compares
				// as null, or when there is only one mode.
				string tier = Project.AdditionalSettings.GetValueAsType(@"LicensingTier", LicensingMode.Commercial.ToString());
				if (tier == @"Retail")
				{
					tier = LicensingMode.Commercial.ToString();
				}
				else if(tier == @"Academic")
				{
					tier = LicensingMode.EducationalOrNonProfit.ToString();
				}
				var licensingmodefromprojectfile = tier.FromString<LicensingMode>();
				// The current mode changes only if the parsed tier is one of the modes the licence
				// manager offers; otherwise it stays as it was.
				if (GlobalApplicationProperties.LicenseManager.LicensingModes.Contains(licensingmodefromprojectfile))
				{
					GlobalApplicationProperties.LicenseManager.CurrentLicensingMode = licensingmodefromprojectfile;
				}
			}

			// Branding and permission properties are raised before DemographicsVM is built, so it
			// receives the PermissionsManager that reflects any mode change just made.
			RaisePropertyChanged(nameof(BrandingImage));
			RaisePropertyChanged(nameof(BrandingColor));
			RaisePropertyChanged(nameof(PermissionsManager));
			RaisePropertyChanged(nameof(ClientModeButtonVisibility));
			RaisePropertyChanged(nameof(IsClientMode));
			RaisePropertyChanged(nameof(ProjectDataSelectedTabIdx));
			DemographicsVM = DemographicsViewModel.Create(Project.DemographicProvider, PermissionsManager, this);
			// Uses the label saved in the package when present, otherwise the first exercise.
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
			// Each scenario's flag is cleared first, then the project flag, so a freshly opened
			// package shows no unsaved changes.
			foreach (var s in Scenarios)
			{
				s.IsDirty = false;
			}

			IsDirty = false;

			// Set only on a successful open; the path is also pushed to the recent list, and
			// RecentProjects is raised for the menu.
			ProjectFile = file;
			MostRecentProjectManager.AddRecentProject(file);

			RaisePropertyChanged(nameof(RecentProjects));

			SystemEvents.Events.GetEvent<ProjectLoadedEvent>().Publish();

			// Removed after ProjectLoadedEvent has been published, so subscribers to that event
			// still see the flag set.
			RuntimeServices.RemoveFlag("loadingproject");

			return true;
		}

	}
}
