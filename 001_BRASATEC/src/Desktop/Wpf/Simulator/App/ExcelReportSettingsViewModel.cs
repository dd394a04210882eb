/*
 * Holds the choices for an Excel report dialog: which scenarios to include, which one is the base
 * case, and whether a summary is added. The public constructor builds one SelectionItem for each
 * key of the scenario-to-item dictionary. It takes the checked state from the saved selection, and
 * the dirty flag and base-case eligibility from the item. Each item's base-case callback clears
 * IsBaseCase on every other item, so at most one item stays marked. Success records whether the
 * save command closed the window, and the IPersistUIStateInfo members round-trip IncludeSummary,
 * the checked labels and the base case through a string dictionary.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Desktop.Wpf.Application;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	using System.Windows;

	internal class ExcelReportSettingsViewModel : BindableBase, IPersistUIStateInfo
	{
		/// <summary>
		/// One row of the scenario list. The callback passed in comes from the parent view model
		/// and lets a row change its sibling rows.
		/// </summary>
		public class SelectionItem : BindableBase
		{
			private readonly Action<SelectionItem> _isBaseCaseAction;

			private bool _canBeBaseCase;
			private bool _isBaseCase;
			private bool _isdirty;
			/// <summary>
			/// Rows start included, and the parent's constructor changes this only for labels found
			/// in the saved selection.
			/// </summary>
			private bool _isChecked = true;

			public SelectionItem(string label, Action<SelectionItem> isBaseCaseAction)
			{
				Label = label;
				_isBaseCaseAction = isBaseCaseAction;
			}

			public string Label { get; }


			public bool IsChecked
			{
				get => _isChecked;

				set => SetProperty(ref _isChecked, value);
			}

			public bool CanBeBaseCase
			{
				get => _canBeBaseCase;
				set => SetProperty(ref _canBeBaseCase, value);
			}

			public bool IsBaseCase
			{
				get => _isBaseCase;

				// Setting false is stored too; only taking the base case runs the callback, which
				// clears the other items.
				set
				{
					if (SetProperty(ref _isBaseCase, value) && value)
					{
						_isBaseCaseAction?.Invoke(this);
					}
				}
			}

			public bool IsDirty
			{
				get => _isdirty;

				set => SetProperty(ref _isdirty, value);
			}
		}

		private bool _includeSummary = true;
		/// <summary>
		/// Holds every scenario row, checked or not; IsChecked marks whether a row is included.
		/// </summary>
		private ObservableCollection<SelectionItem> _selectedScenarios = new ObservableCollection<SelectionItem>();
		private string _errorText = string.Empty;

		public bool IncludeSummary
		{
			get => _includeSummary;
			set => SetProperty(ref _includeSummary, value);
		}


		public ObservableCollection<SelectionItem> SelectedScenarios
		{
			get => _selectedScenarios;
			private set => SetProperty(ref _selectedScenarios, value);
		}

		public string ErrorText
		{
			get => _errorText;
			private set => SetProperty(ref _errorText, value);
		}

		/// <summary>
		/// Stays false unless the save command ran, so cancelling or closing the window another way
		/// reads as not saved.
		/// </summary>
		public bool Success { get; private set; }

		/// <summary>
		/// Wires both commands. The public constructor chains here, so the commands exist before
		/// any rows are added.
		/// </summary>
		private ExcelReportSettingsViewModel()
		{
			CloseWindowSaveCommand = new DelegateCommand<Window>(CloseWindowSaveExecute, CloseWindowSaveCanExecute);
			CloseWindowCancelCommand = new DelegateCommand<Window>(CloseWindowCancelExecute);
		}

		public ExcelReportSettingsViewModel(Dictionary<string, bool> selectedScenarios, Dictionary<string, ProjectViewModel.ExcelReportSettingsViewItem> scenarioToExcelReportSettingsViewItem)
			: this()
		{
			// Rows follow the key order of the second dictionary. Labels that appear only in
			// selectedScenarios get no row.
			foreach (var label in scenarioToExcelReportSettingsViewItem.Keys)
			{
				var selectionItem = new SelectionItem(label,
					sender =>
					{
						foreach (var scenario in SelectedScenarios)
						{
							if (scenario != sender)
							{
								scenario.IsBaseCase = false;
							}
						}
					});

				if (selectedScenarios.ContainsKey(label))
				{
					selectionItem.IsChecked = selectedScenarios[label];
				}

				if (scenarioToExcelReportSettingsViewItem.ContainsKey(label))
				{
					selectionItem.IsDirty = scenarioToExcelReportSettingsViewItem[label].IsDirty;
					// Only results whose ResultType is exactly "Simulation" may be picked as the
					// base case; the == comparison is ordinal and case-sensitive.
					selectionItem.CanBeBaseCase = (scenarioToExcelReportSettingsViewItem[label].Result.ResultType == "Simulation");
				}

				_selectedScenarios.Add(selectionItem);
			}
		}

		public DelegateCommand<Window> CloseWindowSaveCommand { get; private set; }

		/// <summary>
		/// Sets ErrorText as a side effect, so the dialog's message changes whenever the command's
		/// availability is queried. For example, if every row is unchecked the first rule fails. If
		/// one row is checked but an unchecked row is marked as base case, the second rule fails.
		/// </summary>
		private bool CloseWindowSaveCanExecute(Window window)
		{
			if (SelectedScenarios.All(x => !x.IsChecked))
			{
				ErrorText = "At least one scenario must be included in the report.";
				return false;
			}

			if (SelectedScenarios.Any(x => !x.IsChecked && x.IsBaseCase))
			{
				ErrorText = "A scenario must be included before it can be used as a base case.";
				return false;
			}

			ErrorText = string.Empty;
			return SelectedScenarios.Any(x => x.IsChecked);
		}

		private void CloseWindowSaveExecute(Window window)
		{
			UIServices.SetBusyState();
			Success = true;
			window?.Close();
		}

		public DelegateCommand<Window> CloseWindowCancelCommand { get; private set; }

		private void CloseWindowCancelExecute(Window window)
		{
			Success = false;
			window?.Close();
		}

		/// <summary>
		/// Returns the checked labels in row order. The setter unchecks every row whose label is
		/// missing from the given sequence, so it replaces the selection instead of adding to it.
		/// </summary>
		private IEnumerable<string> SelectedScenarioLabels
		{
			get => _selectedScenarios?.Where(x => x.IsChecked).Select(x => x.Label) ?? Array.Empty<string>();
			set
			{
				foreach (var scenario in _selectedScenarios)
				{
					scenario.IsChecked = value.Contains(scenario.Label);
				}
			}
		}

		/// <summary>
		/// Label of the first row marked as base case, or null if there is none. The setter ignores
		/// null or whitespace, and a label that matches no row changes nothing. A match runs the
		/// row's callback, which clears the mark on the other rows.
		/// </summary>
		private string BaseCase
		{
			get => _selectedScenarios?.Where(x => x.IsBaseCase).Select(x => x.Label).FirstOrDefault();
			set
			{
				if (!string.IsNullOrWhiteSpace(value))
				{
					foreach (var scenario in _selectedScenarios)
					{
						if (value == scenario.Label)
						{
							scenario.IsBaseCase = true;
						}
					}
				}
			}
		}

		void IPersistUIStateInfo.LoadStateInfo(IDictionary<string, string> stateInfoStore, params string[] breadCrumbs)
		{
			if (breadCrumbs != null && breadCrumbs.Any())
			{
				// Crumbs "Project" and "Report" give keys such as
				// "Project.Report.ExcelReportSettingsViewModel.IncludeSummary". With no crumbs,
				// nothing is loaded; the same holds for saving.
				var basePersistRootString = $"{string.Join(".", breadCrumbs)}.ExcelReportSettingsViewModel";

				var includeSummaryKey = $"{basePersistRootString}.IncludeSummary";
				if (stateInfoStore.ContainsKey(includeSummaryKey))
				{
					// Convert.ToBoolean accepts only "True" or "False", ignoring case, and throws
					// FormatException on any other stored text.
					IncludeSummary = Convert.ToBoolean(stateInfoStore[includeSummaryKey], CultureInfo.InvariantCulture);
				}


				var selectedScenariosKey = $"{basePersistRootString}.SelectedScenarioLabels";
				if (stateInfoStore.ContainsKey(selectedScenariosKey))
				{
					// Splits on the same newline that SaveStateInfo joins with. An empty stored
					// string yields one empty label, which unchecks every row whose label is not
					// empty.
					SelectedScenarioLabels = stateInfoStore[selectedScenariosKey].Split('\n');
				}

				var baseCaseKey = $"{basePersistRootString}.BaseCase";
				if (stateInfoStore.ContainsKey(baseCaseKey))
				{
					// Applied after the checked labels are restored. An empty stored value leaves
					// the current marks as they are.
					BaseCase = stateInfoStore[baseCaseKey];
				}
			}
		}

		void IPersistUIStateInfo.SaveStateInfo(IDictionary<string, string> stateInfoStore, params string[] breadCrumbs)
		{
			if (breadCrumbs != null && breadCrumbs.Any())
			{
				var basePersistRootString = string.Join(".", breadCrumbs) + ".ExcelReportSettingsViewModel";

				var includeSummaryKey = $"{basePersistRootString}.IncludeSummary";
				stateInfoStore[includeSummaryKey] = IncludeSummary.ToString(CultureInfo.InvariantCulture);

				var selectedScenariosKey = $"{basePersistRootString}.SelectedScenarioLabels";
				stateInfoStore[selectedScenariosKey] = string.Join("\n", SelectedScenarioLabels);

				var baseCaseKey = $"{basePersistRootString}.BaseCase";
				// A missing base case is stored as an empty string, which the loader's whitespace
				// check then skips.
				stateInfoStore[baseCaseKey] = BaseCase ?? string.Empty;
			}
		}
	}
}
