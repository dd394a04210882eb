/*
 * Opens modal windows for the current exercise: editors for pricing and for prohibitions, and a
 * utility report. Each runs inside a try block, so any exception appears to the user as an error
 * dialog instead of propagating. Both editors follow the same path. They work out a read-only flag
 * from the permissions, build a view model from Exercise and show it modally. If the view model
 * reports changes, they write them back to Exercise, mark the project and every scenario dirty,
 * and raise a change notification for Scenarios. The pricing editor first checks for price
 * attributes and may offer the attribute window instead.
 */
namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    using Prism.Commands;
    using Prism.Mvvm;
    using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
    using BRASATEC.Analysis.Simulation.Conjoint;
    using BRASATEC.Analysis.Simulation.Conjoint.Core;
    using BRASATEC.Data.Conjoint;
    using BRASATEC.Desktop.Application.Abstractions;
    using BRASATEC.Application;
    using BRASATEC.Desktop.Wpf.Application;
    using BRASATEC.Analysis.Simulation;

    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;

    internal partial class ProjectViewModel : BindableBase, IEditableTextLabelValidationInfoProvider
    {
        #region Methods

        private void ShowPricingInfo(Window window)
        {
            try
            {
                // OR-accumulation means one price attribute anywhere is enough; an empty attribute
                // list leaves this false.
                bool hasPriceAttributes = false;
                for (int i = 0; i < Exercise.AttributeInfo.Count; i++)
                {
                    hasPriceAttributes |= Exercise.AttributeInfo[i].IsPrice;
                }
                if (!hasPriceAttributes)
                {
                    string message = "Currently there are no attributes designated as price attributes, " +
                                     "which are needed for configuring revenues.  Would you like to open the " +
                                     "Attribute Information window to select price attributes?";

                    // With no interaction service the response is null, which is not Yes, so
                    // execution falls through and the pricing window opens anyway, just as it does
                    // after a No.
                    UserInteractionResult? response = _userInteraction?.Present(message, "Costs & Revenues",
                                                                                             UserInteractionOption.YesNo,
                                                                                             UserInteractionIcon.Question);
                    if (response == UserInteractionResult.Yes)
                    {
                        ShowAttributeInfo(window);
                        // Returning here means the pricing window is not opened after the
                        // attribute window; the user has to invoke pricing again.
                        return;
                    }
                }
                PricingInfoViewModel viewModel;
                bool isReadOnly = false;
                // Without a permissions manager the editor is always editable.
                if (PermissionsManager != null)
                {
                    // Any manager that is not a SimulatorPermissionsManager is treated as client
                    // mode; a SimulatorPermissionsManager applies the permission only when
                    // IsClientMode is true.
                    bool useClientPermissions = true;
                    if (PermissionsManager is SimulatorPermissionsManager sPermissionsManager)
                    {
                        useClientPermissions = sPermissionsManager.IsClientMode;
                    }
                    if (useClientPermissions)
                    {
                        // Read-only only when the first flag is set and the second cleared: (true,
                        // false) gives read-only, while (true, true) or (false, either) stays
                        // editable.
                        isReadOnly = PermissionsManager[SimulatorPermission.PricingInfo].Item1 &&
                            !PermissionsManager[SimulatorPermission.PricingInfo].Item2;
                    }
                }
                viewModel = PricingInfoViewModel.Create(Exercise, GlobalApplicationProperties.AppSettings.CurrentCulture, isReadOnly);

                // The window is shown modally, so the dirty check below runs only after it closes.
                WindowViewLoadService.ShowWindow(viewModel, true, window, Project.AdditionalSettings, SelectedExerciseLabel);
                if (viewModel.IsDirty)
                {
                    // Edits reach the exercise only through this copy into Exercise.PricingInfo; a
                    // clean view model leaves the model untouched.
                    PricingInfo.CopyInfo(viewModel.ToModel(), Exercise.PricingInfo);
                    // The |= form never clears a dirty flag that was already set.
                    IsDirty |= viewModel.IsDirty;
                    foreach (ScenarioViewModel svm in Scenarios)
                    {
                        svm.IsDirty |= viewModel.IsDirty;
                    }
                    // Lets bindings on Scenarios re-read the list after the per-scenario dirty
                    // flags change.
                    RaisePropertyChanged(nameof(Scenarios));
                }
            }
            catch (Exception ex)
            {
                _userInteraction?.Present(ex.Message, "Error", UserInteractionOption.Ok, UserInteractionIcon.Error);
            }
        }


        /// <summary>
        /// Assigned only within this class, because the setter is private.
        /// </summary>
        public DelegateCommand<Window> ShowProhibitionInfoCommand
        {
            get;
            private set;
        }

        private void ShowProhibitionInfo(Window window)
        {
            try
            {
                bool isReadOnly = false;
                if (PermissionsManager != null)
                {
                    bool useClientPermissions = true;
                    if (PermissionsManager is SimulatorPermissionsManager sPermissionsManager)
                    {
                        useClientPermissions = sPermissionsManager.IsClientMode;
                    }
                    if (useClientPermissions)
                    {
                        isReadOnly = PermissionsManager[SimulatorPermission.Prohibitions].Item1 &&
                            !PermissionsManager[SimulatorPermission.Prohibitions].Item2;
                    }
                }
                // Same permission logic as pricing, but keyed on the Prohibitions permission.
                DesignConstraintsViewModel viewModel = DesignConstraintsViewModel.Create(Exercise, isReadOnly);
                WindowViewLoadService.ShowWindow(viewModel, true, window, Project.AdditionalSettings, SelectedExerciseLabel);
                if (viewModel.IsDirty)
                {
                    // The view model writes its edits directly into Exercise.DesignConstraintInfo.
                    viewModel.ToModel(Exercise.DesignConstraintInfo);
                    IsDirty |= viewModel.IsDirty;
                    foreach (ScenarioViewModel svm in Scenarios)
                    {
                        svm.IsDirty |= viewModel.IsDirty;
                    }
                    RaisePropertyChanged(nameof(Scenarios));
                }
            }
            catch (Exception ex)
            {
                _userInteraction?.Present(ex.Message, "Error", UserInteractionOption.Ok, UserInteractionIcon.Error);
            }
        }

        public DelegateCommand<Window> UtilityReportCommand
        {
            get;
            private set;
        }

        private void UtilityReport(Window window)
        {
            try
            {
                // The permissions manager is passed through to the report view model; nothing is
                // read back afterwards, so the report never marks anything dirty.
                ConjointUtilityReportViewModel viewModel = ConjointUtilityReportViewModel.Create(Exercise, DemographicProvider, SelectedUtilityRun,
                                                                                                PermissionsManager);

                // Unlike the editors, no project settings or exercise label are passed to the
                // window service.
                WindowViewLoadService.ShowWindow(viewModel, true, window);
            }
            catch (Exception ex)
            {
                _userInteraction?.Present(ex.Message, "Error", UserInteractionOption.Ok, UserInteractionIcon.Error);
            }
        }

        /// <summary>
        /// Takes a simulation run description as its parameter, not a window.
        /// </summary>
        public DelegateCommand<ScenarioViewModel.SimulationRunInfo> ExcelReportCommand
        {
            get;
            private set;
        }

        #endregion Methods
    }
}
