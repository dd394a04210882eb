/*
 * Imports a utility run from a chosen file into the current conjoint exercise. The file is either
 * a legacy .hbu file, with an optional matching .val file of attribute labels and level values, or
 * a CSV file whose columns the user maps to attributes in a dialog. Both branches check the
 * incoming attribute structure against Exercise.AttributeInfo and show an explanation window
 * instead of importing when it does not fit. For .hbu files, labels or values that differ at
 * compatible attributes are shown side by side and can be copied into the exercise. The provider
 * is then registered under a unique run label, the summaries are rebuilt and the new run is
 * selected.
 */
using Microsoft.Win32;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis.Utilities.Providers.Individual.Hbu;
using BRASATEC.Data.Conjoint.Attributes.Abstractions;
using BRASATEC.Data.Conjoint.Attributes.Core.Extensions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.Data.CSVUtilities;
using BRASATEC.Extensions.Core;
using BRASATEC.Files.Readers.Conjoint.LegacyVal;
using BRASATEC.Files.Readers.Csv;
using BRASATEC.Shared.UniqueLabelManager;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;

#nullable disable

namespace BRASATEC.Windows.Simulation.Conjoint
{
    internal partial class ProjectViewModel : BindableBase, IEditableTextLabelValidationInfoProvider
    {
        /// <summary>
        /// Errors raised inside the try block are caught and shown to the user. The finally block
        /// also runs for the returns inside try, but not for the two early returns before it.
        /// </summary>
        private async void ImportUtilityFile(Window window)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Title = "Select Utility File",
                DefaultExt = ".hbu",
                Filter = SimulatorApp.NewFileFilter
            };
            var result = openFileDialog.ShowDialog(window);

            // ShowDialog returns a nullable bool, and both false and null end the import with
            // nothing changed.
            if (!result.GetValueOrDefault())
            {
                return;
            }

            UIServices.SetBusyState();

            string fileName = openFileDialog.FileName;
            if (!File.Exists(fileName))
            {
                return;
            }

            IConjointUtilityProvider utilityProvider = null;
            var uniqueLabelManager = new UniqueLabelManager();
            uniqueLabelManager.AddRange(UtilityRunLabels, true);
            // The run label starts as the file name without its extension. It is adjusted against
            // the labels already in UtilityRunLabels so that it does not collide with an existing
            // run.
            string runLabel = uniqueLabelManager.Uniqueify(Path.GetFileNameWithoutExtension(fileName), true);

            try
            {
                // The extension is compared without regard to case.
                if (fileName.ToLower().EndsWith(".hbu"))
                {
                    utilityProvider = new LegacyUtilityFileDataProvider(fileName);
                    // The attribute model from the .hbu file is edited in place below, so later
                    // comparisons and copies see it after any .val overrides.
                    var utilityFileAttributeInfo = (await utilityProvider.GetConjointMetaDataAsync()).Model;

                    // A .val file with the same base name, such as study.val next to study.hbu,
                    // supplies attribute labels and level values.
                    var legacyValInfo = Path.ChangeExtension(fileName, ".val");
                    if (File.Exists(legacyValInfo))
                    {
                        var levelValuesReader = new LegacyLevelValuesFileReader(legacyValInfo);
                        // The .val data is used only when it has one entry per attribute, each
                        // with as many values as that attribute has levels, and no two attribute
                        // labels are equal ignoring case. For example, labels "Price" and "PRICE"
                        // reject the whole file and leave the .hbu labels and values untouched.
                        var foundLevelValues = utilityFileAttributeInfo.Count == levelValuesReader.LevelValues.Length;
                        if (foundLevelValues)
                        {
                            for (int i = 0; i < utilityFileAttributeInfo.Count; i++)
                            {
                                if (utilityFileAttributeInfo[i].Count != levelValuesReader.LevelValues[i].Length)
                                {
                                    foundLevelValues = false;
                                }
                                for (int j = i + 1; j < utilityFileAttributeInfo.Count; j++)
                                {
                                    if (string.Compare(levelValuesReader.AttributeLabels[i], levelValuesReader.AttributeLabels[j], true) == 0)
                                    {
                                        foundLevelValues = false;
                                    }
                                }
                            }
                        }
                        if (foundLevelValues)
                        {
                            for (int i = 0; i < utilityFileAttributeInfo.Count; i++)
                            {
                                utilityFileAttributeInfo[i].Label = levelValuesReader.AttributeLabels[i];
                                for (int j = 0; j < utilityFileAttributeInfo[i].Count; j++)
                                {
                                    utilityFileAttributeInfo[i][j].Value = levelValuesReader.LevelValues[i][j];
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without a .val file the attributes get positional labels, so three
                        // attributes become "Attribute1", "Attribute2" and "Attribute3".
                        for (int i = 0; i < utilityFileAttributeInfo.Count; i++)
                        {
                            utilityFileAttributeInfo[i].Label = "Attribute" + (i + 1);
                        }
                    }

                    int[] differentLabelAttributes = null;
                    int[] differentValueAttributes = null;
                    // When the structure fits, the two ref arrays come back with the indices of
                    // attributes whose level labels or level values still differ. These indices
                    // drive the two optional override dialogs below.
                    if (!utilityFileAttributeInfo.AreCompatible(Exercise.AttributeInfo, ref differentLabelAttributes, ref differentValueAttributes))
                    {
                        // The explanation window is modal. Returning here still passes through
                        // finally, which disposes the provider.
                        WindowViewLoadService.ShowWindow(IncompatibleUtilityRunViewModel.Create(Exercise.AttributeInfo, utilityFileAttributeInfo), true, window);
                        return;
                    }

                    if (differentLabelAttributes != null && differentLabelAttributes.Length > 0)
                    {
                        var valuesViewModels = new List<LevelLabelsAndValuesOverrideViewModel.ValuesViewModel>();
                        foreach (var attributeindex in differentLabelAttributes)
                        {
                            var viewModel = new LevelLabelsAndValuesOverrideViewModel.ValuesViewModel();
                            var l_existingtxt = Exercise.AttributeInfo[attributeindex].GetLevelLabels().ToList();
                            var l_importedtxt = utilityFileAttributeInfo[attributeindex].GetLevelLabels().ToList();
                            var commonTexts = new List<int>();
                            // Levels are compared by position, so a level counts as common only
                            // when the same label sits at the same index in both lists.
                            for (int l1 = 0; l1 < l_existingtxt.Count; l1++)
                            {
                                if (l_existingtxt[l1] == l_importedtxt[l1])
                                {
                                    commonTexts.Add(l1);
                                }
                            }
                            // Each dictionary maps a level label to the brush used to show it:
                            // gray for levels that match in both lists, black for levels that
                            // differ.
                            var frozenCurrentLabels = new Dictionary<string, Brush>();
                            var frozenProposedLabels = new Dictionary<string, Brush>();
                            for (int l1 = 0; l1 < l_existingtxt.Count; l1++)
                            {
                                try
                                {
                                    frozenCurrentLabels.Add(l_existingtxt[l1], commonTexts.Contains(l1) ? Brushes.Gray : Brushes.Black);
                                    frozenProposedLabels.Add(l_importedtxt[l1], commonTexts.Contains(l1) ? Brushes.Gray : Brushes.Black);
                                }
                                catch (ArgumentException)
                                {
                                    // Dictionary.Add throws on a repeated key, so a label repeated
                                    // within one attribute ends up as this message, which the
                                    // outer catch shows to the user.
                                    throw new ArgumentException("An error occurred importing the utilities.  There may be a duplicate level label within the same attribute.");
                                }
                            }
                            viewModel.AttributeLabel = Exercise.AttributeInfo[attributeindex].Label;
                            viewModel.CurrentValues = frozenCurrentLabels;
                            viewModel.ProposedValues = frozenProposedLabels;
                            viewModel.CurrentValuesHeaderText = "Current Labels";
                            viewModel.ProposedValuesHeaderText = "New Labels";
                            valuesViewModels.Add(viewModel);
                        }
                        var dialog = LevelLabelsAndValuesOverrideViewModel.Create("Level Label Mismatches", "However, the new level labels from the imported utility run do not match your current level labels.", "Would you like to use the new labels?", "If you apply the new labels, you will need to update your existing scenarios with the new labels.", valuesViewModels);
                        WindowViewLoadService.ShowWindow(dialog, true, window);
                        // Labels are copied into the exercise only if the user accepts. Otherwise
                        // the run is still added and the current labels are kept.
                        if (dialog.ShouldApply)
                        {
                            ReplaceLevelLabels(differentLabelAttributes, utilityFileAttributeInfo);
                        }
                    }

                    if (differentValueAttributes != null && differentValueAttributes.Length > 0)
                    {
                        var valuesViewModels = new List<LevelLabelsAndValuesOverrideViewModel.ValuesViewModel>();
                        foreach (var attributeindex in differentValueAttributes)
                        {
                            var viewModel = new LevelLabelsAndValuesOverrideViewModel.ValuesViewModel();
                            // Values are compared as the strings NoScientificNotation produces in
                            // the current culture. Equality and the dictionary keys below
                            // therefore follow that text, not the raw doubles.
                            var l_existingvals = Exercise.AttributeInfo[attributeindex].GetLevelValues(false).Select(v => v.NoScientificNotation(GlobalApplicationProperties.AppSettings.CurrentCulture)).ToList();
                            var l_importedvals = utilityFileAttributeInfo[attributeindex].GetLevelValues(false).Select(v => v.NoScientificNotation(GlobalApplicationProperties.AppSettings.CurrentCulture)).ToList();
                            var commonVals = new List<int>();
                            for (int l1 = 0; l1 < l_existingvals.Count; l1++)
                            {
                                if (l_existingvals[l1] == l_importedvals[l1])
                                {
                                    commonVals.Add(l1);
                                }
                            }
                            var frozenCurrentValues = new Dictionary<string, Brush>();
                            var frozenProposedValues = new Dictionary<string, Brush>();
                            for (int l1 = 0; l1 < l_existingvals.Count; l1++)
                            {
                                frozenCurrentValues.Add(l_existingvals[l1], commonVals.Contains(l1) ? Brushes.Gray : Brushes.Black);
                                frozenProposedValues.Add(l_importedvals[l1], commonVals.Contains(l1) ? Brushes.Gray : Brushes.Black);
                            }
                            viewModel.AttributeLabel = Exercise.AttributeInfo[attributeindex].Label;
                            viewModel.CurrentValues = frozenCurrentValues;
                            viewModel.ProposedValues = frozenProposedValues;
                            viewModel.CurrentLabels = Exercise.AttributeInfo[attributeindex].GetLevelLabels();
                            viewModel.CurrentValuesHeaderText = "Current Values";
                            viewModel.ProposedValuesHeaderText = "New Values";
                            valuesViewModels.Add(viewModel);
                        }
                        var dialog = LevelLabelsAndValuesOverrideViewModel.Create("Level Value Mismatches", "However, the new level values from the imported utility run do not match your current level values.", "Would you like to use the new values?", "If you apply the new values, you will need to update your existing scenarios with the new values.", valuesViewModels);
                        WindowViewLoadService.ShowWindow(dialog, true, window);
                        if (dialog.ShouldApply)
                        {
                            ReplaceLevelValues(differentValueAttributes, utilityFileAttributeInfo);
                        }
                    }
                }
                else if (fileName.ToLower().EndsWith(".csv"))
                {
                    using (var reader = new CsvFileReader(fileName, false, ApplicationSettings.Locale))
                    {
                        var header = reader.ReadRecord();
                        // The first record is treated as data rather than a header when every cell
                        // after the first parses as a number in the application locale. For
                        // example, "ID,1.5,2" yields the names Variable1, Variable2 and Variable3,
                        // one per column.
                        var warning = header.Where((s, i) => i > 0).All(s => double.TryParse(s, NumberStyles.Number, ApplicationSettings.Locale, out _));
                        if (warning)
                        {
                            header = Enumerable.Range(1, header.Length)
                                .Select(x => $"Variable{x}")
                                .ToArray();

                        }
                        var model = new CsvAttributeModelWindow();
                        // The user maps the header columns to attributes in this modal window.
                        var viewModel = new CSVAttributeModelViewModel(header, () => { });
                        model.DataContext = viewModel;
                        model.Owner = window;
                        var response = model.ShowDialog();
                        // Only an explicit false ends the import here; a null result continues.
                        if (response == false)
                        {
                            return;
                        }

                        var attributeInstruction = viewModel.GetAttributeModel();
                        // Unlike the .hbu branch, a CSV mapping has no label or value override
                        // step: it is either imported as mapped or rejected.
                        if (!attributeInstruction.AreCompatible(Exercise.AttributeInfo))
                        {
                            WindowViewLoadService.ShowWindow(IncompatibleUtilityRunViewModel.Create(Exercise.AttributeInfo, attributeInstruction), true, window);
                            return;
                        }

                        // The provider opens the file itself with the user's attribute mapping.
                        // The reader above is used only for the first record.
                        utilityProvider = CSVIndividualUtilityProvider.Open(fileName, ApplicationSettings.Locale, attributeInstruction, viewModel.HasNone());
                    }
                }
                // The run is registered before the summaries are rebuilt so that the refreshed
                // collections contain runLabel.
                await Exercise.UtilityManager.AddRunAsync(runLabel, utilityProvider);

                // We need to refresh the summaries and labels.  This step will also recreate the collections
                // which will cause the currently selected item to be lost. If we attempt to set the selected item
                // and the list does not contain the value, the property will be cleared and a property changed event
                // will be fired for the property. Setting selected item after refreshing the summaries and labels will
                // ensure we are selecting an item that we will find in the refreshed collection.
                await UpdateUtilityRunSummariesAsync();
                SelectedUtilityRun = runLabel;
                // Marks the project as changed so the new run is counted as an unsaved edit.
                IsDirty = true;
            }
            catch (Exception e)
            {
                // When _userInteraction is null, the message is not shown.
                _userInteraction?.Present(e.Message, SimulatorApp.MessageBoxTitle, Desktop.Application.Abstractions.UserInteractionOption.Okay,
                    Desktop.Application.Abstractions.UserInteractionIcon.Error, window);
            }
            finally
            {
                (utilityProvider as IDisposable)?.Dispose();
                // After the provider is disposed, these notifications let bindings reread the run
                // list, summaries and selection, whether the import succeeded, failed or returned
                // inside try.
                RaisePropertyChanged(nameof(ShowDemographicDataTab));
                RaisePropertyChanged(nameof(UtilityRunSummaries));
                RaisePropertyChanged(nameof(UtilityRunLabels));
                RaisePropertyChanged(nameof(SelectedUtilityRun));
            }
        }
    }
}
