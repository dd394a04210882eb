/*
 * Imports a utility run from a user-chosen .hbu or .csv file into the current exercise. For .hbu
 * files a provider's attribute table is relabelled from a sibling .val file when its shape
 * matches, or given generic names when that file is absent. It is then checked against the
 * exercise's attributes, and differing level labels or values are offered for replacement through
 * two modal dialogs. For .csv files the user maps columns to an attribute model before a provider
 * is opened. The provider is then added under a unique label and selected, and it is disposed and
 * bound properties are re-raised once the try block is entered.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis;
using BRASATEC.Analysis.Utilities.Providers.Individual.Hbu;
using BRASATEC.Data.Conjoint.Attributes.Core.Extensions;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.Data.CSVUtilities;
using BRASATEC.Extensions.Core;
using BRASATEC.Files.Readers.Conjoint.LegacyVal;
using BRASATEC.Files.Readers.Csv;
using BRASATEC.Application;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	internal partial class ProjectViewModel : BindableBase, IEditableTextLabelValidationInfoProvider
	{
		/// <summary>
		/// Being async void, this returns to its caller at the first await; failures inside the try
		/// are caught below and shown to the user instead of escaping.
		/// </summary>
		private async void ImportFromFile(Window window)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog
			{
				Title = "Select Utility File",
				DefaultExt = ".hbu",
				Filter = SimulatorApp.NewFileFilter
			};
			// ShowDialog returns a nullable bool, so both null and false count as a cancel.
			if (!openFileDialog.ShowDialog(window).GetValueOrDefault())
			{
				return;
			}
			UIServices.SetBusyState();
			string fileName = openFileDialog.FileName;
			// A missing file ends the import silently, before any provider or label work starts.
			if (!File.Exists(fileName))
			{
				return;
			}
			IConjointUtilityProvider utilityFileProvider = null;
			// Seeding the manager with every existing run label lets Uniqueify derive a label from
			// the file name that cannot collide with a run already present.
			UniqueLabelManager uniqueLabelManager = new UniqueLabelManager();
			uniqueLabelManager.AddRange(UtilityRunLabels, true);
			string uniqueRunLabel = uniqueLabelManager.Uniqueify(Path.GetFileNameWithoutExtension(fileName), true);
			try
			{
				// ToLower makes the extension test case-insensitive, so "RUN.HBU" is treated the
				// same as "run.hbu".
				if (fileName.ToLower().EndsWith(".hbu"))
				{
					utilityFileProvider = new LegacyUtilityFileDataProvider(fileName);
					BRASATEC.Data.Conjoint.IAttributeTable model = utilityFileProvider.Model;
					// The companion .val file is looked up in the same folder under the same base
					// name.
					string valFileName = Path.ChangeExtension(fileName, ".val");
					if (File.Exists(valFileName))
					{
						LegacyLevelValuesFileReader legacyLevelValuesFileReader = new LegacyLevelValuesFileReader(valFileName);
						// The .val data is used only if it has one entry per attribute, each entry
						// has as many values as that attribute has levels, and its attribute
						// labels are distinct ignoring case; "Price" and "price" together reject
						// the whole file.
						bool useValFile = model.Count == legacyLevelValuesFileReader.LevelValues.Length;
						if (useValFile)
						{
							for (int i = 0; i < model.Count; i++)
							{
								if (model[i].Count != legacyLevelValuesFileReader.LevelValues[i].Length)
								{
									useValFile = false;
								}
								for (int j = i + 1; j < model.Count; j++)
								{
									if (string.Compare(legacyLevelValuesFileReader.AttributeLabels[i], legacyLevelValuesFileReader.AttributeLabels[j], ignoreCase: true) == 0)
									{
										useValFile = false;
									}
								}
							}
						}
						// When any check fails the .val file is ignored entirely and the labels
						// loaded from the .hbu file stay as they are; only a missing .val file
						// triggers generic naming.
						if (useValFile)
						{
							for (int k = 0; k < model.Count; k++)
							{
								model[k].Label = legacyLevelValuesFileReader.AttributeLabels[k];
								for (int l = 0; l < model[k].Count; l++)
								{
									model[k][l].Value = legacyLevelValuesFileReader.LevelValues[k][l];
								}
							}
						}
					}
					else
					{
						// Names are 1-based, so three attributes become Attribute1, Attribute2 and
						// Attribute3.
						for (int m = 0; m < model.Count; m++)
						{
							model[m].Label = $"Attribute{m + 1}";
						}
					}
					int[] levelLabelsChangedAttributes = null;
					int[] levelValuesChangedAttributes = null;
					// AreCompatible also fills the two arrays with indices of attributes whose
					// level labels or level values differ; an incompatible table ends the import
					// after the dialog, and the finally block still disposes the provider.
					if (!model.AreCompatible(Exercise.AttributeInfo, ref levelLabelsChangedAttributes, ref levelValuesChangedAttributes))
					{
						WindowViewLoadService.ShowWindow(IncompatibleUtilityRunViewModel.Create(Exercise.AttributeInfo, model), isModal: true, window);
						return;
					}
					if (levelLabelsChangedAttributes != null && levelLabelsChangedAttributes.Length != 0)
					{
						List<LevelLabelsAndValuesOverrideViewModel.ValuesViewModel> labelViewModels = new List<LevelLabelsAndValuesOverrideViewModel.ValuesViewModel>();
						foreach (int attributeIndex in levelLabelsChangedAttributes)
						{
							LevelLabelsAndValuesOverrideViewModel.ValuesViewModel valuesViewModel = new LevelLabelsAndValuesOverrideViewModel.ValuesViewModel();
							List<string> currentLabels = Exercise.AttributeInfo[attributeIndex].GetLevelLabels().ToList();
							List<string> importedLabels = model[attributeIndex].GetLevelLabels().ToList();
							List<int> matchingLevels = new List<int>();
							// Levels are paired by position; positions whose labels match are
							// shown gray in the dialog and differing ones black.
							for (int m = 0; m < currentLabels.Count; m++)
							{
								if (currentLabels[m] == importedLabels[m])
								{
									matchingLevels.Add(m);
								}
							}
							Dictionary<string, Brush> currentLabelBrushes = new Dictionary<string, Brush>();
							Dictionary<string, Brush> proposedLabelBrushes = new Dictionary<string, Brush>();
							for (int level = 0; level < currentLabels.Count; level++)
							{
								// Each dictionary is keyed by label, so a repeated label within
								// one attribute makes Add throw; it is rethrown with a readable
								// message that the outer catch shows to the user.
								try
								{
									currentLabelBrushes.Add(currentLabels[level], matchingLevels.Contains(level) ? Brushes.Gray : Brushes.Black);
									proposedLabelBrushes.Add(importedLabels[level], matchingLevels.Contains(level) ? Brushes.Gray : Brushes.Black);
								}
								catch (ArgumentException)
								{
									throw new ArgumentException("An error occurred importing the utilities.  There may be a duplicate level label within the same attribute.");
								}
							}
							valuesViewModel.AttributeLabel = Exercise.AttributeInfo[attributeIndex].Label;
							valuesViewModel.CurrentValues = currentLabelBrushes;
							valuesViewModel.ProposedValues = proposedLabelBrushes;
							valuesViewModel.CurrentValuesHeaderText = "Current Labels";
							valuesViewModel.ProposedValuesHeaderText = "New Labels";
							labelViewModels.Add(valuesViewModel);
						}
						LevelLabelsAndValuesOverrideViewModel labelDialog = LevelLabelsAndValuesOverrideViewModel.Create("Level Label Mismatches", "However, the new level labels from the imported utility run do not match your current level labels.", "Would you like to use the new labels?", "If you apply the new labels, you will need to update your existing scenarios with the new labels.", labelViewModels);
						WindowViewLoadService.ShowWindow(labelDialog, isModal: true, window);
						// Labels are replaced only when the user accepts, and this happens before
						// the value mismatches are examined.
						if (labelDialog.ShouldApply)
						{
							ReplaceLevelLabels(levelLabelsChangedAttributes, model);
						}
					}
					if (levelValuesChangedAttributes != null && levelValuesChangedAttributes.Length != 0)
					{
						List<LevelLabelsAndValuesOverrideViewModel.ValuesViewModel> valueViewModels = new List<LevelLabelsAndValuesOverrideViewModel.ValuesViewModel>();
						foreach (int attributeIndex in levelValuesChangedAttributes)
						{
							LevelLabelsAndValuesOverrideViewModel.ValuesViewModel valuesViewModel = new LevelLabelsAndValuesOverrideViewModel.ValuesViewModel();
							// Values are compared as formatted text in the current culture, so two
							// doubles count as matching whenever they format to the same string.
							List<string> currentValues = Exercise.AttributeInfo[attributeIndex].GetLevelValues(false).Select((double v) => v.NoScientificNotation(GlobalApplicationProperties.AppSettings.CurrentCulture)).ToList();
							List<string> importedValues = model[attributeIndex].GetLevelValues(false).Select((double v) => v.NoScientificNotation(GlobalApplicationProperties.AppSettings.CurrentCulture)).ToList();
							List<int> matchingLevels = new List<int>();
							for (int m = 0; m < currentValues.Count; m++)
							{
								if (currentValues[m] == importedValues[m])
								{
									matchingLevels.Add(m);
								}
							}
							Dictionary<string, Brush> currentValueBrushes = new Dictionary<string, Brush>();
							Dictionary<string, Brush> proposedValueBrushes = new Dictionary<string, Brush>();
							for (int level = 0; level < currentValues.Count; level++)
							{
								// Here Add is not wrapped, so a repeated formatted value within
								// one attribute throws ArgumentException, whose own message
								// reaches the outer catch.
								currentValueBrushes.Add(currentValues[level], matchingLevels.Contains(level) ? Brushes.Gray : Brushes.Black);
								proposedValueBrushes.Add(importedValues[level], matchingLevels.Contains(level) ? Brushes.Gray : Brushes.Black);
							}
							valuesViewModel.AttributeLabel = Exercise.AttributeInfo[attributeIndex].Label;
							valuesViewModel.CurrentValues = currentValueBrushes;
							valuesViewModel.ProposedValues = proposedValueBrushes;
							// The current labels go with the values so each row in the value
							// dialog can be identified.
							valuesViewModel.CurrentLabels = Exercise.AttributeInfo[attributeIndex].GetLevelLabels();
							valuesViewModel.CurrentValuesHeaderText = "Current Values";
							valuesViewModel.ProposedValuesHeaderText = "New Values";
							valueViewModels.Add(valuesViewModel);
						}
						LevelLabelsAndValuesOverrideViewModel valueDialog = LevelLabelsAndValuesOverrideViewModel.Create("Level Value Mismatches", "However, the new level values from the imported utility run do not match your current level values.", "Would you like to use the new values?", "If you apply the new values, you will need to update your existing scenarios with the new values.", valueViewModels);
						WindowViewLoadService.ShowWindow(valueDialog, isModal: true, window);
						if (valueDialog.ShouldApply)
						{
							ReplaceLevelValues(levelValuesChangedAttributes, model);
						}
					}
				}
				else if (fileName.ToLower().EndsWith(".csv"))
				{
					using (CsvFileReader csvFileReader = new CsvFileReader(fileName, hasHeaderRow: false, ApplicationSettings.Locale))
					{
						// The first record is read by hand to decide whether it is a header.
						string[] header = csvFileReader.ReadRecord();
						// The first cell is skipped; if every later cell parses as a number in the
						// locale, the row is data, so names are generated instead, e.g. a
						// three-cell row "7,0.5,-0.2" yields Variable1, Variable2, Variable3.
						if (header.Where((string s, int i) => i > 0).All((string s) => double.TryParse(s, NumberStyles.Number, ApplicationSettings.Locale, out var _)))
						{
							header = Enumerable.Range(1, header.Length).Select((int x) => $"Variable{x}").ToArray();
						}
						CsvAttributeModelWindow csvAttributeModelWindow = new CsvAttributeModelWindow();
						CSVAttributeModelViewModel dataContext = new CSVAttributeModelViewModel(header, delegate
						{
						});
						csvAttributeModelWindow.DataContext = dataContext;
						csvAttributeModelWindow.Owner = window;
						bool? dialogResult = csvAttributeModelWindow.ShowDialog();
						// Only an explicit false cancels; a null dialog result continues with the
						// import.
						if (dialogResult == false)
						{
							return;
						}
						BRASATEC.Data.Conjoint.IAttributeModel attributeModel = dataContext.GetAttributeModel();
						// The CSV path shows the incompatibility dialog and stops, with no label
						// or value override step.
						if (!attributeModel.AreCompatible(Exercise.AttributeInfo))
						{
							WindowViewLoadService.ShowWindow(IncompatibleUtilityRunViewModel.Create(Exercise.AttributeInfo, attributeModel), isModal: true, window);
							return;
						}
						// HasNone tells the provider whether the user marked a None column; the
						// provider opens the file itself by name.
						utilityFileProvider = CSVIndividualUtilityProvider.Open(fileName, ApplicationSettings.Locale, attributeModel, dataContext.HasNone());
					}
				}
				// The run is added, then summaries are refreshed, and only then is the new label
				// selected, so the selection refers to a run that is already listed.
				await Exercise.UtilityManager.AddRunAsync(uniqueRunLabel, utilityFileProvider);
				await UpdateUtilityRunSummariesAsync();
				SelectedUtilityRun = uniqueRunLabel;
				IsDirty = true;
			}
			catch (Exception ex)
			{
				// When no interaction service is set, the error is dropped without any message.
				_userInteraction?.Present(ex.Message, SimulatorApp.MessageBoxTitle, UserInteractionOption.Ok, UserInteractionIcon.None, window);
			}
			finally
			{
				// The provider is disposed on every path through the try, including after it has
				// been added to the run manager.
				if (utilityFileProvider is IDisposable disposable)
				{
					disposable.Dispose();
				}
				// Raising these in finally refreshes bindings even after a failed or cancelled
				// import.
				RaisePropertyChanged("ShowDemographicDataTab");
				RaisePropertyChanged("UtilityRunSummaries");
				RaisePropertyChanged("UtilityRunLabels");
				RaisePropertyChanged("SelectedUtilityRun");
			}
		}
	}
}
