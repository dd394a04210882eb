/*
 * Presents a set of demographic variables and per-respondent values for viewing and editing in a
 * WPF window, keeping an IDemographicProvider and a grid-bound DynamicDictionaryCollection of rows
 * in step. The constructor wraps the provider's variables in view models, copies its respondents
 * into rows and subscribes to changes on each variable. Commands for type conversion, import,
 * adding, deleting, clearing and random generation then edit the provider and the rows side by
 * side. Edits made in the grid travel through DictionaryValueChanged into the provider, and
 * variable edits through DemographicVariablePropertyChanged; the _initializingRespData flag turns
 * the grid path off while the code writes rows itself. Mutations end in SetDirty, which raises
 * DirtyChanged, and when a project view model is supplied that event is republished as a
 * DemographicsChangedEvent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using BRASATEC.Analysis.Mathematics.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Data.Abstractions;
using BRASATEC.Data.Demographics.Abstractions;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Data.Demographics;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.InfragisticsExtensions;
using BRASATEC.Desktop.Wpf.Progress;
using BRASATEC.Diagnostics.Core;
using BRASATEC.Extensions.Core;
using BRASATEC.Shared.UniqueLabelManager;
using BRASATEC.Web.VersionChecker.DesktopClient.Abstractions;
using BRASATEC.Shared.Progress.Abstractions;
using System.Threading;
using System.Threading.Tasks;

namespace BRASATEC.Windows.Simulation.Conjoint
{
	/// <summary>
	/// Holds two parallel copies of the data, the provider and RespondentData, so any change to one
	/// must be mirrored in the other by the same method or by one of the change handlers.
	/// </summary>
	internal class DemographicsViewModel : ViewModelBase, ISupportDirtyEvents
	{
		/// <summary>
		/// Null for instances made by CreateForNewProjectAsync; in that case
		/// GenerateRandomDataCommand is disabled and GenerateRandomData returns at once.
		/// </summary>
		private readonly ProjectViewModel _projectViewModel;

		/// <summary>
		/// Gets the collection of demographic variables.
		/// </summary>
		public ObservableCollection<DemographicVariableViewModel> Variables { get; } = new ObservableCollection<DemographicVariableViewModel>();

		/// <summary>
		/// Private constructor.  This type should be instantiated using the Create factory methods.
		/// </summary>
		private DemographicsViewModel(IDemographicProvider demographics, ISimulatorPermissions permissions, ProjectViewModel projectvm)
		{
			// Commands built with a second delegate take their enabled state from it; those built
			// without one are always enabled.
			ConvertToTextCommand = new BasicCommand(ConvertToText, CanConvertToText);
			ConvertToCategoricalCommand = new BasicCommand(ConvertToCategorical, CanConvertToCategorical);
			ConvertToContinuousCommand = new BasicCommand(ConvertToContinuous, CanConvertToContinuous);
			ConvertToCategoricalLogicCommand = new BasicCommand(ConvertToCategoricalLogic, CanConvertToCategoricalLogic);
			ConvertToContinuousLogicCommand = new BasicCommand(ConvertToContinuousLogic, CanConvertToContinuousLogic);
			RefreshCategoriesCommand = new BasicCommand(RefreshCategories);
			RespondentSelectionChangedCommand = new BasicCommand(RespondentSelectionChanged);
			ImportAdditionalDemographicsCommand = new BasicCommand(ImportAdditionalDemographics);
			AddDemographicVariableCommand = new BasicCommand(AddDemographicVariable);
			DeleteDemographicVariableCommand = new BasicCommand(DeleteDemographicVariable, CanDeleteDemographicVariable);
			DeleteRespondentsCommand = new BasicCommand(DeleteRespondents, CanDeleteRespondents);
			ClearDataCommand = new BasicCommand(ClearData);
			GenerateRandomDataCommand = new BasicCommand(GenerateRandomData, _ => _projectViewModel != null);
			EditInVariableViewCommand = new BasicCommand(EditInVariableView, CanEditInVariableView);

			DemographicProvider = demographics;
			PermissionsManager = permissions;
			IsNewProject = false;
			DemographicRespondentCount = null;

			// Wrappers follow the provider's variable order, which is also the order
			// DictionaryValueChanged uses when it writes a row back.
			Variables = new ObservableCollection<DemographicVariableViewModel>(DemographicProvider.DemographicVariables.AsEnumerable().Select(v => DemographicVariableViewModel.Create(v)));
			RespondentIDLabel = "Respondent ID";
			// A file-based provider supplies its own label for the ID column; any other provider
			// uses the default text.
			if (DemographicProvider is IDemographicFileProvider) RespondentIDLabel = ((IDemographicFileProvider)DemographicProvider).RespondentIDLabel;

			// Set before rows are filled so that DictionaryValueChanged ignores these writes
			// instead of pushing every value straight back into the provider.
			_initializingRespData = true;
			// NewCollection builds its template row from RespondentIDLabel, so the label must
			// already be set at this point.
			_respdata = NewCollection();
			using (new TraceTimer("DemographicsViewModel.InitializeRespondentData"))
			{
				foreach (var id in DemographicProvider.RespondentIDs.AsArray())
				{
					// Each row starts with the respondent ID under the ID column label.
					Dictionary<string, object> item = new Dictionary<string, object> { {RespondentIDLabel, id} };
					foreach (var kv in DemographicProvider.GetRespondent(id))
					{
						// Only keys present in the template row are copied, so values of logic
						// variables, which have no template column, never reach the rows.
						if (_respdata.ItemTemplate.ContainsKey(kv.Key)) item[kv.Key] = kv.Value;
					}
					BindableDynamicDictionary d = new BindableDynamicDictionary(item);
					_respdata.Add(d);
				}
			}
			_initializingRespData = false;

			_projectViewModel = projectvm;
			// Only when a project view model is supplied is the dirty state republished to the
			// rest of the application.
			if (projectvm != null) ConnectToProjectVM(projectvm);

			// Each wrapper is hooked to DemographicVariablePropertyChanged; wrappers added later
			// are hooked by the methods that create them.
			foreach (DemographicVariableViewModel v in Variables)
				v.PropertyChanged += DemographicVariablePropertyChanged;
		}

		/// <summary>
		/// Use this factory method to create an instance of <see cref="DemographicsViewModel"/>.
		/// </summary>
		public static DemographicsViewModel Create(IDemographicProvider demographics, ISimulatorPermissions permissions, ProjectViewModel projectvm)
		{
			return new DemographicsViewModel(demographics, permissions, projectvm);
		}

		/// <summary>
		/// Creates a <see cref="DemographicsViewModel"/> for new projects.
		/// </summary>
		/// <param name="demographics">The demographics.</param>
		/// <param name="permissions">Client and project permissions via <see cref="SimulatorPermissionsManager"/>.</param>
		/// <param name="utilityProvider">The utility provider.</param>
		/// <param name="utilitiesfile">The utilities file path.</param>
		/// <param name="labelsfilewarningmsg">Any warning message to display in regard to the <see cref="OnlineSimulatorLabelsFileInfo"/>.</param>
		/// <param name="labelsfileinfo">Additional info derived from the <see cref="OnlineSimulatorLabelsFileInfo"/>.</param>
		/// <returns>A newly create <see cref="T:DemographicsViewModel"/> instance.</returns>
		public static async Task<DemographicsViewModel> CreateForNewProjectAsync(IDemographicProvider demographics, ISimulatorPermissions permissions, IConjointUtilityProvider utilityProvider, string utilitiesfile, string labelsfilewarningmsg, OnlineSimulatorLabelsFileInfo labelsfileinfo = null)
		{
			// Passing no project view model leaves dirty changes unpublished and random data
			// generation off until the instance is used elsewhere.
			DemographicsViewModel vm = new DemographicsViewModel(demographics, permissions, null) { IsNewProject = true, LabelsFileWarningMessage = labelsfilewarningmsg };

			/* Check for matched respondents. */
			if ((await utilityProvider.GetProviderMetaDataAsync()).UtilityType == UtilityType.Individual)
			{
				List<string> respids = (await utilityProvider.GetRespondentIdsAsync(CancellationToken.None)).ToList();
				// Kept as double so the division below is not integer division; e.g. 150 matches
				// of 200 IDs gives 0.75, formatted with P0 as "75%".
				double matchcount = demographics.RespondentIDs.Intersect(respids).Count();
				double matchpercent = matchcount / demographics.RespondentIDs.Count();

				// Removing spaces drops the space some cultures put between the number and the
				// percent sign.
				vm.DemographicRespondentCount = string.Format("Demographic Respondent Report: Of {0} records, {1} match records in utility run '{2}' ({3} matched).",
								demographics.RespondentIDs.Count(), matchcount, utilitiesfile, matchpercent.ToString("P0").Replace(" ", ""));
			}

			/* Build labels from the OnlineSimulatorLabelsFileInfo */
			if (labelsfileinfo != null)
			{
				// Variable types
				if (labelsfileinfo.VariableTypes != null)
				{
					foreach (DemographicVariableViewModel v in vm.Variables)
					{
						// Variables without an entry in the labels file keep the type they were
						// read with.
						if (labelsfileinfo.VariableTypes.ContainsKey(v.Label)) v.Type = labelsfileinfo.VariableTypes[v.Label];
					}
				}

				// Categorical labels
				if (labelsfileinfo.CategoryLabels != null)
				{
					// Runs after every type has been applied, so the labels land on the category
					// lists those types produce; continuous variables are skipped.
					foreach (DemographicVariableViewModel v in vm.Variables.Where(v => v.Type != VariableType.Continuous))
					{
						foreach (var c in v.Categories)
						{
							// ExtractLabel falls back to the raw category value when the labels
							// file has no entry for it.
							c.Label = ExtractLabel(labelsfileinfo.CategoryLabels, v.Label, c.Value);
						}
					}
				}
			}

			return vm;
		}

		/// <summary>
		/// Drops every variable whose IncludeInImport is false from the wrappers, the provider and
		/// the row keys, and then leaves new-project mode.
		/// </summary>
		public void RemoveUnincludedDemographics()
		{
			List<string> removelabels = new List<string>();
			// Walks backward so RemoveAt never shifts an index that has not yet been visited.
			for (int i = Variables.Count() - 1; i >= 0; --i)
			{
				if (!Variables[i].IncludeInImport)
				{
					removelabels.Add(Variables[i].Label);
					DemographicProvider.RemoveVariable(Variables[i].Label);
					Variables.RemoveAt(i);
				}
			}

			// Row keys are removed only after the loop, once all labels to drop are known.
			foreach (var label in removelabels)
				RespondentData.RemoveKey(label);

			IsNewProject = false;
		}

		public void ConnectToProjectVM(ProjectViewModel projectvm)
		{
			// Each dirty change is republished as an application-wide event carrying the IsDirty
			// value.
			DirtyChanged += (sender, e) => SystemEvents.Events.GetEvent<DemographicsChangedEvent>().Publish(e.IsDirty);
		}

		public IDemographicProvider DemographicProvider { get; private set; }

		public ISimulatorPermissions PermissionsManager { get; private set; }

		/// <summary>
		/// False when there is no permissions object; a permissions object that is not a
		/// SimulatorPermissionsManager is treated as client mode, and only client mode can make the
		/// view read-only.
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				bool rv = false;
				if (PermissionsManager != null)
				{
					var clientMode = true;
					if (PermissionsManager is SimulatorPermissionsManager permissionsManager)
					{
						clientMode = permissionsManager.IsClientMode;
					}
					if (clientMode)
						rv = PermissionsManager[SimulatorPermission.ProjectData].Item1 && !PermissionsManager[SimulatorPermission.ProjectData].Item2;
				}
				return rv;
			}
		}

		public bool IsNewProject { get; private set; }

		public int SelectedTabIndex
		{
			get
			{
				return _selectedtabindex;
			}
			set
			{
				_selectedtabindex = value;

				// Besides the index, the names of every property that depends on the active tab
				// are raised, so both views refresh; tab 0 is the respondent view and tab 1 the
				// variable view.
				RaisePropertyChanged("SelectedTabIndex");
				RaisePropertyChanged("ShowRespondentView");
				RaisePropertyChanged("ShowVariableView");
				RaisePropertyChanged(nameof(Variables));
				RaisePropertyChanged(nameof(HasVariables));
				RaisePropertyChanged(nameof(RespondentData));
			}
		}

		public bool ShowRespondentView
		{
			get
			{
				return SelectedTabIndex == 0;
			}
		}

		public bool ShowVariableView
		{
			get
			{
				return SelectedTabIndex == 1;
			}
		}

		public string DemographicRespondentCount { get; private set; }
		public string LabelsFileWarningMessage
		{
			get { return _labelsfilewarningmessage; }
			set
			{
				_labelsfilewarningmessage = value;
				RaisePropertyChanged("LabelsFileWarningMessage");
			}
		}

		#region Respondent Data

		private bool _initializingRespData;
		public DynamicDictionaryCollection RespondentData
		{
			get { return _respdata; }
			private set
			{
				_respdata = value;
				RaisePropertyChanged("RespondentData");
			}
		}

		public string RespondentIDLabel { get; private set; }

		/// <summary>
		/// Holds grid record indices, which DeleteRespondents uses as positions in RespondentData.
		/// </summary>
		public IEnumerable<int> SelectedRespondents { get; private set; }

		public BasicCommand RespondentSelectionChangedCommand { get; private set; }
		private void RespondentSelectionChanged(object parameter)
		{
			// The parameter must be the grid's SelectedItemHolder; anything else makes the cast
			// throw.
			var records = ((DataPresenterBase.SelectedItemHolder)parameter).Records.Cast<Record>();
			SelectedRespondents = records.Select(r => r.Index);
		}

		#endregion

		#region Variable and Variable Data

		public bool HasVariables
		{
			get
			{
				return Variables.Any();
			}
		}

		public int SelectedVariableIndex
		{
			get
			{
				return _selectedvariableindex;
			}
			set
			{
				_selectedvariableindex = value;
				RaisePropertyChanged(nameof(SelectedVariableIndex));
			}
		}

		public bool HasError
		{
			get { return !string.IsNullOrEmpty(Error); }
		}

		/// <summary>
		/// Checks run in a fixed order and the first failure is returned; null means no error,
		/// which makes HasError false.
		/// </summary>
		public string Error
		{
			get
			{
				// Rows without any variables usually point to a file parsed with the wrong
				// separator or number format.
				if (RespondentData != null && RespondentData.Any() && !HasVariables) return "The demographics file does not appear to have any variables.  Please check the formatting or region settings.";
				List<string> varlabels = Variables.Select(v => v.Label).ToList();

				// Do not allow any duplicate labels.
				if (varlabels.Distinct().Count() != varlabels.Count())
				{
					// Reports the first label, in list order, that occurs more than once; e.g.
					// labels Age, Region, Age report 'Age'.
					var lab = varlabels.Where(s => varlabels.Count(c => c == s) > 1).First();
					return "There are multiple demographic variables with the label '" + lab + "'.  Segments and weights are unavailable while errors exist.";
				}

				// Do not allow any blank labels.
				if (varlabels.Any(x => string.IsNullOrEmpty(x))) return "Every demographic variable must have a label.  Segments and weights are unavailable while errors exist.";

				// Do not allow the label 'None'
				if (varlabels.Any(x => x.ToLower() == "none")) return "A demographic variable has the label 'None', which is not allowed.  Segments and weights are unavailable while errors exist.";

				// Checking category labels
				foreach (DemographicVariableViewModel v in Variables.Where(x => x.Type == VariableType.Categorical))
				{
					// If any categories have blank labels
					if (v.Categories.Any(x => string.IsNullOrEmpty(x.Label)))
					{
						return "Demographic variable '" + v.Label + "' has a category with a blank label.  Segments and weights are unavailable while errors exist.";
					}

					// If categories have the same label
					if (v.Categories.Select(x => x.Label).Distinct().Count() != v.Categories.Count())
					{
						var lab = v.Categories.Where(s => v.Categories.Count(c => c.Label == s.Label) > 1).First().Label;
						return "Demographic variable '" + v.Label + "' has categories with the same label '" + lab + "'.  Segments and weights are unavailable while errors exist.";
					}
				}

				return null;
			}
		}

		public BasicCommand ConvertToCategoricalCommand { get; private set; }
		/// <summary>
		/// Continuous and text variables can become categorical; the other conversion checks follow
		/// the same pattern.
		/// </summary>
		private bool CanConvertToCategorical(object parameter)
		{
			DemographicVariableViewModel v = parameter as DemographicVariableViewModel;
			return (v != null && (v.Type == VariableType.Continuous || v.Type == VariableType.TextInput));
		}
		private void ConvertToCategorical(object parameter)
		{
			UIServices.SetBusyState();	// Updating category lists can take a long time in certain cases.

			var vm = (DemographicVariableViewModel)parameter;
			// The provider and the category list are updated by DemographicVariablePropertyChanged
			// when the wrapper reports its Type change; this method only marks the data dirty and
			// refreshes the list binding.
			vm.Type = VariableType.Categorical;
			SetDirty();
			RaisePropertyChanged(nameof(Variables));
		}

		public BasicCommand ConvertToContinuousCommand { get; private set; }
		private bool CanConvertToContinuous(object parameter)
		{
			DemographicVariableViewModel v = parameter as DemographicVariableViewModel;
			return (v != null && (v.Type == VariableType.Categorical || v.Type == VariableType.TextInput));
		}
		private void ConvertToContinuous(object parameter)
		{
			DemographicVariableViewModel vm = (DemographicVariableViewModel)parameter;
			// The check has three outcomes: null stops quietly, false shows a message and leaves
			// the type unchanged, and true converts.
			bool? test = DemographicProvider.CanBeContinuousVariable(vm.Label);
			if (!test.HasValue) return;
			if (!test.Value)
			{
				MessageBox.Show(string.Format("Variable '{0}' cannot be converted to a continuous variable because it contains non-numeric values.", vm.Label), SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}
			vm.Type = VariableType.Continuous;
			SetDirty();
			RaisePropertyChanged(nameof(Variables));
		}

		public BasicCommand ConvertToTextCommand { get; private set; }
		private bool CanConvertToText(object parameter)
		{
			DemographicVariableViewModel v = parameter as DemographicVariableViewModel;
			return (v != null && (v.Type == VariableType.Categorical || v.Type == VariableType.Continuous));
		}
		private void ConvertToText(object parameter)
		{
			DemographicVariableViewModel vm = (DemographicVariableViewModel)parameter;
			vm.Type = VariableType.TextInput;
			SetDirty();
			RaisePropertyChanged(nameof(Variables));
		}

		public BasicCommand ConvertToCategoricalLogicCommand { get; private set; }
		/// <summary>
		/// Only a BooleanContinuous logic variable can be switched to BooleanCategorical, and the
		/// reverse command below does the opposite.
		/// </summary>
		private bool CanConvertToCategoricalLogic(object parameter)
		{
			DemographicVariableViewModel v = parameter as DemographicVariableViewModel;
			return (v != null && v.Type == VariableType.BooleanContinuous);
		}
		private void ConvertToCategoricalLogic(object parameter)
		{
			UIServices.SetBusyState();	// Updating category lists can take a long time in certain cases.

			var vm = (DemographicVariableViewModel)parameter;
			vm.Type = VariableType.BooleanCategorical;
			SetDirty();
			RaisePropertyChanged(nameof(Variables));
		}

		public BasicCommand ConvertToContinuousLogicCommand { get; private set; }
		private bool CanConvertToContinuousLogic(object parameter)
		{
			DemographicVariableViewModel v = parameter as DemographicVariableViewModel;
			return (v != null && v.Type == VariableType.BooleanCategorical);
		}
		private void ConvertToContinuousLogic(object parameter)
		{
			UIServices.SetBusyState();	// Updating category lists can take a long time in certain cases.

			var vm = (DemographicVariableViewModel)parameter;
			vm.Type = VariableType.BooleanContinuous;
			SetDirty();
			RaisePropertyChanged(nameof(Variables));
		}

		public BasicCommand RefreshCategoriesCommand { get; private set; }
		private void RefreshCategories(object parameter)
		{
			UIServices.SetBusyState();	// Updating category lists can take a long time in certain cases.

			var vm = (DemographicVariableViewModel)parameter;
			// Rebuilds the category list from the values the provider currently holds for this
			// variable.
			vm.SetCategories(DemographicProvider.GetCategories(vm.Label), true);
			SetDirty();
			RaisePropertyChanged(nameof(Variables));
		}

		public BasicCommand ImportAdditionalDemographicsCommand { get; private set; }
		private void ImportAdditionalDemographics(object parameter)
		{
			// The parameter must be the owner window, which also owns the file dialog and the
			// progress window.
			Window w = (Window)parameter;
			Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog
			{
				Title = "Select Demographics File",
				DefaultExt = ".csv",
				Filter = SimulatorApp.CSVFileFilter,
			};
			var result = ofd.ShowDialog(w);
			if (result == true)
			{
				UIServices.SetBusyState();	// Reading demographics can take a long time.

				ProgressWindow pw = new ProgressWindow { Owner = w };
				pw.Title = "Read Demographics";
				try
				{
					pw.Show();

					string path = ofd.FileName;
					// The progress window supplies both the progress reporter and the cancellation
					// token for the read.
					var demos = CsvDemographicProvider.Open(path, GlobalApplicationProperties.AppSettings.CurrentCulture, null, pw.Progress, pw.CancellationToken);
					// Cancellation is turned into an exception so the catch below ends the import
					// without a message.
					if (pw.CancellationToken.IsCancellationRequested) throw new OperationCanceledException();
					if (demos.DemographicVariables == null || !demos.DemographicVariables.Any())
						throw new Exception(string.Format("The file '{0}' does not appear to contain demographic variables.  The file may not be formatted correctly, or it may be formatted for a different locale.  Please check the file or the locale settings (using File | Preferences).", path));

					// Add new variables to selected list
					List<string> newvars = demos.GetVariableLabels().ToList().Except(DemographicProvider.GetVariableLabels()).ToList();
					// Blocks DictionaryValueChanged while rows are written, since the provider is
					// updated directly here.
					_initializingRespData = true;
					foreach (var label in newvars)
					{
						var demovar = demos.DemographicVariables.First(v => v.Label == label);
						DemographicVariableViewModel vm = DemographicVariableViewModel.Create(demovar);
						vm.PropertyChanged += DemographicVariablePropertyChanged;
						Variables.Add(vm);
						DemographicProvider.AddVariable(demovar);
						// New columns are added to every row with an empty default value.
						RespondentData.AddKey(label, string.Empty);
					}

					// Fill in extra values
					var currentRespondents = DemographicProvider.RespondentIDs;
					foreach (var id in demos.RespondentIDs)
					{
						Dictionary<string, string> newdata = demos.GetRespondent(id);
						// Existing respondents are merged key by key; e.g. stored {Age:30} and
						// imported {Age:31, Region:N} become {Age:31, Region:N}.
						if (currentRespondents.Contains(id))
						{
							// Add any new values for this respondent
							var existingdata = DemographicProvider.GetRespondent(id);
							foreach (string key in newdata.Keys)
							{
								existingdata[key] = newdata[key];
							}
							DemographicProvider.SetRespondent(id, existingdata);

							// Update the DynamicDictionaryCollection version
							int index = RespondentData.IndexOf(r => (string)(r[RespondentIDLabel]) == id);
							if (index != -1)
							{
								foreach (var k in existingdata.Keys)
									RespondentData[index][k] = existingdata[k];
							}
						}
						else
						{
							// Respondents new to the project get only the values from the imported
							// file.
							DemographicProvider.SetRespondent(id, newdata);
							BindableDynamicDictionary row = new BindableDynamicDictionary();
							row[RespondentIDLabel] = id;
							foreach (var k in newdata.Keys)
								row[k] = newdata[k];
							RespondentData.Add(row);
						}
					}
					DynamicDictionaryCollection tmp = RespondentData;     // Toggling this causes the data to refresh
					RespondentData = null;
					RespondentData = tmp;
					RaisePropertyChanged(nameof(RespondentData));

					// Categorical variables get their categories recomputed, because imported
					// values may add new ones.
					foreach (DemographicVariableViewModel v in Variables.Where(v => v.Type == VariableType.Categorical))
					{
						v.SetCategories(DemographicProvider.GetCategories(v.Label), true);
					}

					RaisePropertyChanged(nameof(Variables));
					RaisePropertyChanged(nameof(HasVariables));
					_initializingRespData = false;

					SetDirty();
				}
				catch (OperationCanceledException)
				{
					// Do nothing
				}
				catch (Exception ex)
				{
					MessageBox.Show(w, ex.Message, SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
				finally
				{
					pw.Hide();
					// Cleared again here so that a failed or cancelled import does not leave grid
					// edits switched off.
					_initializingRespData = false;
				}
			}
		}

		public BasicCommand AddDemographicVariableCommand { get; private set; }
		private void AddDemographicVariable(object parameter)
		{
			UIServices.SetBusyState();	// Add variable can take a long time.

			// The new label is made unique against all current variable labels, starting from
			// 'Variable1'.
			UniqueLabelManager ulm = new UniqueLabelManager();
			ulm.AddRange(Variables.Select(v => v.Label), true);
			string label = ulm.Uniqueify("Variable1", true);
			VariableType t = VariableType.TextInput;
			// A string parameter picks the type; without one the variable is plain text input.
			if (parameter is string) t = ((string)parameter).FromString<VariableType>();
			DemographicVariable v = new DemographicVariable
			{
				Label = label,
				VariableType = t,
			};
			// Categorical and logic variables start with an empty category array.
			if (v.VariableType.IsOneOf(VariableType.Categorical, VariableType.BooleanCategorical, VariableType.BooleanContinuous))
			{
				v.Categories = new DemographicVariable.Category[] { };
			}
			DemographicVariableViewModel vm = DemographicVariableViewModel.Create(v);
			vm.PropertyChanged += DemographicVariablePropertyChanged;
			Variables.Add(vm);
			DemographicProvider.AddVariable(v);
			RaisePropertyChanged(nameof(Variables));
			RaisePropertyChanged(nameof(HasVariables));

			// Only these three types get a column in the rows, matching the filter in
			// NewCollection, so logic variables never appear in the respondent view.
			if (v.VariableType.IsOneOf(VariableType.Categorical, VariableType.Continuous, VariableType.TextInput))
			{
				RespondentData.AddKey(label, string.Empty);
				if (!RespondentData.Any())
					RespondentData.Add(RespondentData.ItemTemplate.Clone());
				DynamicDictionaryCollection tmp = RespondentData;
				// Setting null and then the same collection again raises two change notifications,
				// so the grid rebinds and picks up the changed column set.
				RespondentData = null;
				RespondentData = tmp;
				RaisePropertyChanged(nameof(RespondentData));
			}

			SetDirty();

			// The prompt appears only when a logic variable is added while the respondent view is
			// shown.
			if (v.VariableType.IsOneOf(VariableType.BooleanCategorical, VariableType.BooleanContinuous) && SelectedTabIndex == 0)
			{
				if (MessageBox.Show("Logic variables do not appear in the Respondent view.  Would you like to switch to the Variable view?", "New Variable", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					SelectedTabIndex = 1;
			}
		}
		public string SelectedDemographicVariableInRespView { get; private set; }

		public BasicCommand DeleteDemographicVariableCommand { get; private set; }
		/// <summary>
		/// A call from the variable view is always allowed; from the respondent view a cell must be
		/// selected in a variable column, not the ID column.
		/// </summary>
		private bool CanDeleteDemographicVariable(object parameter)
		{
			if (parameter is DemographicVMAggregator dmg)
			{
				return true;
			}
			return !string.IsNullOrEmpty(SelectedDemographicVariableInRespView) && SelectedDemographicVariableInRespView != RespondentIDLabel;
		}
		private void DeleteDemographicVariable(object parameter)
		{
			UIServices.SetBusyState();	// Deletion can take a long time.
			Window w = null;
			string label = null;
			// Two parameter shapes: the variable view passes an aggregator with the window and the
			// variable, and the respondent view passes only the window and relies on the selected
			// cell.
			if (parameter is DemographicVMAggregator dmg)
			{
				w = dmg.Window;
				label = dmg.VariableVM.Label;
			}
			else
			{
				w = (Window)parameter;
				label = SelectedDemographicVariableInRespView;
			}

			string msg = string.Format("Are you sure you want to remove the variable '{0}'?", label);
			// Answering No cancels; otherwise the variable is removed from the wrappers, the
			// provider and every row.
			if (MessageBox.Show(w, msg, SimulatorApp.MessageBoxTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) return;

			int index = Variables.IndexOf(x => x.Label == label);
			Variables.RemoveAt(index);
			DemographicProvider.RemoveVariable(label);
			RaisePropertyChanged(nameof(Variables));
			RaisePropertyChanged(nameof(HasVariables));

			RespondentData.RemoveKey(label);
			if (!RespondentData.Any())
				RespondentData.Add(RespondentData.ItemTemplate.Clone());    // WPF data grid doesn't really show anything when there are no rows.
			DynamicDictionaryCollection tmp = RespondentData;
			RespondentData = null;
			RespondentData = tmp;
			RaisePropertyChanged(nameof(RespondentData));

			SetDirty();
		}

		public BasicCommand DeleteRespondentsCommand { get; private set; }
		private bool CanDeleteRespondents(object obj)
		{
			return SelectedRespondents != null && SelectedRespondents.Any();
		}
		private void DeleteRespondents(object parameter)
		{
			// Does nothing when no respondents are selected.
			if (SelectedRespondents == null || !SelectedRespondents.Any()) return;

			Window w = (Window)parameter;
			try
			{
				int count = SelectedRespondents.Count();
				if (MessageBox.Show(w, string.Format("Are you sure you want to delete {0} respondent{1}?", count, (count > 1) ? "s" : ""), SimulatorApp.MessageBoxTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) return;
				// Removes from the highest index down; e.g. a selection of 2 and 5 removes 5 and
				// then 2, where ascending order would have shifted the second target to 4.
				foreach (int index in SelectedRespondents.OrderByDescending(x => x))
				{
					// The provider entry is removed only when the row carries an ID key.
					if (RespondentData[index].ContainsKey(RespondentIDLabel)) DemographicProvider.RemoveRespondent(RespondentData[index][RespondentIDLabel] as string);
					RespondentData.RemoveAt(index);
				}
				RaisePropertyChanged(nameof(RespondentData));

				SetDirty();
			}
			catch (Exception ex)
			{
				MessageBox.Show(string.Format("The following error occurred trying to remove respondent(s):\n{0}", ex.Message), SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
		}

		public BasicCommand ClearDataCommand { get; private set; }
		private void ClearData(object parameter)
		{
			UIServices.SetBusyState();	// Clearing data can take a while.

			// Variables are removed back to front; a placeholder row may be added as the last
			// column goes, and the second loop removes every row including it, so RespondentData
			// ends up empty.
			for (int i = Variables.Count - 1; i >= 0; --i)
			{
				string label = Variables[i].Label;
				Variables.RemoveAt(i);
				DemographicProvider.RemoveVariable(label);
				RespondentData.RemoveKey(label);
				if (!RespondentData.Any())
					RespondentData.Add(RespondentData.ItemTemplate.Clone());    // WPF data grid doesn't really show anything when there are no rows.
				SetDirty();
			}
			for (int i = RespondentData.Count - 1; i >= 0; --i)
			{
				if (RespondentData[i].ContainsKey(RespondentIDLabel)) DemographicProvider.RemoveRespondent(RespondentData[i][RespondentIDLabel] as string);
				RespondentData.RemoveAt(i);
			}
			DynamicDictionaryCollection tmp = RespondentData;
			RespondentData = null;
			RespondentData = tmp;
			RaisePropertyChanged(nameof(RespondentData));

			RaisePropertyChanged(nameof(Variables));
			RaisePropertyChanged(nameof(HasVariables));
		}

		public BasicCommand GenerateRandomDataCommand { get; private set; }
		private void GenerateRandomData(object parameter)
		{
			// Does nothing without a project, whose selected utility run supplies the respondent
			// IDs.
			if (_projectViewModel == null) return;

			UIServices.SetBusyState();	// Adding random data can take some time.

			var path = _projectViewModel.SelectedUtilityRun;
			// Task.Run starts the asynchronous call on the thread pool, and GetResult blocks the
			// calling thread until it finishes, rethrowing any failure directly.
			var utilityProvider = Task.Run(async () => await _projectViewModel.Exercise.UtilityManager.GetRunAsync(path)).GetAwaiter().GetResult();
			// Two categorical variables are created, one with 2 categories and one with 3.
			int[] categories = new int[] { 2, 3 };

			IEnumerable<string> respids = Task.Run(async () => await utilityProvider.GetRespondentIdsAsync()).GetAwaiter().GetResult();    // GetRespondentIdsAsync() asynchronous method.

			UniqueLabelManager ulm = new UniqueLabelManager();
			ulm.AddRange(Variables.Select(v => v.Label), true);
			foreach (var ncat in categories)
			{
				string label = ulm.Uniqueify("Variable1", true);
				VariableType t = VariableType.Categorical;
				DemographicVariable v = new DemographicVariable
				{
					Label = label,
					VariableType = t,
				};
				List<DemographicVariable.Category> list = new List<DemographicVariable.Category>();
				for (int i = 0; i < ncat; ++i)
					list.Add(new DemographicVariable.Category { Label = string.Format("Category{0}", i + 1), Value = string.Format("{0}", i + 1) });
				v.Categories = list.ToArray();
				DemographicVariableViewModel vm = DemographicVariableViewModel.Create(v);
				vm.PropertyChanged += DemographicVariablePropertyChanged;
				Variables.Add(vm);
				DemographicProvider.AddVariable(v);
				RaisePropertyChanged(nameof(Variables));
				RaisePropertyChanged(nameof(HasVariables));

				RespondentData.AddKey(label, string.Empty);
				// Seeded with the category count, so for the same respondent order each run
				// produces the same values; Next(ncat) + 1 gives 1 to ncat, e.g. 1, 2 or 3 when
				// ncat is 3, matching the category values.
				var random = new Random(ncat);
				foreach (var id in respids)
				{
					// Respondents already in the provider get the new value merged in; others are
					// created with only this variable.
					if (DemographicProvider.RespondentIDs.Contains(id))
					{
						var existingdata = DemographicProvider.GetRespondent(id);
						existingdata[label] = string.Format("{0}", random.Next(ncat) + 1);
						DemographicProvider.SetRespondent(id, existingdata);

						// Update the DynamicDictionaryCollection version
						int index = RespondentData.IndexOf(r => (string)(r[RespondentIDLabel]) == id);
						if (index != -1)
						{
							foreach (var key in existingdata.Keys)
								RespondentData[index][key] = existingdata[key];
						}
					}
					else
					{
						Dictionary<string, string> data = new Dictionary<string, string>();
						data[label] = string.Format("{0}", random.Next(ncat) + 1);
						DemographicProvider.SetRespondent(id, data);
						BindableDynamicDictionary row = new BindableDynamicDictionary();
						row[RespondentIDLabel] = id;
						foreach (var key in data.Keys)
							row[key] = data[key];
						RespondentData.Add(row);
					}
				}
				DynamicDictionaryCollection tmp = RespondentData;     // Toggling this causes the data to refresh
				RespondentData = null;
				RespondentData = tmp;
				RaisePropertyChanged(nameof(RespondentData));

				SetDirty();
			}

			// The utility provider is disposed only after all variables are filled; an exception
			// before this point skips the dispose.
			if (utilityProvider is IDisposable idisposable) idisposable.Dispose();
		}

		public DemographicVariableViewModel SelectedVariable { get; private set; }
		private Cell _selectedrespdatacell;
		public Cell SelectedRespDataCell
		{
			get { return _selectedrespdatacell; }
			set
			{
				// Acts only when the selected cell changes, and updates the selected variable, the
				// column label and the edit-button visibility together.
				if (_selectedrespdatacell != value)
				{
					_selectedrespdatacell = value;
					if (_selectedrespdatacell != null)
					{
						string label = (string)_selectedrespdatacell.Field.Label;
						// Column 0 is treated as the ID column and gets a temporary text-input
						// wrapper that is not in Variables.
						if (_selectedrespdatacell.Field.Index == 0)
						{
							DemographicVariable dv = DemographicVariable.Create(VariableType.TextInput, label, null);
							SelectedVariable = DemographicVariableViewModel.Create(dv);
						}
						else
						{
							// Other columns are matched to a wrapper by label, giving null if no
							// wrapper has that label.
							SelectedVariable = Variables.Where(v => v.Label == label).FirstOrDefault();
						}
						SelectedDemographicVariableInRespView = (string)_selectedrespdatacell.Field.Label;
					}
					else
					{
						SelectedVariable = null;
						SelectedDemographicVariableInRespView = string.Empty;
					}
					RaisePropertyChanged(nameof(SelectedRespDataCell));
					RaisePropertyChanged(nameof(SelectedVariable));
					RaisePropertyChanged(nameof(SelectedDemographicVariableInRespView));
					RaisePropertyChanged(nameof(EditInVariableViewVisibility));
				}
			}
		}

		public BasicCommand EditInVariableViewCommand { get; private set; }
		private bool CanEditInVariableView(object parameter)
		{
			if (SelectedRespDataCell == null) return false;
			// Enabled only for variable columns, so the temporary ID-column wrapper is never sent
			// to the variable view.
			return (SelectedRespDataCell.Field.Index > 0);
		}
		private void EditInVariableView(object parameter)
		{
			SelectedTabIndex = 1;   // Switch to the Variable view...
			// A wrapper that is not in Variables gives -1, and in that case the view switches tabs
			// without scrolling.
			if (Variables.IndexOf(SelectedVariable) >= 0)
			{
				SelectedVariableIndex = Variables.IndexOf(SelectedVariable); //... and scroll to the variable
			}
		}

		public Visibility EditInVariableViewVisibility
		{
			get
			{
				// Mirrors CanEditInVariableView: the button shows only when a cell in a variable
				// column is selected.
				if (SelectedRespDataCell == null) return Visibility.Collapsed;
				if (SelectedRespDataCell.Field.Index <= 0) return Visibility.Collapsed;
				return Visibility.Visible;
			}
		}

		/// <summary>
		/// Private function returning a label from a dictionary given a key value, returning the input if the dictionary does not contain the key.
		/// </summary>
		/// <param name="dict"></param>
		/// <param name="key"></param>
		/// <param name="s"></param>
		/// <returns></returns>
		private static string ExtractLabel(Dictionary<string, Dictionary<string, string>> dict, string key, string s)
		{
			// E.g. labels {Region: {"1": "North"}} turn Region value "1" into "North", while value
			// "2" or an unknown variable returns the input unchanged.
			if (dict != null && dict.ContainsKey(key))
			{
				if (dict[key].ContainsKey(s))
					return dict[key][s];
			}
			return s;
		}
		#endregion

		#region High-Performance Variable View Methods

		/// <summary>
		/// Keeps the provider and rows in step with edits made to a wrapper; it handles label, type
		/// and category changes and ignores all other properties.
		/// </summary>
		private void DemographicVariablePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			UIServices.SetBusyState();	// Changes to demographic data in the Variable View are fast enough in most cases, but not instantaneous.

			if (e.PropertyName == nameof(DemographicVariableViewModel.Label))
			{
				// Figure out which variable was changed...
				string originallabel = DemographicProvider.GetVariableLabels().Except(Variables.Select(v => v.Label)).FirstOrDefault();

				// Rename it
				if (!string.IsNullOrEmpty(originallabel))
				{
					string newlabel = ((DemographicVariableViewModel)sender).Label;
					DemographicProvider.RenameVariable(originallabel, newlabel);
					foreach (BindableDynamicDictionary row in RespondentData)
						row.ChangeKey(originallabel, newlabel);
					DynamicDictionaryCollection tmp = RespondentData;
					RespondentData = null;
					RespondentData = tmp;
					RaisePropertyChanged(nameof(RespondentData));
					// Renaming can create or resolve duplicate, blank or 'None' labels, so the
					// error text is raised again.
					RaisePropertyChanged("HasError");
					SetDirty();
				}
			}
			else if (e.PropertyName == nameof(DemographicVariableViewModel.Type))
			{
				DemographicVariableViewModel vm = sender as DemographicVariableViewModel;
				string label = vm.Label;
				VariableType t = vm.Type;
				// Handle any type conversion.
				DemographicProvider[label].VariableType = t;
				DemographicProvider[label].Categories = DemographicProvider.GetCategories(label);
				// The flag stops the Categories branch below from writing the same list straight
				// back while the wrapper is updated.
				_preventeventlooping = true;
				vm.SetCategories(DemographicProvider[label].Categories, true);
				_preventeventlooping = false;
				SetDirty();
			}
			else if (e.PropertyName == nameof(DemographicVariableViewModel.Categories))
			{
				if (_preventeventlooping) return;
				DemographicVariableViewModel vm = sender as DemographicVariableViewModel;
				string label = vm.Label;
				// Copies the wrapper's categories into the provider, turning null labels or values
				// into empty strings.
				DemographicProvider[label].Categories = vm.Categories.Select(c => new DemographicVariable.Category() { Label = c.Label ?? string.Empty, Value = c.Value ?? string.Empty }).ToArray();
				SetDirty();
			}
		}

		private DynamicDictionaryCollection NewCollection()
		{
			// The template row holds the ID column first and then one empty column per
			// categorical, continuous or text variable; it serves both as the key filter in the
			// constructor and as the source of placeholder rows.
			DynamicDictionaryCollection dddc = new DynamicDictionaryCollection(null);
			// Subscribing here sends every cell edit in the grid to DictionaryValueChanged.
			dddc.DictionaryValueChanged += DictionaryValueChanged;

			BindableDynamicDictionary tmp = new BindableDynamicDictionary();
			tmp[RespondentIDLabel] = string.Empty;
			foreach (DemographicVariable v in DemographicProvider.DemographicVariables.Where(v => v.VariableType.IsOneOf(VariableType.Categorical, VariableType.Continuous, VariableType.TextInput)))
			{
				tmp[v.Label] = string.Empty;
			}
			dddc.ItemTemplate = tmp;

			return dddc;
		}

		private void DictionaryValueChanged(object sender, DictionaryValueChangedEventArgs e)
		{
			// Ignored during bulk writes, where the provider is updated directly.
			if (_initializingRespData) return;

			if (e.Key == RespondentIDLabel)
			{
				// Changing resp ID.
				DemographicProvider.RenameRespondent(e.OldValue as string, e.NewValue as string);
			}
			else
			{
				// The row needs to contain all keys, but in the right order.
				BindableDynamicDictionary row = sender as BindableDynamicDictionary;
				// Uses the provider's label order so that values pair with keys by position in the
				// Zip below.
				string[] keys = DemographicProvider.GetVariableLabels().ToArray<string>();
				Dictionary<string, object> tmp = (Dictionary<string, object>)row;
				if (tmp.ContainsKey(RespondentIDLabel))
				{
					string id = tmp[RespondentIDLabel] as string;
					string[] values = (tmp.GetValuesAsOrderedArray(keys, false).Select(x => x as string)).ToArray<string>();
					// E.g. keys [Age, Region] and a row {ID:"17", Region:"N", Age:"30"} give
					// {Age:"30", Region:"N"}, which replaces respondent 17's data in the provider.
					Dictionary<string, string> dict = keys.Zip(values, (first, second) => new { first, second }).ToDictionary(k => k.first, v => v.second);
					DemographicProvider.SetRespondent(id, dict);
				}
			}
			SetDirty();
		}

		#endregion

		#region ISupportDirtyEvents implementation
		private event DirtyEventHandler EventDirtyChanged;
		private bool _isdirty;
		private string _labelsfilewarningmessage = string.Empty;
		private int _selectedtabindex;
		private DynamicDictionaryCollection _respdata;
		private int _selectedvariableindex;
		private bool _preventeventlooping;

		public event DirtyEventHandler DirtyChanged
		{
			// A handler already in the invocation list is not added again, so the same delegate is
			// invoked at most once per change.
			add { if (EventDirtyChanged == null || !EventDirtyChanged.GetInvocationList().Contains(value)) EventDirtyChanged += value; }
			remove { EventDirtyChanged -= value; }
		}

		public bool IsDirty
		{
			get
			{
				return _isdirty;
			}
			private set
			{
				_isdirty = value;
				// HasError is raised with each change so the error display is reevaluated after
				// every edit.
				RaisePropertyChanged(nameof(HasError));
			}
		}

		public void SetDirty()
		{
			// The expression is always true, so IsDirty ends true after each call and handlers
			// always receive DirtyEventArgs.Dirty.
			IsDirty = (true || IsDirty); // set to true only if it isn't already true
			EventDirtyChanged?.Invoke(this, (IsDirty) ? DirtyEventArgs.Dirty : DirtyEventArgs.NotDirty);
		}

		public void ClearDirty()
		{
			// The expression is always false, so IsDirty ends false and handlers receive
			// DirtyEventArgs.NotDirty.
			IsDirty = (false && IsDirty);   // set to false only if it is already true
			EventDirtyChanged?.Invoke(this, (IsDirty) ? DirtyEventArgs.Dirty : DirtyEventArgs.NotDirty);
		}
		#endregion
	}
}
