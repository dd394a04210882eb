/*
 * Holds editable copies of randomized-first-choice simulation settings for a dialog, checks them
 * before saving, and copies them back into a settings object. Instances come only from Create,
 * which loads the fields from an RFCSettings value, builds one checkbox per attribute, and then
 * clears IsDirty so that loading does not count as an edit. After that, each setter marks the
 * model dirty when its value actually changes. The save command's CanExecute runs the validation
 * again whenever an observed property changes, and it puts the first problem it finds in
 * ErrorText. FromViewModel writes the values back, and Cancel clears IsDirty before it closes the
 * window.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Data.Conjoint;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Extensions.Core;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// Numeric inputs are kept as text so that any typed value can bind, and invalid values are
    /// caught by CanCloseWindowSave instead of by the binding.
    /// </summary>
    internal class RandomizedFirstChoiceSettingsViewModel : BindableBase
    {
        /// <summary>
        /// Attribute table that supplies one label per correlated-error checkbox; only Create reads
        /// it.
        /// </summary>
        IAttributeTable _attributeInfo;
        /// <summary>
        /// When true, CanCloseWindowSave always returns false, so the save command stays disabled.
        /// </summary>
        bool _isreadonly;
        private ObservableCollection<CheckBoxOption> _attributesusecorrelatederror;
        private bool _applyproductvariability;

        /// <summary>
        /// Set to true by any setter whose value changes and by any checkbox's IsDirtyChanged
        /// event; set back to false at the end of Create and by Cancel.
        /// </summary>
        public bool IsDirty { get; private set; } = false;

        private bool _sharerfcsettings = true;
        public bool ShareRFCSettings
        {
            get => _sharerfcsettings;
            set
            {
                // SetProperty returns true only when the new value differs, so assigning the same
                // value leaves IsDirty unchanged.
                if (SetProperty(ref _sharerfcsettings, value))
                    IsDirty = true;
            }
        }

        private bool _showcorrelatederrorwarning = true;
        public bool ShowCorrelatedErrorWarning
        {
            get => _showcorrelatederrorwarning;
            set
            {
                if (SetProperty(ref _showcorrelatederrorwarning, value))
                    IsDirty = true;
            }
        }

        private bool _autodetermineiterations = true;
        public bool AutoDetermineIterations
        {
            get => _autodetermineiterations;
            set
            {
                if (SetProperty(ref _autodetermineiterations, value))
                    IsDirty = true;
            }
        }

        /// <summary>
        /// Used only when AutoDetermineIterations is false; otherwise FromViewModel ignores this
        /// text.
        /// </summary>
        private string _itersperrespondent = string.Empty;
        public string ItersPerRespondent
        {
            get => _itersperrespondent;
            set
            {
                if (SetProperty(ref _itersperrespondent, value))
                    IsDirty = true;
            }
        }

        private bool _autodetermineattributevarmultiplier = true;
        public bool AutoDetermineAttributeVarMultiplier
        {
            get => _autodetermineattributevarmultiplier;
            set
            {
                if (SetProperty(ref _autodetermineattributevarmultiplier, value))
                    IsDirty = true;
            }
        }

        /// <summary>
        /// Formatted and parsed with the application's current culture, so the decimal separator
        /// follows that culture.
        /// </summary>
        private string _attributevarmultiplier = string.Empty;
        public string AttributeVarMultiplier
        {
            get => _attributevarmultiplier;
            set
            {
                if (SetProperty(ref _attributevarmultiplier, value))
                    IsDirty = true;
            }
        }

        public ObservableCollection<CheckBoxOption> AttributesUseCorrelatedError
        {
            get => _attributesusecorrelatederror;
            set
            {
                // Replacing the whole collection marks the model dirty; ticking a single box goes
                // through the IsDirtyChanged handlers attached in Create.
                if (SetProperty(ref _attributesusecorrelatederror, value))
                    IsDirty = true;
            }
        }

        public bool ApplyProductVariability
        {
            get => _applyproductvariability;
            set
            {
                if (SetProperty(ref _applyproductvariability, value))
                    IsDirty = true;
            }
        }

        private string _productvarmultiplier = string.Empty;
        public string ProductVarMultiplier
        {
            get => _productvarmultiplier;
            set
            {
                if (SetProperty(ref _productvarmultiplier, value))
                    IsDirty = true;
            }
        }

        private string _errortext = string.Empty;
        /// <summary>
        /// Validation output only: it is set directly and never affects IsDirty.
        /// </summary>
        public string ErrorText
        {
            get => _errortext;
            set
            {
                _errortext = value;
                RaisePropertyChanged(nameof(ErrorText));
            }
        }


        
        public DelegateCommand<Window> CloseWindowSaveCommand { get; private set; }

        /// <summary>
        /// Runs the checks in this order: read-only, iterations, attribute multiplier, product
        /// multiplier. The first failure sets ErrorText and returns false. Each evaluation
        /// overwrites ErrorText, so the message always matches the latest check.
        /// </summary>
        private bool CanCloseWindowSave(Window a)
        {
            if (_isreadonly)
            {
                ErrorText = "Settings are read only.  Changes cannot be saved.";
                return false;
            }

            // Checked only when auto mode is off. For example, "0" or "200000" fails the range
            // check, "" gets the missing-value message, and "abc" gets the integer message.
            if (AutoDetermineIterations == false)
            {
                if (ItersPerRespondent.IsInteger())
                {
                    int iter = Convert.ToInt32(ItersPerRespondent);
                    if (iter < 1 || iter > 100000)
                    {
                        ErrorText = "'Iterations per respondent' must be between 1 and 100,000.";
                        return false;
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(ItersPerRespondent))
                    {
                        ErrorText = "'Iterations per respondent' must have a value.";
                        return false;
                    }
                    else
                    {
                        ErrorText = "'Iterations per respondent' must be an integer value.";
                        return false;
                    }
                }
            }
            // Accepts 0 to 100 inclusive. Unlike iterations, empty text passes here, and
            // FromViewModel then stores 0. For example, "150" fails and "2.5" passes.
            if (AutoDetermineAttributeVarMultiplier == false)
            {
                if (AttributeVarMultiplier.IsNumber(GlobalApplicationProperties.AppSettings.CurrentCulture))
                {
                    double val = Convert.ToDouble(AttributeVarMultiplier,GlobalApplicationProperties.AppSettings.CurrentCulture);
                    if (val < 0 || val > 100)
                    {
                        ErrorText = "'Variability multiplier value' for attribute variability must be between 0 and 100.";
                        return false;
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(AttributeVarMultiplier) == false)
                    {
                        ErrorText = "'Variability multiplier value' for attribute variability must be a decimal value.";
                        return false;
                    }
                }
            }

            // Checked only when product variability is on, using the same rules as the attribute
            // multiplier: range 0 to 100, and empty is allowed.
            if (ApplyProductVariability == true)
            {
                if (ProductVarMultiplier.IsNumber(GlobalApplicationProperties.AppSettings.CurrentCulture))
                {
                    double val = Convert.ToDouble(ProductVarMultiplier, GlobalApplicationProperties.AppSettings.CurrentCulture);
                    if (val < 0 || val > 100)
                    {
                        ErrorText = "'Variability multiplier value' for product variability must be between 0 and 100.";
                        return false;
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(ProductVarMultiplier) == false)
                    {
                        ErrorText = "'Variability multiplier value' for product variability must be a decimal value.";
                        return false;
                    }
                }
            }

            // Cleared so that a message from an earlier failed check does not stay visible once
            // every check passes.
            ErrorText = string.Empty;

            return true;
        }

        /// <summary>
        /// Closes the window without copying anything; FromViewModel is the step that writes values
        /// back to settings.
        /// </summary>
        private void CloseWindowSave(Window window)
        {
            UIServices.SetBusyState();
            window.Close();
        }
        
        public DelegateCommand<Window> CloseWindowCancelCommand { get; private set; }
        /// <summary>
        /// Clears IsDirty before closing so that edits made in the dialog read as unchanged.
        /// </summary>
        private void CloseWindowCancel(Window window)
        {
            IsDirty = false;
            window.Close();
        }


        /// <summary>
        /// ObservesProperty makes the save command check CanExecute again when any of these six
        /// properties raises PropertyChanged. ShareRFCSettings, ShowCorrelatedErrorWarning and the
        /// checkboxes are not observed.
        /// </summary>
        private RandomizedFirstChoiceSettingsViewModel()
        {
            CloseWindowSaveCommand = new DelegateCommand<Window>(CloseWindowSave, CanCloseWindowSave);
            CloseWindowCancelCommand = new DelegateCommand<Window>(CloseWindowCancel);

            CloseWindowSaveCommand.ObservesProperty(() => AutoDetermineIterations);
            CloseWindowSaveCommand.ObservesProperty(() => ItersPerRespondent);
            CloseWindowSaveCommand.ObservesProperty(() => AutoDetermineAttributeVarMultiplier);
            CloseWindowSaveCommand.ObservesProperty(() => AttributeVarMultiplier);
            CloseWindowSaveCommand.ObservesProperty(() => ApplyProductVariability);
            CloseWindowSaveCommand.ObservesProperty(() => ProductVarMultiplier);
        }

        /// <summary>
        /// The initializer assigns through the public setters, which mark the model dirty; that is
        /// why IsDirty is reset at the end.
        /// </summary>
        public static RandomizedFirstChoiceSettingsViewModel Create(IAttributeTable attinfo, RandomizedFirstChoiceMethod.RFCSettings settings, bool sharesettings, bool showcorrelatederrorwarning, bool isreadonly)
        {
            var vm = new RandomizedFirstChoiceSettingsViewModel()
            {
                _attributeInfo = attinfo,
                AutoDetermineIterations = settings.AutoComputeIterations,
                ItersPerRespondent = settings.IterationsPerRespondent.ToString(),
                AutoDetermineAttributeVarMultiplier = settings.AutoCalibrateAttributeError,
                AttributeVarMultiplier = settings.AttributeErrorMultiplier.NoScientificNotation(GlobalApplicationProperties.AppSettings.CurrentCulture)
            };

            var attachecklist = new ObservableCollection<CheckBoxOption>();
            // One checkbox per attribute index i. It starts checked when the settings list is
            // null, meaning every attribute, or when the list contains i.
            for (int i = 0; i < vm._attributeInfo.Count; i++)
            {
                var attr = new CheckBoxOption(vm._attributeInfo[i].Label, settings.AttributesUsingCorrelatedError == null || settings.AttributesUsingCorrelatedError.Contains(i));
                // Cleared so that building the checkbox does not count as a change; later toggles
                // raise IsDirtyChanged, and the handler marks the whole view model dirty.
                attr.IsDirty = false;
                attr.IsDirtyChanged += (object sender, EventArgs args) =>
                {
                    vm.IsDirty = true;
                };
                attachecklist.Add(attr);
            }
            vm.AttributesUseCorrelatedError = attachecklist;

            vm.ApplyProductVariability = settings.ApplyProductError;
            vm.ProductVarMultiplier = settings.ProductErrorMultiplier.NoScientificNotation(GlobalApplicationProperties.AppSettings.CurrentCulture);

            vm.ShareRFCSettings = sharesettings;
            vm.ShowCorrelatedErrorWarning = showcorrelatederrorwarning;
            // Assigned to the field directly, so it never touches IsDirty.
            vm._isreadonly = isreadonly;

            // Undoes the IsDirty = true left by the setter assignments above, so a freshly loaded
            // dialog reports no changes.
            vm.IsDirty = false;
            return vm;
        }
        /// <summary>
        /// Assumes CanCloseWindowSave has passed: with auto iterations off, text that is not an
        /// integer makes Convert.ToInt32 throw.
        /// </summary>
        public void FromViewModel(RandomizedFirstChoiceMethod.RFCSettings settings)
        {
            settings.AutoComputeIterations = this.AutoDetermineIterations;
            // In auto mode the stored count is fixed at 500, whatever the text field contains.
            settings.IterationsPerRespondent = this.AutoDetermineIterations ? 500 : Convert.ToInt32(this.ItersPerRespondent);
            settings.AutoCalibrateAttributeError = this.AutoDetermineAttributeVarMultiplier;
            // Stored as 0 when auto calibration is on or the text is blank. For example, auto off
            // with "2.5" stores 2.5, read with the current culture's separator.
            settings.AttributeErrorMultiplier = (this.AutoDetermineAttributeVarMultiplier == false && string.IsNullOrWhiteSpace(this.AttributeVarMultiplier) == false) ? Convert.ToDouble(this.AttributeVarMultiplier, GlobalApplicationProperties.AppSettings.CurrentCulture) : 0;
            // Stores the indices of the checked boxes in ascending order; for example, three boxes
            // with the first and third checked gives [0, 2]. A non-null array is always written,
            // so all boxes checked gives [0, 1, 2], not null.
            settings.AttributesUsingCorrelatedError = this.AttributesUseCorrelatedError.IndicesOf(v => v.IsChecked).OrderBy(x => x).ToArray();
            settings.ApplyProductError = this.ApplyProductVariability;
            // Stored as 0 when product variability is off or the text is blank.
            settings.ProductErrorMultiplier = (this.ApplyProductVariability && string.IsNullOrWhiteSpace(this.ProductVarMultiplier) == false) ? Convert.ToDouble(this.ProductVarMultiplier, GlobalApplicationProperties.AppSettings.CurrentCulture) : 0;
        }
    }
}
