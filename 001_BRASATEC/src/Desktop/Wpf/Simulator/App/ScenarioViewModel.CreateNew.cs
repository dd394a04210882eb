using System;
using System.Collections.ObjectModel;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Data.Demographics.Abstractions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.Data.Segmentation;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// The factory of a new, empty scenario view model, which FromScenario and Clone also start from.
    /// </summary>
    internal partial class ScenarioViewModel : BindableBase
    {
        /// <summary>
        /// A new scenario of the exercise: a new guid as its ID, no options, a row template with one
        /// empty cell per attribute, and the segment and weight menus over the demographics. A change
        /// of the rows, of a cell or of a segment or weight tick marks it dirty.
        /// </summary>
        public static ScenarioViewModel CreateNew(IConjointProject project, IConjointExerciseInfo exercise, IDemographicProvider demographics, ISimulatorPermissions permissions)
        {
            var vm = new ScenarioViewModel
            {
                _project = project,
                Exercise = exercise,
                _demographicProvider = demographics,
                _permissionsManager = permissions,
                // The scenario's number is its place in the list, so the ID is a new guid.
                ID = Guid.NewGuid().ToString(),
            };

            // Each new row of the grid starts from this template: the selection flag, the internal
            // label key and one empty cell per attribute label.
            var template = new BindableDynamicDictionary();
            template["Selected"] = false;
            template["LABEL@INTERNAL"] = string.Empty;
            for (var i = 0; i < vm.AttributeInfo.Count; i++)
            {
                template[vm.AttributeInfo[i].Label] = string.Empty;
            }
            vm.Options.ItemTemplate = template;

            vm.Options.CollectionChanged += (sender, e) => vm.IsDirty = true;
            vm.Options.DictionaryValueChanged += (sender, e) =>
            {
                if (e.OldValue != e.NewValue)
                {
                    vm.IsDirty = true;
                }
            };

            // New scenarios take the segmentation analysis method of the exercise's scenarios.
            vm.SegmentationViewModel = SegmentMenuToolViewModel.Create(demographics);
            vm.SegmentationViewModel.SegmentAnalysisMethod = exercise.GetSegmentationAnalysisMethodFromScenarios();
            foreach (var segmentvariable in vm.SegmentationViewModel.SegmentOptions)
            {
                foreach (var segmentcategory in segmentvariable.SubCategories)
                {
                    segmentcategory.IsDirtyChanged += (sender, e) => vm.IsDirty |= ((SegmentVariableViewModel)sender).IsDirty;
                }

                segmentvariable.IsDirtyChanged += (sender, e) => vm.IsDirty |= ((SegmentVariableViewModel)sender).IsDirty;
            }

            foreach (var weight in vm.SegmentationViewModel.WeightOptions)
            {
                weight.IsDirtyChanged += (sender, e) => vm.IsDirty |= ((CheckBoxOption)sender).IsDirty;
            }

            return vm;
        }
    }
}
