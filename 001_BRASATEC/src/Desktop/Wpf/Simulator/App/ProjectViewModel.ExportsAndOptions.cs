/*
 * Implements the project view model's export, packaging and Tools-Options behaviour. Export
 * commands receive a ScenarioViewModel.SimulationRunInfo, show a settings dialog through
 * WindowViewLoadService, and act only when that dialog reports Success. They then write a
 * PowerPoint report, a simulator archive or an Excel workbook, and report the outcome or the error
 * message through the run's UserInteraction. Options properties keep confidence interval,
 * precision and currency choices as strings in Project.AdditionalSettings, so they are saved with
 * the project. Changing an option marks the project dirty and pushes the new value into every
 * scenario report. Scenario labels are the shared key throughout, and ValidateText keeps them
 * unique.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

using Microsoft.Win32;

using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Simulation.Conjoint.ExcelSimulator;
using BRASATEC.Data.Conjoint;
using BRASATEC.Data.Demographics.Abstractions;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Application;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.InfragisticsExtensions;
using BRASATEC.Desktop.Wpf.ReportGrid.Infragistics;
using BRASATEC.Files.Archive;
using BRASATEC.Files.Readers.Conjoint.LegacyVal;
using BRASATEC.Files.Writers.Conjoint.LegacyHbu;
using BRASATEC.Shared.Serialization.Binary;
using BRASATEC.Extensions.Core;
using Infragistics.Documents.Excel;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.Windows.Controls;
using Infragistics.Windows.Ribbon;
using Infragistics.Windows.Themes;
using Spire.Presentation;
using XmlSerializers = BRASATEC.Data;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	internal partial class ProjectViewModel : BindableBase, IEditableTextLabelValidationInfoProvider
	{
		#region Local private fields

        /// <summary>
        /// Snapshot of one scenario's simulation state for Excel report settings, filled by
        /// CreateExcelReportSettingsViewItem.
        /// </summary>
        [ExcludeFromCodeCoverage]
		public class ExcelReportSettingsViewItem
		{
			public bool IsDirty { get; set; }

			public SimulationResult Result { get; set; }

			public ConjointScenario Scenario { get; set; }

			public Workbook Workbook { get; set; }
		}

		#endregion

        #region Public

		/// <summary>
		/// Read-only pairing of a utility run label with its summary entries; instances come only
		/// from Create because the constructor is private.
		/// </summary>
		[ExcludeFromCodeCoverage]
		public class UtilityRunSummaryInfo
		{
			public string RunLabel { get; private set; }

			public Dictionary<string, string> RunSummary { get; private set; }

			private UtilityRunSummaryInfo()
			{
			}

			public static UtilityRunSummaryInfo Create(string runlabel, Dictionary<string, string> summary)
			{
				return new UtilityRunSummaryInfo { RunLabel = runlabel, RunSummary = summary };
			}
		}

		/// <summary>
		/// Carries the run to delete together with the ribbon window that owns the prompt.
		/// </summary>
		[ExcludeFromCodeCoverage]
		public class DeleteUtilityRunInfo
		{
			public UtilityRunSummaryInfo RunInfo { get; set; }

            public Infragistics.Windows.Ribbon.XamRibbonWindow Window { get; set; }
		}

        #endregion

		#region Commands

		public DelegateCommand<ScenarioViewModel.SimulationRunInfo> PowerPointReportCommand { get; private set; }

		/// <summary>
		/// Builds a PowerPoint report from every scenario whose result type is "Simulation",
		/// letting the user tick which of them to include. The tick state lives in
		/// _selectedScenarios, so choices carry over between runs.
		/// </summary>
		private async void PowerPointReportAsync(ScenarioViewModel.SimulationRunInfo runinfo)
		{
			UIServices.SetBusyState();
				var ui = runinfo.UserInteraction;
			try
			{
				// ToDictionary keys on Label, so a duplicate label would throw here; ValidateText
				// keeps labels unique. Scenarios without results, or with a result type other than
				// "Simulation", are left out.
				var scenarios = Scenarios
					.Where(s => s.HasResults && s.SimulationResult.ResultType == "Simulation")
					.ToDictionary(k => k.Label, v => new PowerPointReportItem { Result = v.SimulationResult, ScenarioVM = v, IsDirty = v.DirtySinceSimulation });

				if (scenarios.Count == 0)
				{
					ui.Present("A PowerPoint report requires simulation results from basic scenarios (those that do not include range fields).  Before creating the report, please run the scenarios which will be included in the report.",
						"PowerPoint Report", UserInteractionOption.Ok, UserInteractionIcon.None, runinfo.ParentWindow);
					return;
				}

				// Adds any label not seen before as selected. Existing choices keep their value,
				// and after this loop every current scenario label is a key, so the lookup in the
				// final filter cannot miss.
				foreach (var label in Scenarios.Select(s => s.Label))
				{
					if (!_selectedScenarios.ContainsKey(label))
						_selectedScenarios[label] = true;
				}

				var reportsettings = PowerPointReportSettingsViewModel.Create(this, _selectedScenarios, scenarios);
				WindowViewLoadService.ShowWindow(reportsettings, true, runinfo.ParentWindow, Project.AdditionalSettings, SelectedExerciseLabel, SelectedUtilityRun);
				if (reportsettings.Success)
				{
					// Copies the dialog's check states back only for labels already known, so
					// labels that appear only in the dialog are ignored.
					var selection = reportsettings.SelectedScenarios.ToDictionary(k => k.Label, v => v.IsChecked);
					foreach (var key in selection.Keys)
					{
						if (_selectedScenarios.ContainsKey(key))
							_selectedScenarios[key] = selection[key];
					}

					var dlg = new SaveFileDialog
					{
						Title = "Save PowerPoint Report",
						DefaultExt = ".pptx",
						Filter = "PowerPoint Presentation (*.pptx)|*.pptx",
						FileName = "Simulation Report.pptx",
					};
					if (dlg.ShowDialog().GetValueOrDefault())
					{
						var filename = dlg.FileName;

						UIServices.SetBusyState();
						(await PowerPointReportGenerator.CreateAsync(Exercise, DemographicProvider, SelectedUtilityRun, scenarios.Where(r => _selectedScenarios[r.Key]).ToDictionary(k => k.Key, v => v.Value), reportsettings)).SaveToFile(filename, FileFormat.Pptx2013);
						if (ui.Present("The file saved successfully.  Would you like to open it?", "Export successful", UserInteractionOption.YesNo) == UserInteractionResult.Yes)
						{
							Process.Start(filename);
						}
					}
				}
			}
			catch (Exception e)
			{
				ui.Present("An error occurred during the export: " + e.Message, "Export failed", UserInteractionOption.Ok, UserInteractionIcon.Error);
			}
		}

		public DelegateCommand<object> CreateSimPackageCommand { get; private set; }

		/// <summary>
		/// Builds a client simulator package from the chosen utility runs, scenarios, permissions,
		/// branding and simulation method, and saves the permission choices in the project
		/// settings.
		/// </summary>
		private async void CreateSimPackage(object parameter)
		{
			// This check runs before the try block, so a missing or wrong parameter is thrown
			// instead of being shown as a message.
			if (parameter == null || !(parameter is ScenarioViewModel.SimulationRunInfo))
				throw new Exception("There was an error in simulation.  Information needed for simulation was not provided.");

			var runinfo = (ScenarioViewModel.SimulationRunInfo)parameter;
			var ui = runinfo.UserInteraction;
			try
			{
				var packagesettings = CreateSimPackageViewModel.Create(this);
				WindowViewLoadService.ShowWindow(packagesettings, true, runinfo.ParentWindow);
				if (packagesettings.Success)
				{
					var labelselection = new[] { SelectedExerciseLabel };
					var urunselection = packagesettings.UtilityRuns.Where(x => x.IsChecked).Select(x => x.Label).ToList();
					var scenarioselection = packagesettings.Scenarios.Where(x => x.IsChecked).Select(x => x.Label).ToList();
					var permissions = packagesettings.ToPermissionsProfile();

					// Keeps both the chosen profile name and the serialized profile in the project
					// so the next package dialog can start from them.
					Project.AdditionalSettings["SelectedPermissionsProfile"] = packagesettings.SelectedProfile;
					Project.AdditionalSettings["CurrentPermissionsProfile"] = XmlSerializers.XmlSerializer<PermissionsProfile>.WriteToString(permissions);

					var brandingImage = packagesettings.BrandingImage;
					var brandingColor = packagesettings.BrandingColor;
					if (Exercise != null)
						Exercise.Scenarios = _scenarios.Select((s, i) => s.ToScenario(AttributeInfo)).ToArray();

					// Saves the project's default method, which falls back to
					// RandomizedFirstChoice, so it can be put back after the archive is written.
					// The package's method is written into both keys in the meantime.
					var currentDefaultSimMethod = Project.AdditionalSettings.GetValueAsType<string>("DefaultSimulationMethod", Analysis.Simulation.Conjoint.SimulationMethod.RandomizedFirstChoice.ToDescription());
					Project.AdditionalSettings["DefaultSimulationMethod"] = packagesettings.SelectedSimulationMethod.ToDescription();
					Project.AdditionalSettings["ClientSimDefaultSimulationMethod"] = packagesettings.SelectedSimulationMethod.ToDescription();
					await SimulatorArchive.CreateAsync(packagesettings.PackageFileName, Project, labelselection, urunselection, scenarioselection, SimulatorPermissionsManager.FromProfile(permissions), brandingImage, brandingColor, GlobalApplicationProperties.LicenseManager);
					// Only the normal project default is put back;
					// ClientSimDefaultSimulationMethod keeps the package's method.
					Project.AdditionalSettings["DefaultSimulationMethod"] = currentDefaultSimMethod;
					ui.Present("The package was created successfully.", "Creation successful", UserInteractionOption.Ok, UserInteractionIcon.Info);
				}
			}
			catch (Exception e)
			{
				ui.Present("An error occurred during the package creation: " + e.Message, "Creation failed", UserInteractionOption.Ok, UserInteractionIcon.Error);
			}
		}

		public DelegateCommand<object> CreateExcelSimulatorCommand { get; private set; }

		/// <summary>
		/// Writes an Excel simulator workbook either from a blank layout or from one existing
		/// scenario, using the chosen utility run, segmentation variables and optional weighting
		/// variable.
		/// </summary>
		public async void CreateExcelSimulator(object parameter)
		{
			if (parameter == null || !(parameter is ScenarioViewModel.SimulationRunInfo))
				throw new Exception("There was an error in simulation.  Information needed for simulation was not provided.");

			var runinfo = (ScenarioViewModel.SimulationRunInfo)parameter;
			var ui = runinfo.UserInteraction;
			try
			{
				var simulatorsettings = CreateExcelSimulatorViewModel.Create(this);
				WindowViewLoadService.ShowWindow(simulatorsettings, true, runinfo.ParentWindow, Project.AdditionalSettings, SelectedExerciseLabel);
				if (simulatorsettings.Success)
				{
					UIServices.SetBusyState();
					var urun = simulatorsettings.SelectedUtilityRun;
					var segs = simulatorsettings.SelectedSegmentationVariables.ToList();
					// The weight stays null when the dialog's "no weighting" entry is selected;
					// any other selection is passed on by name.
					string weight = null;
					if (simulatorsettings.SelectedWeightingVariable != simulatorsettings.NoWeightingText)
						weight = simulatorsettings.SelectedWeightingVariable;
					var filename = simulatorsettings.SimulatorFileName;

					// The current UI culture formats both the report grid and the writer's output.
					var uiFormat = GlobalApplicationProperties.AppSettings.CurrentCulture;
					var reportGrid = new ReportGridWorkbook(uiFormat, WorkbookFormat.Excel2007);

					if (simulatorsettings.UseBlankScenario)
					{
						// Only the blank layout takes simulation method, product count and
						// exponent from the dialog; the scenario path gets them from the scenario
						// itself.
						var simmethod = simulatorsettings.SelectedSimulationMethod;
						var maxprods = simulatorsettings.MaxProducts;
						var includeExponent = simulatorsettings.IncludeExponent;
						await ExcelSimulatorWriter.CreateBlankAsync(reportGrid, Project, SelectedExerciseLabel, urun, simmethod, maxprods, segs, weight, includeExponent, uiFormat);
					}
					else
					{
						var scenariolabel = simulatorsettings.SelectedScenario;
						// Single throws if no scenario, or more than one, has the selected label,
						// and the catch below turns that into an error message.
						var scenario = Scenarios.Where(s => s.Label == scenariolabel).Single().ToScenario(AttributeInfo);
						await ExcelSimulatorWriter.CreateFromScenarioAsync(reportGrid, Project, SelectedExerciseLabel, urun, scenario, segs, weight, uiFormat);
					}

					reportGrid.Workbook.Save(filename);

					if (ui.Present("The file saved successfully.  Would you like to open it?", "Simulator creation successful", UserInteractionOption.YesNo) == UserInteractionResult.Yes)
					{
						Process.Start(filename);
					}
				}
			}
			catch (Exception e)
			{
				ui.Present("An error occurred during simulator creation: " + e.Message, "Creation failed", UserInteractionOption.Ok, UserInteractionIcon.Error);
			}
		}

		public DelegateCommand<object> CreateAnalystPackageCommand { get; private set; }

		/// <summary>
		/// Saves the whole project as a .sim archive without any run, scenario or permission
		/// selection, after syncing the scenarios into the exercise.
		/// </summary>
		private async void CreateAnalystPackage(object parameter)
		{
			if (parameter == null || !(parameter is ScenarioViewModel.SimulationRunInfo))
				throw new Exception("There was an error in simulation.  Information needed for simulation was not provided.");

			var runinfo = (ScenarioViewModel.SimulationRunInfo)parameter;
			var ui = runinfo.UserInteraction;
			try
			{
				var dlg = new SaveFileDialog
				{
					Title = "Save Project",
					DefaultExt = ".sim",
					Filter = SimulatorApp.SaveFileFilter,
					FileName = "Simulator.sim",
				};
				if (dlg.ShowDialog().GetValueOrDefault())
				{
					UIServices.SetBusyState();
					if (Exercise != null)
						Exercise.Scenarios = _scenarios.Select((s, i) => s.ToScenario(AttributeInfo)).ToArray();

					await SimulatorArchive.CreateAsync(dlg.FileName, Project);
					ui.Present("The package was created successfully.", "Creation successful", UserInteractionOption.Ok, UserInteractionIcon.Info);
				}
			}
			catch (Exception e)
			{
				ui.Present("An error occurred during the package creation: " + e.Message, "Creation failed", UserInteractionOption.Ok, UserInteractionIcon.Error);
			}
		}

		#region Tools.Options
		/// <summary>
		/// Reads the interval from project settings, with 0.95 as the default. On first read it
		/// stores that default in invariant culture so later reads and writes parse the same way on
		/// any locale.
		/// </summary>
		public double ConfidenceInterval
		{ 
			get
			{
				var interval = 0.95;
				if (Project != null)
				{
					if (Project.AdditionalSettings.ContainsKey("ConfidenceInterval"))
					{
						interval = Project.AdditionalSettings.GetValueAsType<double>("ConfidenceInterval");
					}
					else
					{
						Project.AdditionalSettings["ConfidenceInterval"] = interval.ToString(CultureInfo.InvariantCulture);
					}
				}
				return interval;
			}

			set 
			{
				if (Project != null)
				{
					Project.AdditionalSettings["ConfidenceInterval"] = value.ToString(CultureInfo.InvariantCulture); 
				}

				IsDirty = true;
				RaisePropertyChanged(nameof(ConfidenceInterval));
				RaisePropertyChanged(nameof(ConfidenceIntervalLevel));

				// Other listeners learn of the change through the published event, which carries
				// no payload, so they must read ConfidenceInterval again.
				SystemEvents.Events.GetEvent<ConfidenceIntervalChangedEvent>().Publish();
			}
		}

		public ObservableCollection<GalleryItem> ConfidenceIntervalLevels
		{
			get { return _confidenceintervallevels; }
			set
			{
				_confidenceintervallevels = value;
				RaisePropertyChanged(nameof(ConfidenceIntervalLevels));
			}
		}
		/// <summary>
		/// Maps the stored interval to gallery positions 0.8→0, 0.9→1, 0.95→2 and 0.99→3. Any other
		/// stored value falls to position 0.
		/// </summary>
		public GalleryItem ConfidenceIntervalLevel
		{
			get
			{
				var selected = 0;
				switch (ConfidenceInterval)
				{
					case 0.8: selected = 0; break;
					case 0.9: selected = 1; break;
					case 0.95: selected = 2; break;
					case 0.99: selected = 3; break;
				}
				return ConfidenceIntervalLevels[selected];
			}
			set
			{
				// An item not in the collection gives index -1, which matches no case, so the
				// interval is left unchanged but change notification is still raised.
				switch (ConfidenceIntervalLevels.IndexOf(value))
				{
					case 0: ConfidenceInterval = 0.8; break;
					case 1: ConfidenceInterval = 0.9; break;
					case 2: ConfidenceInterval = 0.95; break;
					case 3: ConfidenceInterval = 0.99; break;
				}
				RaisePropertyChanged(nameof(ConfidenceIntervalLevel));
			}
		}

		/// <summary>
		/// Number of decimals in reports, defaulting to 1 and stored in the project settings on
		/// first read.
		/// </summary>
		public int Precision
		{ 
			get
			{
				var precision = 1;
				if (Project != null)
				{
					if (Project.AdditionalSettings.ContainsKey("Precision"))
					{
						precision = Project.AdditionalSettings.GetValueAsType<int>("Precision");
					}
					else
					{
						Project.AdditionalSettings["Precision"] = precision.ToString();
					}
				}
				return precision;
			}

			set 
			{
				if (Project != null)
				{
					Project.AdditionalSettings["Precision"] = value.ToString();
				}

				// Every scenario report is updated right away so open results show the new
				// precision.
				foreach (var scenario in Scenarios)
				{
					scenario.UpdateReportPrecision(value);
				}

				IsDirty = true;
				RaisePropertyChanged(nameof(Precision));
				RaisePropertyChanged(nameof(PrecisionLevel));
			}
		}

		public ObservableCollection<GalleryItem> PrecisionLevels
		{
			get { return _precisionlevels; }
			set
			{
				_precisionlevels = value;
				RaisePropertyChanged(nameof(PrecisionLevels));
			}
		}
		/// <summary>
		/// The precision value doubles as the gallery index, so precision 1 selects the second item
		/// and choosing the first item sets precision 0.
		/// </summary>
		public GalleryItem PrecisionLevel
		{
			get
			{
				var selected = Precision;
				return PrecisionLevels[selected];
			}
			set
			{
				Precision = PrecisionLevels.IndexOf(value);
				RaisePropertyChanged(nameof(PrecisionLevel));
			}
		}

		public ObservableCollection<CheckBoxOption> CurrencyOptions { get; set; }
		public DelegateCommand<Window> CustomCurrencyOptionCommand { get; set; }
		/// <summary>
		/// Opens the custom currency dialog starting from the project's locale, or from the
		/// application locale when the project has none.
		/// </summary>
		private void CustomCurrencyOption(Window window)
		{
			UIServices.SetBusyState();
			try
			{
				var locale = ApplicationSettings.Locale.Name;
				if (Project?.AdditionalSettings.ContainsKey("CurrencyLocale") ?? false)
				{
					locale = Project.AdditionalSettings.GetValueAsType<string>("CurrencyLocale");
				}
				var viewModel = CustomCurrencyOptionViewModel.Create(locale);
				WindowViewLoadService.ShowWindow(viewModel, true, window, Project.AdditionalSettings, SelectedExerciseLabel);
				if (viewModel.IsDirty)
				{
					IsDirty = true;
					var c = viewModel.Locale;
					Project.AdditionalSettings["CurrencyLocale"] = c.Name;
					// A locale that is one of the presets clears the custom slot; any other locale
					// becomes the custom option shown after the presets.
					if (c.Name.IsOneOf(_currencypresets))
					{
						Project.AdditionalSettings["CustomCurrencyOption"] = string.Empty;
					}
					else
					{
						Project.AdditionalSettings["CustomCurrencyOption"] = c.Name;
					}
					CurrencyOptions = GetCurrencyOptions();
					RaisePropertyChanged(nameof(CurrencyOptions));

					foreach (var scenario in Scenarios)
					{
						// Scenarios receive the locale that was in effect before the dialog,
						// matching the option handler in GetCurrencyOptions, which also passes the
						// previous locale.
						scenario.UpdateReportCurrency(locale);
					}
				}
			}
			catch (Exception e)
			{
				_userInteraction?.Present(e.Message, "Error", UserInteractionOption.Ok, UserInteractionIcon.Error);
			}
		}

		/// <summary>
		/// Builds one checkbox per preset locale and then at most one custom entry, checking
		/// whichever matches the project's currency locale.
		/// </summary>
		private ObservableCollection<CheckBoxOption> GetCurrencyOptions()
		{
			var checkboxOptions = new ObservableCollection<CheckBoxOption>();
			var selectedlocale = ApplicationSettings.Locale.Name;
			if (Project?.AdditionalSettings.ContainsKey("CurrencyLocale") ?? false)
			{
				selectedlocale = Project.AdditionalSettings.GetValueAsType<string>("CurrencyLocale");
			}
			string customLocale = null;
			if (Project?.AdditionalSettings.ContainsKey("CustomCurrencyOption") ?? false)
			{
				customLocale = Project.AdditionalSettings.GetValueAsType<string>("CustomCurrencyOption");
			}
			// A stored locale that is not a preset and has no custom entry yet is promoted to the
			// custom slot, so the selected locale always has a checkbox.
			if (string.IsNullOrEmpty(customLocale) && !_currencypresets.Contains(selectedlocale))
			{
				customLocale = selectedlocale;
				if (Project != null)
				{
					Project.AdditionalSettings["CustomCurrencyOption"] = selectedlocale;
				}
			}

			foreach (var locale in _currencypresets)
			{
				checkboxOptions.Add(new CheckBoxOption(CurrencyDisplayFormatter.FormatDisplay(locale), selectedlocale == locale, -1, true));
			}
			if (!string.IsNullOrEmpty(customLocale))
			{
				checkboxOptions.Add(new CheckBoxOption(CurrencyDisplayFormatter.FormatDisplay(customLocale), selectedlocale == customLocale, -1, true));
			}
			foreach (var option in checkboxOptions)
			{
				// Each handler captures its option and the list, so position tells preset from
				// custom. An index below the preset count picks that preset, and the single extra
				// entry picks the stored custom locale.
				option.IsDirtyChanged += (o, e) =>
				{
					if (option.IsChecked)
					{
						var oldlocale = Project.AdditionalSettings.GetValueAsType<string>("CurrencyLocale", ApplicationSettings.Locale.Name);
						var index = checkboxOptions.IndexOf(option);
						if (index < _currencypresets.Length)
						{
							Project.AdditionalSettings["CurrencyLocale"] = _currencypresets[index];
						}
						else
						{
							Project.AdditionalSettings["CurrencyLocale"] = Project.AdditionalSettings.GetValueAsType<string>("CustomCurrencyOption");
						}
						foreach (var scenario in Scenarios)
						{
							scenario.UpdateReportCurrency(oldlocale);
						}
					}
					// The dirty flag is only ever raised here, never cleared.
					IsDirty |= option.IsDirty;
				};
			}
			return checkboxOptions;
		}
		#endregion
		#endregion

		/// <summary>
		/// Rejects blank labels and labels already used by another scenario. The selected
		/// scenario's own label is excluded, so keeping the current name passes.
		/// </summary>
		public bool ValidateText(string text, out string error)
		{
			if (string.IsNullOrWhiteSpace(text))
			{
				error = "Scenario labels cannot be blank.";
				return false;
			}

			if (Scenarios.Select(x => x.Label).Except(new[] { SelectedScenario.Label }).ToList().Contains(text))
			{
				error = "A scenario with this label already exists.";
				return false;
			}

			error = string.Empty;
			return true;
		}

		/// <summary>
		/// Closes any open project and then opens the file. ShouldStillOpen is set to true first
		/// and checked afterwards, so the close step can stop the open. Only .sim files are loaded,
		/// and a failed load ends without updating summaries. Other extensions skip loading but
		/// still refresh summaries and close the backstage.
		/// </summary>
		internal async Task OpenProjectFileAsync(string filename)
		{
			try
			{
                ShouldStillOpen = true;

				if (HasProject)
					CloseProject(null);

                if (ShouldStillOpen)
                {
					if (string.Compare(Path.GetExtension(filename), ".sim", true) == 0)
					{
						if (!await LoadFromSimulatorPackageFileAsync(filename, true))
						{
							return;
						}
					}

					await UpdateUtilityRunSummariesAsync();

					MainWindowViewModelHelpers.SetBackstageOpen(false);
				}
			}
			catch (Exception e)
			{
				// The new message names the file, and the original exception is kept as the inner
				// exception.
				throw new Exception(string.Format("There was a problem opening '{0}':\n\n{1}", filename, e.Message), e);
			}
		}

		/// <summary>
		/// Writes the project to a new archive after syncing scenarios into the exercise. When the
		/// current project is itself an archive, its permissions are carried over, and its branding
		/// colour is carried over only if it also has a branding image.
		/// </summary>
		internal async Task SaveAsAsync(string filename)
		{
			if (Exercise != null)
				Exercise.Scenarios = this._scenarios.Select(s => s.ToScenario(AttributeInfo)).ToArray();

			ISimulatorPermissions permissions = null;
			Color? branding = null;
			if (Project is SimulatorArchive)
			{
				var project = Project as SimulatorArchive;
				if (project.Permissions != null)
				{
					permissions = project.Permissions;
				}
				if (project.BrandingImage != null)
				{
					branding = project.BrandingColor;
				}
				if (project.ClientLicense != null)
				{
					var license = project.ClientLicense;
				}
			}

			await SimulatorArchive.CreateAsync(filename, Project, null, null, null, permissions, BrandingImage, branding, GlobalApplicationProperties.LicenseManager);
		}

		/// <summary>
		/// Parses with the application locale, so separators follow that locale rather than the
		/// current thread culture.
		/// </summary>
		private bool IsNumber(string s)
		{
			double parsed;
			return double.TryParse(s, NumberStyles.Number, ApplicationSettings.Locale, out parsed);
		}

		private ExcelReportSettingsViewItem CreateExcelReportSettingsViewItem(ScenarioViewModel v)
		{
			return new ExcelReportSettingsViewItem
			{
				IsDirty = v.DirtySinceSimulation,
				Result = v.SimulationResult,
				Scenario = v.ToScenario(AttributeInfo, false),
				Workbook = v.ResultsWorkbook
			};
		}
    }
}
