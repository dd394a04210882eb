/*
 * Backs a dialog for naming a new custom permissions profile. Create snapshots the existing
 * profile labels, registers them with a UniqueLabelManager and asks it for a default name derived
 * from "CustomProfile". The save command's CanExecute check rejects blank and reserved names and
 * writes the reason to ErrorText. Saving asks before overwriting a label the manager does not
 * report as unique, then closes the window passed as the command parameter. Success starts true
 * and only the cancel path clears it, so the caller can read it after the window closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Shared.UniqueLabelManager;
using System.Windows;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    internal class AddCustomPermissionsProfileViewModel : ViewModelBase
    {
        public bool Success { get; private set; } = true;

        private string _errortext = string.Empty;

        private UniqueLabelManager _labelManager;
        private string[] _profileLabels;

        private AddCustomPermissionsProfileViewModel()
        {
            CloseWindowSaveCommand = new BasicCommand(CloseWindowSave, CanCloseWindowSave);
            CloseWindowCancelCommand = new BasicCommand(CloseWindowCancel);
        }

        /// <summary>
        /// The constructor is private, so this factory is the only way to build the view model. The
        /// labels are turned into an array once, so the manager and the stored array are filled
        /// from the same snapshot.
        /// </summary>
        public static AddCustomPermissionsProfileViewModel Create(IEnumerable<string> profileLabels)
        {
            var result = new AddCustomPermissionsProfileViewModel
            {
                _profileLabels = profileLabels.ToArray(),
                _labelManager = new UniqueLabelManager()
            };
            result._labelManager.AddRange(result._profileLabels);
            result.ProfileName = result._labelManager.Uniqueify("CustomProfile");

            return result;
        }

        #region General 
        public string ProfileName { get; set; }

        public string ErrorText
        {
            get { return _errortext; }
            set
            {
                _errortext = value;
                RaisePropertyChanged("ErrorText");
            }
        }
        #endregion

        #region Command buttons
        public BasicCommand CloseWindowSaveCommand { get; private set; }

        private bool CanCloseWindowSave(object parameter)
        {
            // The comparison ignores case and surrounding spaces, so " Basic " becomes "basic" and
            // is refused as reserved.
            if (ProfileName.ToLower().Trim() == "basic" || ProfileName.ToLower().Trim() == "custom" ||
                ProfileName.ToLower().Trim() == "expert")
            {
                ErrorText = "Chosen name is reserved";
                return false;
            }

            if (string.IsNullOrWhiteSpace(ProfileName))
            {
                ErrorText = "Profile label cannot be blank";
                return false;
            }

            ErrorText = string.Empty;

            return true;
        }

        private void CloseWindowSave(object parameter)
        {
            // Answering No returns before closing, so the window stays open for a different name.
            // Answering Yes falls through and closes the window with Success still true.
            if (!_labelManager.IsUnique(ProfileName))
            {
                if (System.Windows.MessageBox.Show("This profile already exists, do you want to overwrite it?", "Profile Already Exists",
                                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }
            }

            var window = parameter as System.Windows.Window;

            if (window != null)
            {
                window.Close();
            }
        }

        public BasicCommand CloseWindowCancelCommand { get; private set; }

        private void CloseWindowCancel(object parameter)
        {
            Success = false;

            var window = parameter as System.Windows.Window;

            if (window != null)
            {
                window.Close();
            }
        }
        #endregion
    }
}
