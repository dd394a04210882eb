/*
 * Holds the state of a randomized first choice settings dialog. Create copies a
 * RandomizedFirstChoiceSettings object into bindable properties, turning numbers into
 * culture-formatted strings and attributes into check boxes, and FromViewModel writes them back
 * into a settings object. Each editable setter and each check box change sets IsDirty, which
 * Create clears once loading is done. The save command is built with CanCloseWindowSave as its
 * condition, and that check writes the first problem it finds to ErrorText. Cancel clears IsDirty
 * before closing.
 */
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Data.Conjoint.Attributes.Abstractions;
using BRASATEC.Data.Conjoint.Attributes.Core;
using BRASATEC.Data.Conjoint.Attributes.Core.Extensions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Extensions.Core;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

#nullable disable

namespace BRASATEC.Windows.Simulation.Conjoint
{
    internal class RandomizedFirstChoiceSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Used only in Create, to give each check box the label of its attribute.
        /// </summary>
        private IAttributeTable _attributeInfo;
        /// <summary>
        /// Set once in Create. When true, CanCloseWindowSave refuses before checking any field.
        /// </summary>
        private bool _isreadonly;
        private ObservableCollection<CheckBoxOption> _attributesusecorrelatederror;
        private bool _applyproductvariability;

        private bool _sharerfcsettings = true;
        private bool _showcorrelatederrorwarning = true;
        private bool _autodetermineiterations = true;
        /// <summary>
        /// Numeric settings are held as text so the user can type anything. CanCloseWindowSave
        /// checks the text and FromViewModel converts it.
        /// </summary>
        private string _itersperrespondent = string.Empty;
        private bool _autodetermineattributevarmultiplier = true;
        private string _attributevarmultiplier = string.Empty;
        private string _productvarmultiplier = string.Empty;
        private string _errortext = string.Empty;

        /// <summary>
        /// Instances come from Create, which fills every property from a settings object.
        /// </summary>
        private RandomizedFirstChoiceSettingsViewModel()
        {
            CloseWindowSaveCommand = new BasicCommand(CloseWindowSave, CanCloseWindowSave);
            CloseWindowCancelCommand = new BasicCommand(CloseWindowCancel);
        }

        public static RandomizedFirstChoiceSettingsViewModel Create(
            IAttributeTable attinfo, RandomizedFirstChoiceSettings settings, bool sharesettings, bool showcorrelatederrorwarning, bool isreadonly)
        {
            // The object initializer goes through the property setters, so IsDirty becomes true
            // here and has to be reset at the end of Create.
            var vm = new RandomizedFirstChoiceSettingsViewModel
            {
                _attributeInfo = attinfo,
                AutoDetermineIterations = settings.AutoComputeIterations,
                ItersPerRespondent = settings.IterationsPerRespondent.ToString(),
                AutoDetermineAttributeVarMultiplier = settings.AutoCalibrateAttributeError,
                AttributeVarMultiplier = settings.AttributeErrorMultiplier.NoScientificNotation(GlobalApplicationProperties.AppSettings.CurrentCulture)
            };

            var corrAtts = new ObservableCollection<CheckBoxOption>();
            for (int i = 0; i < vm._attributeInfo.Count; i++)
            {
                // A box starts checked when the settings list is null or contains its index. For
                // three attributes and [0, 2], the first and third boxes are checked; for null,
                // all three are.
                var cbo = new CheckBoxOption(
                    vm._attributeInfo[i].Label,
                    settings.AttributesUsingCorrelatedError == null || settings.AttributesUsingCorrelatedError.Contains(i),
                    -1,
                    true
                    );
                // The collection setter fires only when the whole collection is replaced, so
                // changes to individual boxes reach IsDirty through this handler.
                cbo.IsDirtyChanged += (sender, args) => { vm.IsDirty = true; };
                corrAtts.Add(cbo);
            }
            vm.AttributesUseCorrelatedError = corrAtts;
            vm.ApplyProductVariability = settings.ApplyProductError;
            vm.ProductVarMultiplier = settings.ProductErrorMultiplier.NoScientificNotation(GlobalApplicationProperties.AppSettings.CurrentCulture);
            vm.ShareRFCSettings = sharesettings;
            vm.ShowCorrelatedErrorWarning = showcorrelatederrorwarning;
            vm._isreadonly = isreadonly;
            // Clears the flag set by the setter calls above, so only the user's later edits count
            // as changes.
            vm.IsDirty = false;

            return vm;
        }

        public bool IsDirty { get; private set; }

        public bool ShareRFCSettings
        {
            get => _sharerfcsettings;
            set
            {
                _sharerfcsettings = value;
                IsDirty = true;
                RaisePropertyChanged(nameof(ShareRFCSettings));
            }
        }

        public bool ShowCorrelatedErrorWarning
        {
            get => _showcorrelatederrorwarning;
            set
            {
                _showcorrelatederrorwarning = value;
                IsDirty = true;
                RaisePropertyChanged(nameof(ShowCorrelatedErrorWarning));
            }
        }

        public bool AutoDetermineIterations
        {
            get => _autodetermineiterations;
            set
            {
                _autodetermineiterations = value;
                IsDirty = true;
                RaisePropertyChanged(nameof(AutoDetermineIterations));
            }
        }

        public string ItersPerRespondent
        {
            get => _itersperrespondent;
            set
            {
                _itersperrespondent = value;
                IsDirty = true;
                RaisePropertyChanged(nameof(ItersPerRespondent));
            }
        }

        public bool AutoDetermineAttributeVarMultiplier
        {
            get => _autodetermineattributevarmultiplier;
            set
            {
                _autodetermineattributevarmultiplier = value;
                IsDirty = true;
                RaisePropertyChanged(nameof(AutoDetermineAttributeVarMultiplier));
            }
        }

        public string AttributeVarMultiplier
        {
            get => _attributevarmultiplier;
            set
            {
                _attributevarmultiplier = value;
                IsDirty = true;
                RaisePropertyChanged(nameof(AttributeVarMultiplier));
            }
        }

        public ObservableCollection<CheckBoxOption> AttributesUseCorrelatedError
        {
            get => _attributesusecorrelatederror;
            set
            {
                _attributesusecorrelatederror = value;
                IsDirty = true;
                RaisePropertyChanged(nameof(AttributesUseCorrelatedError));
            }
        }

        public bool ApplyProductVariability
        {
            get => _applyproductvariability;
            set
            {
                _applyproductvariability = value;
                IsDirty = true;
                RaisePropertyChanged(nameof(ApplyProductVariability));
            }
        }

        public string ProductVarMultiplier
        {
            get => _productvarmultiplier;
            set
            {
                _productvarmultiplier = value;
                IsDirty = true;
                RaisePropertyChanged(nameof(ProductVarMultiplier));
            }
        }

        /// <summary>
        /// ErrorText leaves IsDirty alone because validation sets it, not the user.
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

        public BasicCommand CloseWindowSaveCommand { get; }

        /// <summary>
        /// Checks run in order and stop at the first failure; an empty field passes. For example,
        /// "0" or "100001" iterations fail the range check, "abc" fails the integer check, and an
        /// empty value passes and FromViewModel stores it as 0.
        /// </summary>
        private bool CanCloseWindowSave(object parameter)
        {
            if (_isreadonly) { ErrorText = "Settings are read only.  Changes cannot be saved."; return false; };

            if (ItersPerRespondent.IsInteger())
            {
                var iters = Convert.ToInt32(ItersPerRespondent);
                if (iters < 1 || iters > 100000)
                {
                    ErrorText = "'Iterations per respondent' must be between 1 and 100,000.";
                    return false;
                }
            }
            else if (!string.IsNullOrEmpty(ItersPerRespondent))
            {
                ErrorText = "'Iterations per respondent' must be an integer value.";
                return false;
            }

            // Both multipliers are parsed with the application's current culture and accept 0 to
            // 100 inclusive. For example, 100 passes and 100.5 fails.
            if (AttributeVarMultiplier.IsNumber(GlobalApplicationProperties.AppSettings.CurrentCulture))
            {
                var mult = Convert.ToDouble(AttributeVarMultiplier, GlobalApplicationProperties.AppSettings.CurrentCulture);
                if (mult < 0 || mult > 100)
                {
                    ErrorText = "'Variability multiplier value' for attribute variability must be between 0 and 100.";
                    return false;
                }
            }
            else if (!string.IsNullOrEmpty(AttributeVarMultiplier))
            {
                ErrorText = "'Variability multiplier value' for attribute variability must be a decimal value.";
                return false;
            }

            if (ProductVarMultiplier.IsNumber(GlobalApplicationProperties.AppSettings.CurrentCulture))
            {
                var mult = Convert.ToDouble(ProductVarMultiplier, GlobalApplicationProperties.AppSettings.CurrentCulture);
                if (mult < 0 || mult > 100)
                {
                    ErrorText = "'Variability multiplier value' for product variability must be between 0 and 100.";
                    return false;
                }
            }
            else if (!string.IsNullOrEmpty(ProductVarMultiplier))
            {
                ErrorText = "'Variability multiplier value' for product variability must be a decimal value.";
                return false;
            }

            ErrorText = string.Empty;
            return true;
        }

        /// <summary>
        /// IsDirty is left as it is, so the edits still count as changes after the window closes.
        /// </summary>
        private void CloseWindowSave(object parameter)
        {
            BRASATEC.Desktop.Wpf.Application.UIServices.SetBusyState();
            if (parameter is System.Windows.Window window)
            {
                window.Close();
            }
        }

        public BasicCommand CloseWindowCancelCommand { get; }

        private void CloseWindowCancel(object parameter)
        {
            // Clearing the flag before closing makes a cancelled dialog report no changes, even
            // though the properties keep the edited text.
            IsDirty = false;
            if (parameter is System.Windows.Window window)
            {
                window.Close();
            }
        }

        /// <summary>
        /// Copies values without validating them. Blank or whitespace text becomes 0; other text
        /// goes straight to Convert, which throws FormatException if it cannot be parsed.
        /// </summary>
        public void FromViewModel(RandomizedFirstChoiceSettings settings)
        {
            settings.AutoComputeIterations = AutoDetermineIterations;
            settings.IterationsPerRespondent = !string.IsNullOrWhiteSpace(ItersPerRespondent) ? Convert.ToInt32(ItersPerRespondent) : 0;
            settings.AutoCalibrateAttributeError = AutoDetermineAttributeVarMultiplier;
            settings.AttributeErrorMultiplier = !string.IsNullOrWhiteSpace(AttributeVarMultiplier) ? Convert.ToDouble(AttributeVarMultiplier, GlobalApplicationProperties.AppSettings.CurrentCulture) : 0;
            // Stores the positions of checked boxes in ascending order, so checked boxes 1 and 3
            // give [1, 3]. With none checked the array is empty, which Create reads back as all
            // unchecked, whereas null would check every box.
            settings.AttributesUsingCorrelatedError = AttributesUseCorrelatedError.IndicesOf(v => v.IsChecked).OrderBy(x => x).ToArray();
            settings.ApplyProductError = ApplyProductVariability;
            settings.ProductErrorMultiplier = !string.IsNullOrWhiteSpace(ProductVarMultiplier) ? Convert.ToDouble(ProductVarMultiplier, GlobalApplicationProperties.AppSettings.CurrentCulture) : 0;
        }
    }
}
