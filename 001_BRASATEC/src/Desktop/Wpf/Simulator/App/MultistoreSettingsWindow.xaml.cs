/*
 * Code-behind for a WPF window whose Infragistics XamDataGrids show rows of dynamic dictionaries,
 * with columns built at run time from the member names of the first row. Two flags tie the
 * keyboard handler to the grid events. `_isEditMode` is set by the edit-mode start and end events
 * and decides whether keys start or commit editing. `_deleteRow` is set by a confirmed Delete key
 * and consumed by the records-deleting event. Newly added rows are tagged when added and checked
 * for a duplicate store name when first committed. Paste commands grow the bound collection, and
 * selection changes are copied into each item's `Selected` member.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Windows.Controls.Events;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using BRASATEC.Desktop.Wpf.Application;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    [ExcludeFromCodeCoverage]
    internal partial class MultistoreSettingsWindow
    {
        /// <summary>
        /// Set only after the user confirms a Delete key press; the deleting handler cancels any
        /// deletion while it is false and resets it after one use, so each confirmation allows a
        /// single deletion.
        /// </summary>
        private bool _deleteRow = false;
        /// <summary>
        /// Mirrors the grid's edit-mode events; PreviewKeyDown reads it to choose between starting
        /// an edit and committing one.
        /// </summary>
        private bool _isEditMode = false;
        
        public MultistoreSettingsWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Replaces the grid's columns with one field per dynamic member of the first data item, so
        /// every row is assumed to share that item's members. For members "Store (Region) Name",
        /// "Aggregate Store Visit Probability", "P1", "P2", the fields land in columns 0 to 3 of
        /// row 1, and the header spans 2 columns starting at column 2.
        /// </summary>
        private void DataPresenterBase_OnFieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            if (!(sender is XamDataGrid xamDataGrid))
            {
                throw new System.Exception("Could not initialize columns.");
            }
            
            // Only the first item is inspected; if it is not a DynamicObject, nothing is built.
            var rows = xamDataGrid.DataSource.Cast<object>().FirstOrDefault() as DynamicObject;
            
            // An empty source returns before Clear, leaving the existing layout untouched.
            if (rows == null) return;
            
            // Counts the check-box columns so the spanning header below can cover exactly that
            // many columns.
            var marginalProcutHitIndex = 0;
            var column = 0;
            
            
            e.FieldLayout.Fields.Clear();
            foreach (var dynamicMemberName in rows.GetDynamicMemberNames().ToList())
            {
                // "Selected" is kept in sync by the selection handlers and is never shown as a
                // column.
                if (dynamicMemberName == "Selected") continue;

                var field = new Field
                {
                    Name = dynamicMemberName,
                    Label = dynamicMemberName,
                    BindingType = BindingType.UseAlternateBinding,
                    AlternateBinding = new System.Windows.Data.Binding(string.Format("[{0}]", dynamicMemberName.Replace("^", "^^").Replace(",", "^,")))
                    {
                        Mode = System.Windows.Data.BindingMode.TwoWay
                    },
                    Width = new FieldLength(1, FieldLengthUnitType.Star),
                    Row = 1,
                    Column = column++
                };

                // The name column is pinned to the near side and enters editing on click.
                if (dynamicMemberName == "Store (Region) Name")
                {
                    field.DataType = typeof(string);
                    field.FixedLocation = Infragistics.Windows.DataPresenter.FixedFieldLocation.FixedToNearSide;
                    field.Settings.CellClickAction = CellClickAction.EnterEditModeIfAllowed;
                }
                else if (dynamicMemberName == "Aggregate Store Visit Probability")
                {
                    field.Settings.CellClickAction = Infragistics.Windows.DataPresenter.CellClickAction.EnterEditModeIfAllowed;
                    field.DataType = typeof(double);
                    field.FixedLocation = Infragistics.Windows.DataPresenter.FixedFieldLocation.FixedToNearSide;
                    // Uses the window's "PercentageNumericEditorStyle" resource; FindResource
                    // throws if it cannot be found.
                    field.Settings.EditorStyle = (Style)FindResource("PercentageNumericEditorStyle");
                    field.Settings.LabelTextAlignment = TextAlignment.Right;
                }
                else
                {
                    // Every member other than the two named ones becomes a boolean check-box
                    // column.
                    field.DataType = typeof(bool);

                    // Two-state check editor whose Loaded handler turns a null value into
                    // unchecked, so cells never show the indeterminate state.
                    var editorStyle = new Style(typeof(XamCheckEditor));
                    editorStyle.Setters.Add(new Setter(XamCheckEditor.IsThreeStateProperty, false));
                    editorStyle.Setters.Add(new EventSetter(LoadedEvent, new RoutedEventHandler(XamCheckEditor_Loaded)));

                    field.Settings.EditorStyle = editorStyle;
                    // Writes the value to the data item as soon as the box is toggled rather than
                    // when the cell is left.
                    field.Settings.DataItemUpdateTrigger = DataItemUpdateTrigger.OnCellValueChange;
                    field.Settings.CellClickAction = Infragistics.Windows.DataPresenter.CellClickAction.Default;
                    marginalProcutHitIndex++;
                }

                e.FieldLayout.Fields.Add(field);

            }
            
            // Unbound header field with zero cell height, so only its label shows above the check
            // columns. It is hard-coded to start at column 2, so it lines up with them only when
            // the two named members come first.
            var marginalProductHitHeader = new Field
            {
                BindingType = BindingType.Unbound,
                Label = "Product Availability",
                Column = 2,
                ColumnSpan = marginalProcutHitIndex,
                Row = 0,
                Settings =
                {
                    CellMaxHeight = 0.0d,
                    LabelTextAlignment = TextAlignment.Center
                }
            };
            e.FieldLayout.Fields.Add(marginalProductHitHeader);
        }
        
        /// <summary>
        /// Same column-building pattern for rows keyed by "Respondent ID". That column is a pinned
        /// string, every other member is a percentage-styled double, and all fields enter editing
        /// on click. No Row or Column is set, so the grid places the fields in order.
        /// </summary>
        private void RespondentHitProbabilities_OnFieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            if (!(sender is XamDataGrid xamDataGrid))
            {
                throw new System.Exception("Could not initialize columns.");
            }

            var rows = xamDataGrid.DataSource.Cast<object>().FirstOrDefault() as DynamicObject;
            
            if (rows == null) return;
            
            var properties = rows.GetDynamicMemberNames().ToList();

            e.FieldLayout.Fields.Clear();
            foreach (var property in properties)
            {
                if (property == "Selected") continue;
                
                var field = new Field
                {
                    Name = property,
                    Label = property,
                    BindingType = BindingType.UseAlternateBinding,
                    AlternateBinding = new System.Windows.Data.Binding(string.Format("[{0}]", property.Replace("^", "^^").Replace(",", "^,")))
                    {
                        Mode = System.Windows.Data.BindingMode.TwoWay
                    },
                    Width = new FieldLength(1, FieldLengthUnitType.Star),
                    
                    Settings =
                    {
                        CellClickAction = Infragistics.Windows.DataPresenter.CellClickAction.EnterEditModeIfAllowed
                    }
                };
                
                if (property == "Respondent ID")
                {
                    field.DataType = typeof(string);
                    field.FixedLocation = Infragistics.Windows.DataPresenter.FixedFieldLocation.FixedToNearSide;
                }
                else
                {
                    field.DataType = typeof(double);
                    field.Settings.EditorStyle = (Style)FindResource("PercentageNumericEditorStyle");
                    field.Settings.LabelTextAlignment = TextAlignment.Right;
                }
                
                e.FieldLayout.Fields.Add(field);
            }
        }
        
        /// <summary>
        /// Finds the CheckBox inside the editor's visual tree and replaces a null IsChecked with
        /// false. If no CheckBox is found, nothing changes.
        /// </summary>
        private void XamCheckEditor_Loaded(object sender, RoutedEventArgs e)
        {
            var checkBox = Infragistics.Windows.Utilities.GetDescendantFromType(sender as DependencyObject, typeof(CheckBox), true) as CheckBox;
            if (checkBox == null) return;
            
            if (!checkBox.IsChecked.HasValue)
                checkBox.IsChecked = false;
        }

        /// <summary>
        /// Tags a row created through the grid's add-record row so the update handler can recognise
        /// its first commit.
        /// </summary>
        private void DataPresenterBase_OnRecordAdded(object sender, RecordAddedEventArgs e)
        {
            if (e.Record.IsAddRecord)
            {
                e.Record.Tag = "IsAddRecord";
            }
        }

        /// <summary>
        /// Runs the duplicate-name check only for tagged rows. The tag is cleared before the check,
        /// so later edits of the same row are not checked again.
        /// </summary>
        private void DataPresenterBase_OnRecordUpdated(object sender, RecordUpdatedEventArgs e)
        {
            // This detects record edit operations that have been cancelled due to a duplicated record 'key' value
            if (e.Record.Tag is string s && s == "IsAddRecord")
            {
                e.Record.Tag = null;
                var dataItem = (BindableDynamicDictionary)e.Record.DataItem;
                // A missing or null name becomes the empty string, which matches only another row
                // whose name also converts to the empty string.
                var currentName = (dataItem).ContainsKey("Store (Region) Name") 
                                  && dataItem["Store (Region) Name"] != null ?
                    dataItem["Store (Region) Name"].ToString() : "";

                var viewModel = (MultistoreSettingsViewModel)DataContext;
                // The new name is compared with every other entry of GranularStoreInfo.
                if (viewModel.GranularStoreInfo.Count > 0 &&
                    viewModel.GranularStoreInfo.Any(store => !ReferenceEquals(store, dataItem) && store["Store (Region) Name"]?.ToString() == currentName))
                {
                    // Reverts the row's pending edits, then raises a change notification on
                    // GranularStoreInfo so bindings re-read it before the warning is shown.
                    e.Record.CancelUpdate();
                    viewModel.RaisePropertyChanged(nameof(viewModel.GranularStoreInfo));
                    MessageBox.Show(this,
                        $"The {"Store (Region) Name"} must be unique.  The name '{currentName}' already exists. Please choose another name.",
                        SimulatorApp.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Only a row that passed the name check reaches here; it raises a change
                // notification on GranularRespondentStoreProbabilities.
                viewModel.RaisePropertyChanged(nameof(viewModel.GranularRespondentStoreProbabilities));
            }
        }

        /// <summary>
        /// Lets a deletion through only when the Delete key handler set `_deleteRow`. The grid's
        /// own prompt is always suppressed because the confirmation was already shown. Both
        /// branches reset the flag; when it is true, `e.Cancel` ends up false, so the deletion
        /// proceeds.
        /// </summary>
        private void DataPresenterBase_OnRecordsDeleting(object sender, RecordsDeletingEventArgs e)
        {
            if (!_deleteRow)
            {
                e.DisplayPromptMessage = false;
                e.Cancel = true;
                return;
            }
            
            if (((XamDataGrid)sender).Name == RespondentDataGrid.Name)
            {
                e.DisplayPromptMessage = false;
                _deleteRow = false;
            }
            else
            {
                e.DisplayPromptMessage = false;
                e.Cancel = !_deleteRow;
                _deleteRow = false;
            }
        }
        
        [System.Obsolete("This event handler should be replaced by the EditModeOnTypeBehavior behavior")]
        private void DataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Key combinations with Control, Alt or Windows are left to the grid, so shortcuts
            // such as copy and paste are not treated as typing.
            if ((Keyboard.Modifiers.HasFlag(ModifierKeys.Control) ||
                 Keyboard.Modifiers.HasFlag(ModifierKeys.Alt) ||
                 Keyboard.Modifiers.HasFlag(ModifierKeys.Windows))) return;

            var dataPresenter = sender as XamDataGrid;

            // Outside edit mode, keys either request a deletion or start editing the active cell.
            if (!_isEditMode)
            {
                switch (e.Key)
                {
                    case Key.Delete:
                        // Confirmation is asked only when exactly one record is selected and the
                        // active item is a non-empty BindableDynamicDictionary. The key is not
                        // marked handled, so the grid goes on to raise RecordsDeleting, which
                        // reads the flag.
                        var activeDataItem = dataPresenter.ActiveDataItem as BindableDynamicDictionary;
                        if (activeDataItem != null && !activeDataItem.IsEmpty()
                            && dataPresenter.SelectedItems.Records.Count == 1
                            && MessageBox.Show(this, "Are you sure you want to delete this row?",
                                SimulatorApp.MessageBoxTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            _deleteRow = true;
                        break;
                    // Start edit mode of active cell
                    case Key.Space:
                    case Key.D0:
                    case Key.D1:
                    case Key.D2:
                    case Key.D3:
                    case Key.D4:
                    case Key.D5:
                    case Key.D6:
                    case Key.D7:
                    case Key.D8:
                    case Key.D9:
                    case Key.A:
                    case Key.B:
                    case Key.C:
                    case Key.D:
                    case Key.E:
                    case Key.F:
                    case Key.G:
                    case Key.H:
                    case Key.I:
                    case Key.J:
                    case Key.K:
                    case Key.L:
                    case Key.M:
                    case Key.N:
                    case Key.O:
                    case Key.P:
                    case Key.Q:
                    case Key.R:
                    case Key.S:
                    case Key.T:
                    case Key.U:
                    case Key.V:
                    case Key.W:
                    case Key.X:
                    case Key.Y:
                    case Key.Z:
                    case Key.NumPad0:
                    case Key.NumPad1:
                    case Key.NumPad2:
                    case Key.NumPad3:
                    case Key.NumPad4:
                    case Key.NumPad5:
                    case Key.NumPad6:
                    case Key.NumPad7:
                    case Key.NumPad8:
                    case Key.NumPad9:
                    case Key.Subtract:
                    case Key.Decimal:
                    case Key.OemMinus:
                    case Key.OemPeriod:
                        // Digits, letters, space, minus and decimal point start editing the active
                        // cell.
                        dataPresenter.ExecuteCommand(DataPresenterCommands.StartEditMode);
                        break;
                }
            }
            else
            {
                // Commit entered values if enter or arrow keys pressed
                switch (e.Key)
                {
                    // Return, Up and Down commit the whole record, which raises RecordUpdated and
                    // its duplicate-name check.
                    case Key.Return:
                    case Key.Up:
                    case Key.Down:
                        dataPresenter.ExecuteCommand(DataPresenterCommands.EndEditModeAndCommitRecord);
                        break;
                }
            }
        }

        private void DataPresenterBase_OnEditModeStarted(object sender, EditModeStartedEventArgs e)
        {
            // Read by DataGrid_PreviewKeyDown to switch to commit-on-key behaviour.
            _isEditMode = true;
        }

        private void DataPresenterBase_OnEditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            _isEditMode = false;
            
            // A boolean editor left with a null value is stored as false.
            if (e.Editor.ValueType == typeof(bool) && e.Editor.Value == null)
                e.Editor.Value = false;
        }

        private void DataPresenterBase_OnExecutingCommand(object sender, ExecutingCommandEventArgs e)
        {
            // Sets the busy state for every command the grid executes, not only paste.
            UIServices.SetBusyState();
            if (e.Command == DataPresenterCommands.Paste)
            {
                var dataGrid = (XamDataGrid)sender;
                // Before a paste, empty rows are appended so the pasted lines have rows to fill.
                // With 10 records and the active record at index 7, availableSpace is 10 - 1 - 7 =
                // 2. If the clipboard holds 5 newlines, the loop runs for i = 1 and 2 and adds 2
                // rows.
                var clipboardRows = RecordsToPasteInClipboard();
                var availableSpace = dataGrid.Records.Count - 1 -
                            dataGrid.ActiveRecord.Index;
                if (availableSpace < clipboardRows)
                {
                    for (var i = 1; i < (clipboardRows - availableSpace); i++)
                    {
                        ((System.Collections.ObjectModel.ObservableCollection<BindableDynamicDictionary>) dataGrid.DataSource).Add(
                            new BindableDynamicDictionary());
                    }
                }
            }
        }
        
        private int RecordsToPasteInClipboard()
        {
            // The row count is the number of '\n' characters in the clipboard text. A single line
            // without a trailing newline counts as 0, and non-text clipboard data also gives 0.
            var clipboardContent = Clipboard.GetData(DataFormats.Text) as string;
            if (clipboardContent == null) return 0;

            return clipboardContent.ToCharArray().Count(c => c == '\n');
        }

        /// <summary>
        /// Copies the grid's selection into each item's Selected member, using the record Index as
        /// the position in the bound collection.
        /// </summary>
        private void XamDataGrid_OnSelectedItemsChanged(object sender, SelectedItemsChangedEventArgs e)
        {
            var xamDataGrid = (XamDataGrid) sender;
            var dataSource = (System.Collections.ObjectModel.ObservableCollection<BindableDynamicDictionary>) xamDataGrid.DataSource;

            var currentlySelectedIndices = new List<int>();
            for (var j = 0; j < xamDataGrid.SelectedItems.Records.Count; j++)
            {
                currentlySelectedIndices.Add(xamDataGrid.SelectedItems.Records[j].Index);
            }
            
            
            for (var i = 0; i < dataSource.Count; i++)
            {
                
                // Every item is written, so items that were deselected are reset to false.
                dataSource[i].Selected = currentlySelectedIndices.Contains(i);
                
            }
            
        }
        
        /// <summary>
        /// Same selection mirroring for ProductHitProbability items, plus a grey or white
        /// background on each record's presenter.
        /// </summary>
        private void MarginalProductHitProbabilities_OnSelectedItemsChanged(object sender, SelectedItemsChangedEventArgs e)
        {
            var xamDataGrid = (XamDataGrid)sender;
            var dataSource =
                (System.Collections.ObjectModel.ObservableCollection<ProductHitProbability>)xamDataGrid.DataSource;

            var currentlySelectedIndices = new List<int>();
            for (var j = 0; j < xamDataGrid.SelectedItems.Records.Count; j++)
            {
                currentlySelectedIndices.Add(xamDataGrid.SelectedItems.Records[j].Index);
            }

            for (var i = 0; i < dataSource.Count; i++)
            {
                dataSource[i].Selected = currentlySelectedIndices.Contains(i);

                // Records without a presenter are skipped, so only presenters that exist get the
                // background change.
                var recordPresenter = Infragistics.Windows.DataPresenter.RecordPresenter.FromRecord(xamDataGrid.Records[i]);
                if(recordPresenter != null)
                    recordPresenter.Background = currentlySelectedIndices.Contains(i)
                        ? (SolidColorBrush)new BrushConverter().ConvertFrom("#E8E8E8")
                        : Brushes.White;
            }
        }
    }
    
}
