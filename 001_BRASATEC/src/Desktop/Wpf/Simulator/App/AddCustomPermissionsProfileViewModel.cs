/*
 * Backs a dialog that asks for a name for a new custom permissions profile. Create copies the
 * existing labels into a UniqueLabelManager and seeds ProfileName from it. The save command is
 * re-queried whenever ProfileName changes, and its CanExecute check writes ErrorText as a side
 * effect. Saving asks for confirmation only when the name matches an existing label, and
 * cancelling clears Success.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Application;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal class AddCustomPermissionsProfileViewModel : BindableBase
    {

        private UniqueLabelManager _labelManager;
        private string[] _profileLabels;
        /// <summary>
        /// Starts true and only CloseWindowCancel sets it false, so a caller reading it after the
        /// dialog closes sees true unless cancel ran.
        /// </summary>
        public bool Success { get; private set; } = true;
        
        /// <summary>
        /// Private so instances come from Create, which fills the label manager before ProfileName
        /// is first set.
        /// </summary>
        private AddCustomPermissionsProfileViewModel()
        {
            CloseWindowSaveCommand = new DelegateCommand<Window>(CloseWindowSave, CanCloseWindowSave)
                .ObservesProperty(() => ProfileName);
            CloseWindowCancelCommand = new DelegateCommand<Window>(CloseWindowCancel);
        }

        public static AddCustomPermissionsProfileViewModel Create(IEnumerable<string> profileLabels)
        {
            // Copies the labels into an array once, so later changes to the caller's sequence do
            // not affect this dialog.
            var vm = new AddCustomPermissionsProfileViewModel(){_profileLabels = profileLabels.ToArray()};
            vm._labelManager = new UniqueLabelManager();
            //These labels shouldn't be modified, so override and add them to the manager
            vm._labelManager.AddRange(vm._profileLabels,true);
            vm.ProfileName = vm._labelManager.Uniqueify("CustomProfile");
            return vm;
        } 
        
        private string _profileName = null;

        public string ProfileName
        {
            get => _profileName;
            set => SetProperty(ref _profileName, value);
        }

        private string _errortext = string.Empty;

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
        /// The whitespace check must come first, since ToLower would throw on a null name; after
        /// trimming and lowercasing, " Expert " matches "expert" and is rejected as reserved.
        /// </summary>
        private bool CanCloseWindowSave(Window a)
        {
            if (string.IsNullOrWhiteSpace(ProfileName))
            {
                ErrorText = "Profile label cannot be blank";
                return false;
            }

            if (ProfileName.ToLower().Trim()=="basic" || ProfileName.ToLower().Trim()=="custom" ||
                ProfileName.ToLower().Trim()=="expert")
            {
                ErrorText = "Chosen name is reserved";
                return false;
            }

            ErrorText = string.Empty;
            return true;
        }

        private void CloseWindowSave(Window window)
        {
            // A name that clashes with an existing label is allowed only after the user confirms
            // overwriting; answering No keeps the dialog open.
            if (!_labelManager.IsUnique(ProfileName))
            {
                if (MessageBox.Show("This profile already exists, do you want to overwrite it?",
                        "Profile Already Exists", MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                    MessageBoxResult.No)
                    return;
            }

            window?.Close();
        }

        public DelegateCommand<Window> CloseWindowCancelCommand { get; private set; }

        private void CloseWindowCancel(Window window)
        {
            Success = false;
            window?.Close();
        }
    }
}
