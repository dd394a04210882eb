/*
 * Edits a scenario's multi-store simulation settings through three tables, converting between the
 * stored model and the screen. Create reads ExternalEffectsSettings.MultiStoreSettings and builds
 * the tables: per-product availability percentages, one row per store (label, aggregate visit
 * probability, one bool per product), and per-respondent store visit percentages. Property setters
 * and change handlers set IsDirty. IsDirty drives CanCloseWindowSave, which validates the input
 * and writes ErrorText each time. ToModel turns the tables back into a
 * MultiStoreSimulatorSettings, dividing percentages by 100 and leaving out rows it judges empty.
 * The import command can replace the respondent table from a CSV file.
 */
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Files.Readers.Csv;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC;
using BRASATEC.Application;
using BRASATEC.Extensions.Core;
using BRASATEC.Analysis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// The constructor is private, so instances come from Create, which fills the tables and wires
    /// the dirty tracking in the order that tracking needs.
    /// </summary>
    internal class MultistoreSettingsViewModel : BindableBase
    {
        #region "Fields"

        /// <summary>
        /// Supplies the product list (Options) and the stored settings, and is read again in
        /// ToModel to order product availability.
        /// </summary>
        private ScenarioViewModel _scenariovm;

        /// <summary>
        /// Used as a dynamic member name in each store row, and so as a grid column key; validation
        /// and ToModel look rows up by this exact text.
        /// </summary>
        public const string StoreLabel = "Store (Region) Name";
        /// <summary>
        /// Member name holding a store's visit percentage; stored settings keep the same value as a
        /// fraction.
        /// </summary>
        public const string AggregateVisitProbability = "Aggregate Store Visit Probability";
        /// <summary>
        /// When true, CanCloseWindowSave returns false before any validation, so the save command
        /// can never run.
        /// </summary>
        private bool _isreadonly;

        // General Settings
        private string _simulatedrespondenttripcount = "500";

        // Panel: Store Product Availability Input

        //   Radio Button
        private bool _usemarginalprobabilities = true;

        //   Settings
        private System.Collections.ObjectModel.ObservableCollection<ProductHitProbability> _marginalproducthitprobabilities = new System.Collections.ObjectModel.ObservableCollection<ProductHitProbability>();

        // Panel: Products Carried by Each Store

        //   Radio Button
        private bool _usegranularstoreinfo;

        //   Settings
        private DynamicDictionaryCollection _granularstoreinfo = new DynamicDictionaryCollection();

        // Panel: Respondent-Specific Store Hit Probabilities

        //   Radio Button
        private bool _usegranularrespondentstoreprobabilities;

        //   Settings
        private DynamicDictionaryCollection _granularrespondentstoreprobabilities = new DynamicDictionaryCollection();

        // Panel: Save/Cancel Section
        private bool _isdirty;

        /// <summary>
        /// Filled by CanCloseWindowSave with the first validation failure, or with a note when
        /// store labels will be renamed.
        /// </summary>
        private string _errortext = string.Empty;

        #endregion

        private MultistoreSettingsViewModel()
        {

            // ObservesProperty makes the command re-query CanCloseWindowSave whenever IsDirty
            // raises PropertyChanged, so validation and ErrorText refresh after every edit.
            CloseWindowSaveCommand = new DelegateCommand<Window>(CloseWindowSave, CanCloseWindowSave).ObservesProperty(() => IsDirty);
            CloseWindowCancelCommand = new DelegateCommand<Window>(CloseWindowCancel);
            // The command parameter is expected to be the respondent grid; the import casts it to
            // a XamDataGrid in order to rebind it.
            ImportRespondentStoreHitProbabilitiesCommand = new DelegateCommand<object>(ImportRespondentStoreHitProbabilities);
        }

        /// <summary>
        /// Stored probabilities are fractions and the screen shows percentages, so each value is
        /// multiplied by 100 here, e.g. 0.25 becomes 25. ToModel reverses this.
        /// </summary>
        public static MultistoreSettingsViewModel Create(ScenarioViewModel scenariovm, bool isreadonly)
        {
            // The object initializer can set the private fields because it runs inside the class.
            var vm = new MultistoreSettingsViewModel
            {
                _scenariovm = scenariovm,
                _isreadonly = isreadonly
            };

            var settings = vm._scenariovm.Settings.ExternalEffectsSettings;
            // The trip count is held as text so invalid entries can be caught and reported by
            // CanCloseWindowSave rather than by the binding.
            vm.SimulatedRespondentTripCount = settings.MultiStoreSettings.TripCount.ToString();
            vm.UseMarginalProbabilities = settings.MultiStoreSettings.Type == MultiStoreSimulatorSettings.DataType.Marginal;
            // The two availability radio buttons are set as opposites from the stored Type.
            vm.UseGranularStoreInfo = !vm.UseMarginalProbabilities;
            // A missing or short stored array is tolerated: products past its end get the default
            // below.
            var mpaLength = settings.MultiStoreSettings.MarginalProductAvailability == null ? 0 : settings.MultiStoreSettings.MarginalProductAvailability.Length;
            var prodLabels = new List<string>();
            for (var pi = 0; pi < scenariovm.Options.Count; pi++)
            {
                // `as string` yields null for a missing or non-string label, which triggers the
                // numbered fallback, e.g. the third product becomes "Product 3".
                var _productLabel = scenariovm.Options[pi]["LABEL@INTERNAL"] as string;
                if (string.IsNullOrEmpty(_productLabel))
                {
                    // This merely should not occur, if it occurs, it should not CRASH the application.
                    _productLabel = $"Product {pi + 1}";
                }

                prodLabels.Add(_productLabel);
                // Availability defaults to 50 when no stored value exists for this index;
                // otherwise the stored fraction times 100, e.g. 0.8 gives 80.
                vm.MarginalProductHitProbabilities.Add(new ProductHitProbability(_productLabel)
                {
                    Availability = settings.MultiStoreSettings.MarginalProductAvailability == null || mpaLength <= pi ? 50f : settings.MultiStoreSettings.MarginalProductAvailability[pi] * 100f
                });
            }
            // The item handlers are attached only after every item exists, so the Availability
            // values set during construction do not count as edits.
            for (var pi = 0; pi < scenariovm.Options.Count; pi++)
            {
                vm.MarginalProductHitProbabilities[pi].PropertyChanged += (o, e) =>
                {
                    vm.IsDirty = true;
                };
            }

            // The order of these labels fixes each store's index into StoreHitProbability,
            // StoreAvailability and each respondent's probability array.
            var gpaKeys = new List<string>();
            if (settings.MultiStoreSettings.StoreLabels != null)
            {
                gpaKeys.AddRange(settings.MultiStoreSettings.StoreLabels);
            }

            var addDefault = false;
            // With no stored stores, two placeholder stores are made; addDefault then gives them
            // 50% each, marks every product as carried and forces a sample respondent row.
            if (!gpaKeys.Any())
            {
                gpaKeys.Add("Store 1");
                gpaKeys.Add("Store 2");
                addDefault = true;
            }

            for (var i = 0; i < gpaKeys.Count; i++)
            {
                var label = gpaKeys[i];
                var row = new BindableDynamicDictionary();
                row[StoreLabel] = label;
                // StoreHitProbability is read at the same index as the label, as a fraction times
                // 100.
                row[AggregateVisitProbability] = addDefault ? 50f : settings.MultiStoreSettings.StoreHitProbability[i] * 100f;
                for (var pi = 0; pi < prodLabels.Count; pi++)
                {
                    var label2 = prodLabels[pi];
                    var availability = false;
                    // Here addDefault is true, so default stores carry every product. For stored
                    // rows shorter than the product count, the extra products are shown as not
                    // carried.
                    if (addDefault)
                    {
                        availability = addDefault;
                    }
                    else if (settings.MultiStoreSettings.StoreAvailability[i].Length <= pi)
                    {
                        availability = false;
                    }
                    else
                    {
                        availability = settings.MultiStoreSettings.StoreAvailability[i][pi];
                    }

                    // Each product label becomes a bool column in the store row.
                    row[label2] = availability;
                }
                vm.GranularStoreInfo.Add(row);
            }

            // The respondent checkbox is restored from the stored flag even when the table gets a
            // sample row.
            vm.UseGranularRespondentStoreProbabilities = settings.MultiStoreSettings.UseRespondentStoreHitProbabilities;
            // A single sample respondent with 50 per store is shown when nothing usable is stored.
            // With the two default stores that gives {Sample Respondent 1, Store 1: 50, Store 2:
            // 50}.
            if (addDefault ||
                settings.MultiStoreSettings.RespondentStoreHitProbabilities == null ||
                settings.MultiStoreSettings.RespondentStoreHitProbabilities.Count == 0)
            {
                var row = new BindableDynamicDictionary();
                row["Respondent ID"] = "Sample Respondent 1";
                for (var i = 0; i < gpaKeys.Count; i++)
                {
                    row[gpaKeys[i]] = 50f;
                }
                vm.GranularRespondentStoreProbabilities.Add(row);
            }
            else
            {
                // Each stored respondent array is read by position: element i belongs to the store
                // at gpaKeys[i].
                foreach (var respondentStoreProbabilityGroup in settings.MultiStoreSettings.RespondentStoreHitProbabilities)
                {
                    var respondentStoreProbability = new BindableDynamicDictionary();
                    respondentStoreProbability["Respondent ID"] = respondentStoreProbabilityGroup.Key;
                    for (var i = 0; i < gpaKeys.Count; i++)
                    {
                        respondentStoreProbability[gpaKeys[i]] = settings.MultiStoreSettings.RespondentStoreHitProbabilities[respondentStoreProbabilityGroup.Key][i] * 100f;
                    }
                    vm.GranularRespondentStoreProbabilities.Add(respondentStoreProbability);
                }
            }

            // `|=` keeps the flag set once any store cell changes value. An edit back to the old
            // value does not clear it.
            vm.GranularStoreInfo.DictionaryValueChanged += (o, e) =>
            {
                vm.IsDirty |= e.OldValue != e.NewValue;
            };
            vm.GranularRespondentStoreProbabilities.DictionaryValueChanged += (o, e) =>
            {
                vm.IsDirty |= e.OldValue != e.NewValue;
            };

            // Overrides the true left by the property setters above. The dialog starts clean when
            // settings already hold info, and dirty otherwise, so a fresh configuration can be
            // saved without edits.
            vm.IsDirty = !settings.MultiStoreSettings.HasInfo;
            return vm;
        }

        #region Public Properties

        #region General Settings

        /// <summary>
        /// SetProperty returns true only on a real change, so the dirty flag is raised only then;
        /// the same holds for the setters below.
        /// </summary>
        public string SimulatedRespondentTripCount
        {
            get => _simulatedrespondenttripcount;
            set
            {
                if (SetProperty(ref _simulatedrespondenttripcount, value))
                {
                    IsDirty = true;
                }
            }
        }

        #endregion

        #region Panel: Store Product Availability Input
        /// <summary>
        /// Radio Button
        /// </summary>
        public bool UseMarginalProbabilities
        {
            get => _usemarginalprobabilities;
            set
            {
                if (SetProperty(ref _usemarginalprobabilities, value))
                {
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Settings
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ProductHitProbability> MarginalProductHitProbabilities
        {
            get => _marginalproducthitprobabilities;
            set
            {
                if (SetProperty(ref _marginalproducthitprobabilities, value))
                {
                    IsDirty = true;
                }
            }
        }

        #endregion

        #region Panel: Products Carried by Each Store
        /// <summary>
        /// Radio Button
        /// </summary>
        public bool UseGranularStoreInfo
        {
            get => _usegranularstoreinfo;
            set
            {
                if (SetProperty(ref _usegranularstoreinfo, value))
                {
                    IsDirty = true;
                }
            }
        }


        /// <summary>
        /// Settings
        /// </summary>
        public DynamicDictionaryCollection GranularStoreInfo
        {
            get => _granularstoreinfo;
            set
            {
                if (SetProperty(ref _granularstoreinfo, value))
                {
                    IsDirty = true;
                }
            }
        }
        #endregion

        #region Panel: Respondent-Specific Store Hit Probabilities
        /// <summary>
        /// Radio Button
        /// </summary>
        public bool UseGranularRespondentStoreProbabilities
        {
            get => _usegranularrespondentstoreprobabilities;
            set
            {
                if (SetProperty(ref _usegranularrespondentstoreprobabilities, value))
                {
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Settings
        /// </summary>
        public DynamicDictionaryCollection GranularRespondentStoreProbabilities
        {
            get => _granularrespondentstoreprobabilities;
            set
            {
                if (SetProperty(ref _granularrespondentstoreprobabilities, value))
                {
                    IsDirty = true;
                }
            }
        }
        #endregion

        #region Panel: Save/Cancel Section
        #region Dirty Flag and Changed Event
        public event EventHandler IsDirtyChanged;
        /// <summary>
        /// The setter raises PropertyChanged and IsDirtyChanged on every assignment, even an
        /// unchanged one. Each assignment therefore also re-runs save validation through
        /// ObservesProperty.
        /// </summary>
        public bool IsDirty
        {
            get => _isdirty; internal set
            {
                _isdirty = value;
                RaisePropertyChanged("IsDirty");
                IsDirtyChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        #endregion
        /// <summary>
        /// Only this class sets the text; the view just displays it.
        /// </summary>
        public string ErrorText
        {
            get => _errortext;
            private set
            {
                _errortext = value;
                RaisePropertyChanged("ErrorText");
            }
        }
        #endregion
        #endregion

        #region Commands and Command Functions
        /// <summary>
        /// Respondent-Specific Store Hit Probabilities - Import Command
        /// </summary>
        public DelegateCommand<object> ImportRespondentStoreHitProbabilitiesCommand { get; private set; }
        /// <summary>
        /// Respondent-Specific Store Hit Probabilities - Import Command
        /// </summary>
        private void ImportRespondentStoreHitProbabilities(object parameter)
        {
            // Every failure, including the exceptions thrown for bad rows, ends in one message
            // box. The current table is kept because it is replaced only after all rows parse.
            try
            {
                var importcsv = new OpenFileDialog()
                {
                    Title = "Select Respondent Store Visit Probabilities File",
                    DefaultExt = ".csv",
                    Filter = "Comma-separated values (*.csv)|*.csv"
                };
                var positiveValuesMessage = "Positive numeric values are expected.";

                // ShowDialog returns a nullable bool; only an explicit true continues, so a
                // cancelled dialog does nothing.
                if (importcsv.ShowDialog() == true)
                {
                    // Confirmation is asked only when rows already exist; answering No leaves them
                    // untouched.
                    if (GranularRespondentStoreProbabilities.Count > 0)
                    {
                        if (MessageBox.Show($"Values imported from '{importcsv.FileName}' will overwrite all per-respondent store visit probability rows. Continue?", SimulatorApp.MessageBoxTitle, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.No)
                        {
                            return;
                        }
                    }
                    var respondentsNotSummingToHundred = new List<string>();
                    UIServices.SetBusyState();
                    // Numbers are parsed with the application's culture setting, so decimal and
                    // list separators follow that culture.
                    using (var reader = new CsvFileReader(importcsv.FileName, false, GlobalApplicationProperties.AppSettings.CurrentCulture))
                    {
                        var record = reader.ReadRecord();
                        // The first record must have the respondent ID plus one column per store
                        // row, e.g. 3 stores need 4 columns. A mismatch stops the import before
                        // anything is parsed.
                        if (record.Length != GranularStoreInfo.Count + 1)
                        {
                            MessageBox.Show($"CSV file '{importcsv.FileName}' expected to have {GranularStoreInfo.Count + 1} columns, but found {record.Length} columns.  The first column should be the respondent ID and then one column for each store.  {positiveValuesMessage}", SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        var numValuesExpected = record.Length;

                        var respondentStoreHitProbabilities = new DynamicDictionaryCollection();
                        var appearsToNotBePercentages = false;
                        // The first record is treated as a header and skipped when any cell, the
                        // ID cell included, fails to parse as a number. An all-numeric first
                        // record is kept as data.
                        if (record.Any(v => !double.TryParse(v, System.Globalization.NumberStyles.Any, GlobalApplicationProperties.AppSettings.CurrentCulture, out double val)))
                        {
                            record = reader.ReadRecord();
                        }

                        while (record != null)
                        {
                            // A line that reads as one empty field is skipped as blank.
                            if (record.Length == 1 && string.IsNullOrEmpty(record[0]))
                            {
                                record = reader.ReadRecord();
                                continue;
                            }
                            var row = new BindableDynamicDictionary();
                            if (string.IsNullOrEmpty(record[0]))
                            {
                                throw new Exception("Blank respondent ID found on line " + reader.Line + ".");
                            }
                            row["Respondent ID"] = record[0];
                            // Columns map to stores by position: file column col+1 takes the name
                            // of store row col, so header text is never matched. Columns beyond
                            // the store count are ignored.
                            for (var col = 0; col < GranularStoreInfo.Count; col++)
                            {
                                // A row with fewer values than stores stops the whole import with
                                // the line number.
                                if (col + 1 > record.Length - 1)
                                {
                                    throw new Exception($"Expected {numValuesExpected} values on line {reader.Line}, found {record.Length}.");
                                }
                                if (!double.TryParse(record[col + 1], System.Globalization.NumberStyles.Any, GlobalApplicationProperties.AppSettings.CurrentCulture, out double val))
                                {
                                    throw new Exception($"Invalid value '{record[col + 1]}' on line {reader.Line} column {col + 1}.  {positiveValuesMessage}");
                                }
                                var storeNameObj = GranularStoreInfo[col][StoreLabel];
                                if (storeNameObj == null)
                                {
                                    throw new Exception("One or more of the store names appears to be missing.  Store names are required for the import.  Please make sure each store has a valid name and try again.");
                                }
                                row[storeNameObj.ToString()] = val;
                            }

                            // Skipping index 0 drops the respondent ID, which is the first member
                            // inserted into the row.
                            var storeNames = row.GetDynamicMemberNames().Where((v, i) => i != 0).ToList();
                            // Values are taken as fractions once a row sums below 1.6. From then
                            // on every row is scaled by 100, e.g. 0.3 and 0.7 sum to 1.0 and
                            // become 30 and 70. Rows read before the flag flips are not rescaled.
                            if (!appearsToNotBePercentages && storeNames.Sum(name => Convert.ToDouble(row[name], GlobalApplicationProperties.AppSettings.CurrentCulture)) < 1.6)
                            {
                                appearsToNotBePercentages = true;
                            }
                            if (appearsToNotBePercentages)
                            {
                                foreach (var name in storeNames)
                                {
                                    row[name] = Convert.ToDouble(row[name], GlobalApplicationProperties.AppSettings.CurrentCulture) * 100;
                                }
                            }
                            // Rows must sum to 100 within 0.05, e.g. 33.33 three times gives 99.99
                            // and passes. Offenders are collected so the message names them all at
                            // once.
                            if (Math.Abs(storeNames.Sum(name => Convert.ToDouble(row[name], GlobalApplicationProperties.AppSettings.CurrentCulture)) - 100) > 0.05)
                            {
                                respondentsNotSummingToHundred.Add(row["Respondent ID"].ToString());
                            }

                            respondentStoreHitProbabilities.Add(row);
                            record = reader.ReadRecord();
                        }
                        if (respondentsNotSummingToHundred.Count > 0)
                        {
                            throw new Exception($"The following respondent IDs store visit probabilities do not sum to 100: {string.Join(", ", respondentsNotSummingToHundred)}");
                        }
                        // Setting the property replaces the whole table and, because the reference
                        // changes, marks the settings dirty.
                        GranularRespondentStoreProbabilities = respondentStoreHitProbabilities;

                        // The grid's fields are cleared and its DataSource is reset so it builds
                        // new columns from the imported rows' member names. A wrong parameter type
                        // fails the cast and ends in the catch.
                        var srvGrid = (Infragistics.Windows.DataPresenter.XamDataGrid)parameter;
                        if (srvGrid.DefaultFieldLayout != null)
                        {
                            srvGrid.DefaultFieldLayout.Fields.Clear();
                        }
                        srvGrid.DataSource = null;
                        srvGrid.DataSource = GranularRespondentStoreProbabilities;
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Save Settings Command
        /// </summary>
        public DelegateCommand<Window> CloseWindowSaveCommand { get; private set; }

        /// <summary>
        /// Closing leaves IsDirty as it is, whereas cancel clears it before closing.
        /// </summary>
        private void CloseWindowSave(Window window)
        {
            UIServices.SetBusyState();
            window.Close();
        }

        /// <summary>
        /// Serves as both CanExecute and validation. It stops at the first problem, puts its
        /// message in ErrorText and returns false.
        /// </summary>
        private bool CanCloseWindowSave(Window window)
        {
            if (_isreadonly)
            {
                ErrorText = "Settings are read only.  Changes cannot be saved.";
                return false;
            }
            try
            {
                if (string.IsNullOrEmpty(SimulatedRespondentTripCount))
                {
                    throw new Exception("The simulated trip count per respondent cannot be blank.");
                }
                // A value too large for Int32 makes Convert.ToInt32 throw, which lands in the same
                // catch and shows its message. The accepted range is 1 to 100,000.
                if (!SimulatedRespondentTripCount.IsPositiveInteger())
                {
                    throw new Exception("The simulated trip count per respondent must be a positive integer.");
                }
                var val = Convert.ToInt32(SimulatedRespondentTripCount);
                if (val < 1 || val > 100000)
                {
                    throw new Exception("The simulated trip count per respondent must be between 1 and 100,000.");
                }
            }
            catch (Exception e)
            {
                ErrorText = e.Message;
                return false;
            }
            ErrorText = string.Empty;

            var updatestorelabels = false;

            // Store and respondent checks apply only in granular store mode; marginal mode checks
            // just the availability limit further down.
            if (UseGranularStoreInfo)
            {
                var rowIdxsToIgnore = new List<int>();
                // The flag is never reset, and the loop stops at the first filled member, so the
                // outcome depends only on the row's first member. For rows built in Create that is
                // the store label, so such a row is ignored when its label is missing or empty.
                for (var i = GranularStoreInfo.Count - 1; i >= 0; i--)
                {
                    var row = GranularStoreInfo[i];
                    var rowIsEmpty = false;
                    foreach (var prop in row.GetDynamicMemberNames())
                    {
                        if (prop == AggregateVisitProbability)
                        {
                            if (!row.ContainsKey(prop) || row[prop] == null || row[prop].ToString() == "0")
                            {
                                rowIsEmpty = true;
                            }
                        }
                        else if (prop == StoreLabel)
                        {
                            if (!row.ContainsKey(prop) || row[prop] == null || row[prop].ToString() == "")
                            {
                                rowIsEmpty = true;
                            }
                        }
                        else if (!row.ContainsKey(prop) || row[prop] == null || row[prop].ToString() == "False")
                        {
                            rowIsEmpty = true;
                        }
                        if (!rowIsEmpty)
                        {
                            break;
                        }
                    }
                    if (rowIsEmpty)
                    {
                        rowIdxsToIgnore.Add(i);
                    }
                }

                // Where sees original row indices, so the ignore list lines up; the index passed
                // to Select is unused.
                List<string> storeNames = GranularStoreInfo.Where((v, i) => !rowIdxsToIgnore.Contains(i)).Select((v, i) =>
                     {
                         if (!v.ContainsKey(StoreLabel) || v[StoreLabel] == null)
                         {
                             return "";
                         }
                         return v[StoreLabel].ToString();
                     }
             ).ToList();
                if (storeNames.Any(string.IsNullOrEmpty))
                {
                    ErrorText = $"Store names may not be blank.";
                    return false;
                }
                // Names are compared with default string equality, so "Store A" and "store a"
                // count as distinct.
                if (storeNames.Distinct().Count() != storeNames.Count())
                {
                    ErrorText = $"Store names must be unique.";
                    return false;
                }

                // The sum covers every row, ignored ones included. Blank cells count as 0 and a
                // 0.5 tolerance applies, e.g. 33.3 three times gives 99.9 and passes.
                double sum = GranularStoreInfo.Sum
                    (
                        v =>
                        {
                            if (!v.ContainsKey(AggregateVisitProbability) || v[AggregateVisitProbability] == null || v[AggregateVisitProbability].ToString() == "")
                            {
                                return 0;
                            }
                            return Convert.ToDouble(v[AggregateVisitProbability].ToString(), GlobalApplicationProperties.AppSettings.CurrentCulture);
                        }
                    );
                if (Math.Abs(sum - 100) > 0.5)
                {
                    ErrorText = $"{AggregateVisitProbability} must sum to 100% across all stores.  Current sum: {sum.ToString("F2")}%";
                    return false;
                }

                // Product columns are taken from the first store row, without the label and
                // probability members.
                var prodLabels = GranularStoreInfo[0].GetDynamicMemberNames().Where(v => v != AggregateVisitProbability && v != StoreLabel).ToList();
                for (var i = 0; i < GranularStoreInfo.Count; i++)
                {
                    if (!rowIdxsToIgnore.Contains(i))
                    {
                        var row = GranularStoreInfo[i];
                        var rowIsEmpty = true;
                        foreach (var prodLabel in prodLabels)
                        {
                            // Product cells hold bools, so a cell that is present and non-null is
                            // cast directly.
                            if (row.ContainsKey(prodLabel) && row[prodLabel] != null && (bool)row[prodLabel])
                            {
                                rowIsEmpty = false;
                            }
                        }
                        if (rowIsEmpty)
                        {
                            ErrorText = $"All stores must carry at least one product.  Store '{(row.ContainsKey(StoreLabel) ? row[StoreLabel] : string.Empty)}' does not carry any products.";
                            return false;
                        }
                    }
                }

                if (UseGranularRespondentStoreProbabilities)
                {
                    if (GranularRespondentStoreProbabilities.Count > 0)
                    {
                        // When the first respondent row has one column per kept store but the
                        // names differ, the stores are treated as renamed. Save is allowed, and
                        // the columns are read by position in ToModel. Other mismatches are
                        // rejected.
                        if ((GranularRespondentStoreProbabilities[0].GetDynamicMemberNames().Count() - 1) == storeNames.Count && !GranularRespondentStoreProbabilities[0].GetDynamicMemberNames().ContainsAll(storeNames))
                        {
                            updatestorelabels = true;
                        }
                        else if (!GranularRespondentStoreProbabilities[0].GetDynamicMemberNames().ContainsAll(storeNames) || !storeNames.ContainsAll(GranularRespondentStoreProbabilities[0].GetDynamicMemberNames().Where(v => v != "Respondent ID" && v != "Selected")))
                        {
                            ErrorText = "Per-respondent store visit probabilities do not match current store definitions.  Import a .csv file with one column for respondent IDs followed by a column for each store.";
                            return false;
                        }
                    }
                    // The HashSet catches repeated IDs. `as string` treats a non-string ID as
                    // blank.
                    var respondentids = new HashSet<string>();
                    foreach (var row in GranularRespondentStoreProbabilities)
                    {
                        if (!row.ContainsKey("Respondent ID") || string.IsNullOrEmpty(row["Respondent ID"] as string))
                        {
                            ErrorText = "Respondent IDs may not be blank.";
                            return false;
                        }
                        if (!respondentids.Add(row["Respondent ID"].ToString()))
                        {
                            ErrorText = $"Respondent IDs must be unique.  Respondent '{row["Respondent ID"]}' listed twice.";
                            return false;
                        }
                    }
                }
            }

            // Only the upper bound is checked; the product table itself does not limit values
            // here.
            if (UseMarginalProbabilities)
            {
                if (MarginalProductHitProbabilities.Any(v => v.Availability > 100))
                {
                    ErrorText = $"Average product availability in market may not be greater than 100%.";
                    return false;
                }
            }

            // The rename note goes into ErrorText, but save still returns true.
            if (updatestorelabels)
            {
                ErrorText = $"The store labels do not match.  They will be updated when you close the window.";
            }

            return true;
        }


        /// <summary>
        /// Cancel Settings Command
        /// </summary>
        public DelegateCommand<Window> CloseWindowCancelCommand { get; private set; }

        /// <summary>
        /// Clearing IsDirty first lets code watching IsDirtyChanged see the cancel before the
        /// window closes.
        /// </summary>
        private void CloseWindowCancel(Window window)
        {
            IsDirty = false;
            window.Close();
        }
        #endregion

        /// <summary>
        /// Rebuilds the stored model from the tables, dividing percentages by 100; a null product
        /// availability becomes 0.
        /// </summary>
        public MultiStoreSimulatorSettings ToModel()
        {
            var output = new MultiStoreSimulatorSettings()
            {
                TripCount = Convert.ToInt32(SimulatedRespondentTripCount),
                MarginalProductAvailability = MarginalProductHitProbabilities.Select(v => (v.Availability ?? 0) / 100).ToArray()
            };

            // Uses the same first-member emptiness rule as validation, so the labels,
            // probabilities and availability arrays cover the same rows that were checked.
            var rowstoignore = new List<int>();
            for (var i = GranularStoreInfo.Count() - 1; i >= 0; i--)
            {
                var row = GranularStoreInfo[i];
                var rowIsEmpty = false;
                foreach (var prop in row.GetDynamicMemberNames())
                {
                    if (prop == AggregateVisitProbability)
                    {
                        if (!row.ContainsKey(prop) || row[prop] == null || row[prop].ToString() == "0")
                        {
                            rowIsEmpty = true;
                        }
                    }
                    else if (prop == StoreLabel)
                    {
                        if (!row.ContainsKey(prop) || row[prop] == null || row[prop].ToString() == string.Empty)
                        {
                            rowIsEmpty = true;
                        }
                    }
                    else if (!row.ContainsKey(prop) || row[prop] == null || row[prop].ToString() == "False")
                    {
                        rowIsEmpty = true;
                    }
                    if (!rowIsEmpty)
                    {
                        break;
                    }
                }
                if (rowIsEmpty)
                {
                    rowstoignore.Add(i);
                }
            }
            var labelsvar = GranularStoreInfo.Where((v, i) => !rowstoignore.Contains(i)).Select((v, i) =>
            {
                if (!v.ContainsKey(StoreLabel) || v[StoreLabel] == null)
                {
                    return string.Empty;
                }
                return v[StoreLabel].ToString();
            }).ToList();
            output.StoreLabels = labelsvar.ToArray();
            // Aggregate percentages become fractions, e.g. 40 becomes 0.4; a missing value becomes
            // 0.
            output.StoreHitProbability = GranularStoreInfo.Where((v, i) => !rowstoignore.Contains(i)).Select(v => float.Parse(!v.ContainsKey(AggregateVisitProbability) || v[AggregateVisitProbability] == null
                    ? "0"
                    : v[AggregateVisitProbability].ToString()) / 100).ToArray();
            // rowReadIdx advances only for kept rows, so each availability array has the same
            // index as its label.
            var storeAvailability = new bool[output.StoreLabels.Length][];
            // Products follow the scenario's Options order, so each availability array is indexed
            // like MarginalProductAvailability.
            var prodLabels = _scenariovm.Options.Select(v => v["LABEL@INTERNAL"].ToString()).ToList();
            var rowReadIdx = 0;
            for (var i = 0; i < GranularStoreInfo.Count; i++)
            {
                if (rowstoignore.Contains(i))
                {
                    continue;
                }
                var row = GranularStoreInfo[i];
                // A missing or null product cell counts as not carried.
                var availRow = prodLabels.Select(col => row.ContainsKey(col) && ((bool?)row[col]).GetValueOrDefault()).ToList();
                if (availRow.Count == _scenariovm.Options.Count)
                {
                    storeAvailability[rowReadIdx++] = availRow.ToArray();
                    continue;
                }
                var rectifiedAvailRow = new bool[_scenariovm.Options.Count];
                Array.Copy(availRow.ToArray(), rectifiedAvailRow, availRow.Count);
                storeAvailability[rowReadIdx++] = rectifiedAvailRow;
            }
            output.StoreAvailability = storeAvailability;

            // Respondent IDs are passed through this labeler before they become dictionary keys.
            var uniqueLabeler = new UniqueLabelManager(null, ignoreCase: false,
                appendNonUniqueLabels: false);

            output.RespondentStoreHitProbabilities = new SerializableDictionary<string, float[]>();
            // When the first respondent row has exactly one column per kept store, its own column
            // names are used and read by position. This handles stores renamed since the
            // respondent table was built, e.g. columns A and B fill the slots of stores C and D.
            var rspHasCustomLabels = labelsvar.Count == (GranularRespondentStoreProbabilities.Count < 1 ? 0 : GranularRespondentStoreProbabilities[0].GetDynamicMemberNames().Count() - 1);
            var rspLabels = new List<string>();
            if (rspHasCustomLabels)
            {
                rspLabels = GranularRespondentStoreProbabilities[0].GetDynamicMemberNames().Where(v => v != "Respondent ID" && v != "Selected").ToList();
            }
            for (var i = 0; i < GranularRespondentStoreProbabilities.Count(); i++)
            {
                var row = GranularRespondentStoreProbabilities[i];
                // Respondent rows normally have no label or probability members, so the test
                // reaches the generic branch for the first member, the respondent ID. A row is
                // skipped only when that ID is missing, null or reads "False".
                var rowIsEmpty = false;
                foreach (var prop in row.GetDynamicMemberNames())
                {
                    if (prop == AggregateVisitProbability)
                    {
                        if (!row.ContainsKey(prop) || row[prop] == null || row[prop].ToString() == "0")
                        {
                            rowIsEmpty = true;
                        }
                    }
                    else if (prop == StoreLabel)
                    {
                        if (!row.ContainsKey(prop) || row[prop] == null || row[prop].ToString() == "")
                        {
                            rowIsEmpty = true;
                        }
                    }
                    else if (!row.ContainsKey(prop) || row[prop] == null || row[prop].ToString() == "False")
                    {
                        rowIsEmpty = true;
                    }
                    if (!rowIsEmpty)
                    {
                        break;
                    }
                }
                if (rowIsEmpty)
                {
                    continue;
                }
                var storeAvailRow = new float[labelsvar.Count()];
                for (var j = 0; j < labelsvar.Count(); j++)
                {
                    var label = rspHasCustomLabels ? rspLabels[j] : labelsvar[j];
                    // Percentages become fractions, e.g. 25 becomes 0.25; a missing cell becomes
                    // 0.
                    storeAvailRow[j] = float.Parse(!row.ContainsKey(label) || row[label] == null ? "0" : row[label].ToString()) / 100;
                }
                // A missing ID falls back to "New Respondent" before it is passed through the
                // labeler.
                var id = row.ContainsKey("Respondent ID") && row["Respondent ID"] != null ? row["Respondent ID"].ToString() : "New Respondent";
                output.RespondentStoreHitProbabilities.Add(uniqueLabeler.Uniqueify(id, true), storeAvailRow);
            }

            output.UseRespondentStoreHitProbabilities = UseGranularRespondentStoreProbabilities;
            // Type follows the granular radio button; any other state is saved as Marginal.
            output.Type = UseGranularStoreInfo ?
                MultiStoreSimulatorSettings.DataType.Granular :
                MultiStoreSimulatorSettings.DataType.Marginal;
            return output;
        }

        /// <summary>
        /// `new` hides the base method and makes it public, so code outside this class can raise
        /// change notifications for its properties.
        /// </summary>
        public new void RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
        }
    }
}
