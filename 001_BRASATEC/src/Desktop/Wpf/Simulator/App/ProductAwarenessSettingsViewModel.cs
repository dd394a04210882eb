namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Microsoft.Win32;
    using Prism.Commands;
    using Prism.Mvvm;
    using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
    using BRASATEC.Analysis.Simulation.Conjoint;
    using BRASATEC.Desktop.Wpf.Application;
    using BRASATEC.Extensions.Core;
    using BRASATEC.Shared.Serialization.Binary;
    using BRASATEC;
    using BRASATEC.Application;

    /// <summary>
    /// Edits which products each respondent knows about, one row per respondent, with one boolean
    /// column per scenario option keyed by the option's internal label.
    /// </summary>
    class ProductAwarenessSettingsViewModel : BindableBase
    {
        #region Constants

        public const string RespondentIDColumnLabel = "Respondent ID";

        //columns inserted for optional parameters
        public const string StoreLabel = "Store (Region) Name";
        public const string AggregateVisitProbability = "Aggregate Visit Probability";

        #endregion

        #region Private Fields

        private ScenarioViewModel _scenariovm;
        private IConjointExerciseInfo _exercise;

        private UniqueLabelManager _labelmanager;

        //readonly
        private bool _isreadonly;

        #endregion

        #region Public Properties

        //RespondentProductAwareness settings
        public DynamicDictionaryCollection RespondentProductAwarenesses
        {
            get
            {
                // Each assignment of a new collection attaches fresh dirty-tracking handlers;
                // handlers on a replaced collection stay attached to it.
                return _respondentproductawarenesses;
            }
            private set
            {
                this._respondentproductawarenesses = value;
                this._respondentproductawarenesses.CollectionChanged += (o, e) => IsDirty = true;
                this._respondentproductawarenesses.DictionaryValueChanged += (o, e) => IsDirty = true;
                this.RaisePropertyChanged("RespondentProductAwarenesses");
            }
        }
        private DynamicDictionaryCollection _respondentproductawarenesses;

        //error text
        public string ErrorText
        {
            get { return _errortext; }
            private set
            {
                _errortext = value;
                RaisePropertyChanged("ErrorText");
            }
        }
        private string _errortext = string.Empty;
        #endregion

        //view constructor
        private ProductAwarenessSettingsViewModel()
        {
            //construct commands
            CloseWindowSaveCommand = new DelegateCommand<Window>(CloseWindowSave, CanCloseWindowSave).ObservesProperty(() => IsDirty);
            CloseWindowCancelCommand = new DelegateCommand<Window>(CloseWindowCancel);

            ImportRespondentAwarenessesCommand = new DelegateCommand(ImportRespondentAwarenesses);
        }

        //factory method
        public static ProductAwarenessSettingsViewModel Create(IConjointExerciseInfo exercise, ScenarioViewModel scenariovm, bool isreadonly)
        {
            //construct vm
            var viewmodel = new ProductAwarenessSettingsViewModel()
            {
                _exercise = exercise,
                _scenariovm = scenariovm,
                _labelmanager = new UniqueLabelManager(),
                _isreadonly = isreadonly
            };

            //Extract the settings from the scenario.
            var settings = scenariovm.Settings.ExternalEffectsSettings;

            //create a temporary collection
            var respondentproductawarenesses = new DynamicDictionaryCollection();

            //initialize the collection template
            var template = new BindableDynamicDictionary();

            //add respid column
            template[RespondentIDColumnLabel] = string.Empty;

            //add exercise columns
            for (var i = 0; i < scenariovm.Options.Count; i++)
            {
                // Columns come from the scenario's options in order; the saved arrays are
                // positional, so this order must match GetValues.
                template[scenariovm.Options[i]["LABEL@INTERNAL"].ToString()] = false;
            }

            // The template gives new rows added from the grid a blank respondent ID and every
            // product unchecked.
            respondentproductawarenesses.ItemTemplate = template;


            //copy product awareness settings if they exist
            if (settings.RespondentProductAwareness != null && settings.RespondentProductAwareness.Any())
            {
                //add the settings to the collection
                foreach (var kvp in settings.RespondentProductAwareness)
                {
                    //create a new bdd
                    var bdd = new BindableDynamicDictionary();

                    //add the respondent id - guaranteed to be unique
                    bdd[RespondentIDColumnLabel] = viewmodel._labelmanager.Uniqueify(kvp.Key);

                    //add booleans - assume that the order is correct but make sure there is a boolean for each exercise column
                    for (var i = 0; i < scenariovm.Options.Count; i++)
                    {
                        // Stored arrays shorter than the option list are padded with false; extra
                        // trailing values beyond the option count are dropped.
                        if (i < kvp.Value.Length)
                        {
                            bdd[scenariovm.Options[i]["LABEL@INTERNAL"].ToString()] = kvp.Value[i];
                        }
                        else
                        {
                            bdd[scenariovm.Options[i]["LABEL@INTERNAL"].ToString()] = false;
                        }
                    }

                    //add a row
                    respondentproductawarenesses.Add(bdd);
                }
            }

            //asign the resulting collection
            viewmodel.RespondentProductAwarenesses = respondentproductawarenesses;

            //mark dirty as false
            viewmodel.IsDirty = false;

            // IsDirty is reset after the collection is assigned because attaching the handlers and
            // raising change notifications could otherwise leave the view marked as changed.
            return viewmodel;
        }


        //is dirty flag that controls save buttons
        public event EventHandler IsDirtyChanged;
        public bool IsDirty
        {
            get { return _isdirty; }
            private set
            {
                // The event fires on every assignment, even when the value is unchanged.
                _isdirty = value;
                RaisePropertyChanged("IsDirty");

                EventHandler valuechanged = this.IsDirtyChanged;
                if (valuechanged != null) valuechanged(this, EventArgs.Empty);
            }
        }
        private bool _isdirty;

        #region Save/Cancel Command
        //command to save and close
        public DelegateCommand<Window> CloseWindowSaveCommand { get; private set; }

        /// <summary>
        /// This check also sets ErrorText, so a warning can be shown while saving is still allowed;
        /// only read-only mode, blank IDs and duplicate IDs block saving.
        /// </summary>
        private bool CanCloseWindowSave(Window window)
        {
            //invalidate settings are read only
            if (_isreadonly)
            {
                this.ErrorText = "Settings are read only.  Changes cannot be saved.";
                return false;
            }

            //create respondent no product list
            var norespondents = new List<string>();
            var respids = new HashSet<string>();
            for (var i = 0; i < RespondentProductAwarenesses.Count; i++)
            {
                //get the id and the row
                var bdd = RespondentProductAwarenesses[i];
                var respid = bdd[RespondentIDColumnLabel] as string;

                //validate no rows with blank resp ids
                if (string.IsNullOrWhiteSpace(respid))
                {
                    // Row numbers in messages are one-based for display.
                    this.ErrorText = $"Row {i + 1} must specify a Respondent ID.";
                    return false;
                }

                //validate unique resp ids
                if (!respids.Add(respid))
                {
                    this.ErrorText = $"Respondent IDs must be unique.  Row {i + 1} has a respondent ID of '{respid}' which has already been used by a previous respondent.";
                    return false;
                }

                //is there a product checked                    
                bool noproduct = true;
                foreach (var key in bdd.GetDynamicMemberNames())
                {
                    //skip respondent id key
                    if (key == RespondentIDColumnLabel)
                        continue;

                    //skip null values
                    if (bdd[key] == null)
                        continue;

                    //attempt to find a true value
                    if ((bool) bdd[key])
                    {
                        noproduct = false;
                        break;
                    }
                }

                //mark respondents and respondents with no products
                if (noproduct)
                {
                    norespondents.Add(bdd[RespondentIDColumnLabel].ToString());
                }
            }


            //generate an error message about respondents with no products
            if (norespondents.Count == 1)
            {
                // Respondents with nothing checked are only warned about, and the text depends on
                // whether the exercise has a None option.
                if (_exercise.NoneParameter)
                {
                    ErrorText = $"Respondent '{norespondents.First()}' has no options checked, and so the none option will always receive 100% of the share.";
                }
                else
                {
                    ErrorText = $"Respondent '{norespondents.First()}' has no options checked, and so will have equal shares for each option.";
                }
            }
            else if (norespondents.Count > 1)
            {
                var idstring = string.Join(", ", norespondents);

                if (_exercise.NoneParameter)
                {
                    ErrorText = $"The following respondents have no options checked, and so the none option will always receive 100% of the share:\n{idstring}";
                }
                else
                {
                    ErrorText = $"The following respondents have no options checked, and so will have equal shares for each option:\n{idstring}";
                }
            }
            else
            {
                ErrorText = string.Empty;
            }

            // Reached with ErrorText either empty or holding a no-product warning.
            return true;
        }
        private void CloseWindowSave(Window window)
        {
            // Closing the window does not copy the rows; the caller reads them through
            // FromViewModel while IsDirty is still true.
            UIServices.SetBusyState();
            window.Close();
        }

        //command to cancel and close
        public DelegateCommand<Window> CloseWindowCancelCommand { get; private set; }
        void CloseWindowCancel(Window window)
        {
            // Clearing IsDirty before closing tells the caller to discard the edits.
            this.IsDirty = false;
            window.Close();
        }

        //import product awareness settings from file
        public DelegateCommand ImportRespondentAwarenessesCommand { get; private set; }

        private void ImportRespondentAwarenesses()
        {
            try
            {
                OpenFileDialog ofd = new OpenFileDialog()
                {
                    Title = "Select Respondent Product Awareness File",
                    DefaultExt = ".csv",
                    Filter = "Comma-separated values (*.csv)|*.csv"
                };

                string booleanformathelptext =
                    "Values for product awareness can be either 1/0 or TRUE/FALSE (case insensitive).";

                // Any failure from here on, including the format exceptions thrown below, ends in
                // the catch as a message box, and the existing rows are left untouched.
                if (ofd.ShowDialog() == true)
                {
                    //validate there are no rows in the current table, and if there are that it is okay to overwrite
                    if (this.RespondentProductAwarenesses.Count > 0)
                    {
                        if (MessageBox.Show(
                                $"Values imported from '{ofd.FileName}' will overwrite all respondent product awareness rows.  Do you want to continue?",
                                SimulatorApp.MessageBoxTitle, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) ==
                            MessageBoxResult.No)
                        {
                            return;
                        }
                    }

                    using (var reader = new BRASATEC.Files.Readers.Csv.CsvFileReader(ofd.FileName, false,
                               GlobalApplicationProperties.AppSettings.CurrentCulture))
                    {
                        //read the header row
                        var record = reader.ReadRecord();

                        //validate the column count
                        if (record.Length != this._scenariovm.Options.Count + 1)
                        {
                            throw new Exception(
                                $"The CSV file '{ofd.FileName}' was expected to have {this._scenariovm.Options.Count + 1} columns, but the file contains {record.Length} columns.  The first column should be the respondent ID and then one column for each product in this scenario, not including the None option.  {booleanformathelptext}");
                        }

                        //create a collection
                        var newcollection = new DynamicDictionaryCollection();

                        //create a new label manager
                        _labelmanager = new UniqueLabelManager();

                        //assume first row is a header row
                        bool firstrowisheader = true;

                        //if all of the fields are numbers then the first row is not a header row
                        for (int i = 1; i < record.Length; i++)
                        {
                            if (record[i].IsNumber(GlobalApplicationProperties.AppSettings.CurrentCulture))
                            {
                                firstrowisheader = false;
                            }

                            if (string.Compare(record[i], "true", true) == 0)
                            {
                                firstrowisheader = false;
                            }

                            if (string.Compare(record[i], "false", true) == 0)
                            {
                                firstrowisheader = false;
                            }
                        }

                        //skip header row
                        if (firstrowisheader)
                        {
                            // If the file holds only a header row, this returns null and the
                            // import yields zero records.
                            record = reader.ReadRecord();
                        }

                        while (record != null)
                        {
                            //skip empty records
                            if (record.Length == 1 && string.IsNullOrEmpty(record[0]))
                            {
                                record = reader.ReadRecord();
                                continue;
                            }

                            //create a new bdd
                            var bdd = new BindableDynamicDictionary();

                            //add the respondent id - guaranteed to be unique
                            bdd[RespondentIDColumnLabel] = this._labelmanager.Uniqueify(record[0]);

                            //add booleans - assume that the order is correct but make sure there is a boolean for each exercise column

                            //add non none options
                            for (int i = 0; i < this._scenariovm.Options.Count; i++)
                            {
                                bool value;
                                // Accepts only 1/0 or true/false in any letter case; values such
                                // as " 1" or "yes" raise an error naming the line and one-based
                                // column.
                                if (record[i + 1] == "1" || record[i + 1].ToLower() == "true")
                                {
                                    value = true;
                                }
                                else if (record[i + 1] == "0" || record[i + 1].ToLower() == "false")
                                {
                                    value = false;
                                }
                                else
                                {
                                    throw new Exception(
                                        $"The file '{ofd.FileName}' contains an invalid value on line {reader.Line}, column {i + 1}.  {booleanformathelptext}");
                                }

                                bdd[this._scenariovm.Options[i]["LABEL@INTERNAL"].ToString()] = value;
                            }

                            //add the bdd to the collection
                            newcollection.Add(bdd);

                            record = reader.ReadRecord();
                        }

                        //set the template for the empty copy - scenario columns are always expected
                        if (newcollection.Any())
                        {
                            // The template is rebuilt from the first imported row; when nothing
                            // was imported, the new collection has no template.
                            var template = new BindableDynamicDictionary();

                            foreach (var key in newcollection.First().GetDynamicMemberNames())
                            {
                                //leave the respondent is with the default empty collection
                                if (key == RespondentIDColumnLabel)
                                    template[key] = string.Empty;
                                else
                                    template[key] = false;
                            }

                            newcollection.ItemTemplate = template;
                        }

                        //assign changes to the permanent collection
                        this.RespondentProductAwarenesses = newcollection;
                        // Set after the assignment so the import counts as an unsaved change even
                        // though no cell was edited.
                        this.IsDirty = true;

                        //announce the import results
                        MessageBox.Show(
                            $"{newcollection.Count()} records were imported.  Please make sure the respondents match those from the utility file.",
                            SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        #endregion

        /// <summary>
        /// Copies the current state to an External Effects Settings object.
        /// </summary>
        public void FromViewModel(ExternalEffectsSettings settings)
        {
            //create the dictionary
            settings.RespondentProductAwareness = new SerializableDictionary<string, bool[]>();

            //add the settings from each row
            foreach (var bdd in this.RespondentProductAwarenesses)
            {
                // Rows lacking an ID key get a generated unique label; duplicate IDs reaching this
                // point would make Add throw.
                settings.RespondentProductAwareness.Add(bdd.ContainsKey(RespondentIDColumnLabel) ? bdd[RespondentIDColumnLabel].ToString() : _labelmanager.Uniqueify("New Respondent"), GetValues(bdd));
            }
        }

        #region Helpers

        //get boolean array from dynamic dictionary
        private bool[] GetValues(BindableDynamicDictionary bdd)
        {
            //create the array
            var ret = new bool[_scenariovm.Options.Count];

            for (int i = 0; i < _scenariovm.Options.Count; i++)
            {
                // Columns missing from a row are saved as false, so the array always has one entry
                // per option in option order.
                ret[i] = bdd.ContainsKey(_scenariovm.Options[i]["LABEL@INTERNAL"].ToString()) ? (bool)bdd[_scenariovm.Options[i]["LABEL@INTERNAL"].ToString()] : false;
            }
            return ret;
        }
        #endregion
    }
}
