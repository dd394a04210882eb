// Stand-in for Infragistics.Windows.DataPresenter.DataPresenterBase and XamDataGrid (Infragistics WPF data
// presenter): a plain WPF control that makes a record for each item of its data source, keeps the active record
// and cell, the selection and the field layouts, runs its commands and raises the events the app handles.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Controls.Events;
using Infragistics.Windows.DataPresenter.Events;

namespace Infragistics.Windows.DataPresenter
{
    /// <summary>
    /// Base of the data grids.
    /// </summary>
    public class DataPresenterBase : Control
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(
            nameof(DataSource), typeof(IEnumerable), typeof(DataPresenterBase),
            new PropertyMetadata(null, (d, e) => ((DataPresenterBase)d).OnDataSourceChanged()));

        public static readonly DependencyProperty SelectedDataItemsProperty = DependencyProperty.Register(
            nameof(SelectedDataItems), typeof(object[]), typeof(DataPresenterBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DataPresenterBase)d).OnSelectedDataItemsChanged()));

        public static readonly RoutedEvent ExecutingCommandEvent = EventManager.RegisterRoutedEvent(
            nameof(ExecutingCommand), RoutingStrategy.Bubble, typeof(EventHandler<ExecutingCommandEventArgs>), typeof(DataPresenterBase));

        private readonly ObservableCollection<Record> _records = new ObservableCollection<Record>();
        private Record _activeRecord;
        private bool _syncingSelection;

        public DataPresenterBase()
        {
            Records = new ReadOnlyObservableCollection<Record>(_records);
            FieldLayouts = new ObservableCollection<FieldLayout>();
            FieldLayoutSettings = new FieldLayoutSettings();
            SelectedItems = new SelectedItemHolder();
            // Selection changes here only update SelectedDataItems; SelectedItemsChanged is never
            // raised in this stub, while the real grid raises it whenever its selection changes.
            SelectedItems.Records.CollectionChanged += (sender, e) => OnSelectedRecordsChanged();
            GroupByArea = new GroupByArea();
            RecordManager = new RecordManager(this);
        }

        /// <summary>
        /// Of these events the stub raises only DataSourceChanged, FieldLayoutInitialized,
        /// RecordUpdated, the three edit-mode events, InitializeRecord, CellActivated and
        /// RecordActivated; the rest are never raised, unlike the real grid, which raises them on
        /// deleting, sorting, grouping, expanding and so on.
        /// </summary>
        public event EventHandler DataSourceChanged;
        public event EventHandler<FieldLayoutInitializedEventArgs> FieldLayoutInitialized;
        public event EventHandler<SelectedItemsChangedEventArgs> SelectedItemsChanged;
        public event EventHandler<RecordsDeletingEventArgs> RecordsDeleting;
        public event EventHandler<RecordAddedEventArgs> RecordAdded;
        public event EventHandler<RecordUpdatedEventArgs> RecordUpdated;
        public event EventHandler<EditModeStartedEventArgs> EditModeStarted;
        public event EventHandler<EditModeEndingEventArgs> EditModeEnding;
        public event EventHandler<EditModeEndedEventArgs> EditModeEnded;
        public event EventHandler<InitializeRecordEventArgs> InitializeRecord;
        public event EventHandler<ClipboardOperationErrorEventArgs> ClipboardOperationError;
        public event EventHandler<CellChangedEventArgs> CellChanged;
        public event EventHandler<CellActivatedEventArgs> CellActivated;
        public event EventHandler<RecordActivatedEventArgs> RecordActivated;
        public event EventHandler<SortedEventArgs> Sorted;
        public event EventHandler<GroupedEventArgs> Grouped;
        public event EventHandler<RecordExpandedEventArgs> RecordExpanded;
        public event EventHandler<RecordCollapsedEventArgs> RecordCollapsed;
        public event EventHandler<RecordsInViewChangedEventArgs> RecordsInViewChanged;

        /// <summary>Raised before one of the grid's commands runs; a routed event that bubbles.</summary>
        public event EventHandler<ExecutingCommandEventArgs> ExecutingCommand
        {
            add { AddHandler(ExecutingCommandEvent, value); }
            remove { RemoveHandler(ExecutingCommandEvent, value); }
        }

        /// <summary>The items shown, one record each.</summary>
        public IEnumerable DataSource
        {
            get { return (IEnumerable)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        /// <summary>The records, one for each item of <see cref="DataSource"/>.</summary>
        public ReadOnlyObservableCollection<Record> Records { get; }

        /// <summary>The field layouts; the first is the default.</summary>
        public ObservableCollection<FieldLayout> FieldLayouts { get; }

        /// <summary>The field layout of the records.</summary>
        public FieldLayout DefaultFieldLayout
        {
            get { return FieldLayouts.FirstOrDefault(); }
        }

        /// <summary>Settings of the field layouts.</summary>
        public FieldLayoutSettings FieldLayoutSettings { get; set; }

        /// <summary>The selected records.</summary>
        public SelectedItemHolder SelectedItems { get; }

        /// <summary>The data items of the selected records; setting it selects the records of the given items.</summary>
        public object[] SelectedDataItems
        {
            get { return (object[])GetValue(SelectedDataItemsProperty); }
            set { SetValue(SelectedDataItemsProperty, value); }
        }

        /// <summary>Manages the records.</summary>
        public RecordManager RecordManager { get; }

        /// <summary>The group-by area.</summary>
        public GroupByArea GroupByArea { get; }

        /// <summary>The active record.</summary>
        public Record ActiveRecord
        {
            get { return _activeRecord; }
            // Only the stub itself sets ActiveRecord and ActiveCell, through the cell-move
            // commands; the real grid lets calling code set both directly.
            private set
            {
                if (_activeRecord == value)
                    return;
                _activeRecord = value;
                ActiveCell = null;
                RecordActivated?.Invoke(this, new RecordActivatedEventArgs());
            }
        }

        /// <summary>The data item of the active record.</summary>
        public object ActiveDataItem
        {
            get { return (ActiveRecord as DataRecord)?.DataItem; }
        }

        /// <summary>The active cell.</summary>
        public Cell ActiveCell { get; private set; }

        /// <summary>
        /// Runs one of the <see cref="DataPresenterCommands"/> on the active record and cell, after raising
        /// <see cref="ExecutingCommand"/>; returns false when a handler cancelled it.
        /// </summary>
        public bool ExecuteCommand(RoutedCommand command)
        {
            var args = new ExecutingCommandEventArgs(command) { RoutedEvent = ExecutingCommandEvent };
            RaiseEvent(args);
            if (args.Cancel)
                return false;

            // Only the cell moves, the edit-mode commands and CommitChangesToActiveRecord do
            // anything here; any other command does nothing yet still returns true, where the real
            // grid runs it.
            if (command == DataPresenterCommands.CellLeft)
                MoveActiveCell(0, -1);
            else if (command == DataPresenterCommands.CellRight)
                MoveActiveCell(0, 1);
            else if (command == DataPresenterCommands.CellBelow)
                MoveActiveCell(1, 0);
            else if (command == DataPresenterCommands.StartEditMode)
            {
                // Edit mode starts without an EditModeStarting event; the real grid raises that
                // first and lets a handler cancel it.
                if (ActiveCell != null && !ActiveCell.IsInEditMode)
                {
                    ActiveCell.IsInEditMode = true;
                    EditModeStarted?.Invoke(this, new EditModeStartedEventArgs());
                }
            }
            else if (command == DataPresenterCommands.EndEditModeAndCommitRecord || command == DataPresenterCommands.EndEditModeAndDiscardChanges)
                EndEditMode(command == DataPresenterCommands.EndEditModeAndDiscardChanges);
            else if (command == DataPresenterCommands.CommitChangesToActiveRecord)
            {
                if (ActiveRecord is DataRecord dataRecord)
                    RecordUpdated?.Invoke(this, new RecordUpdatedEventArgs(dataRecord));
            }
            return true;
        }

        /// <summary>
        /// The cancel flag is ignored, so discarding ends edit mode just as committing does and
        /// restores nothing, whereas the real grid puts back the cell's old value on discard.
        /// </summary>
        private void EndEditMode(bool cancel)
        {
            var cell = ActiveCell;
            if (cell == null || !cell.IsInEditMode)
                return;
            var editor = CellValuePresenter.FromCell(cell).Editor;
            var ending = new EditModeEndingEventArgs();
            EditModeEnding?.Invoke(this, ending);
            if (ending.Cancel)
                return;
            cell.IsInEditMode = false;
            EditModeEnded?.Invoke(this, new EditModeEndedEventArgs(editor));
        }

        private void MoveActiveCell(int rowStep, int fieldStep)
        {
            var layout = DefaultFieldLayout;
            if (layout == null || layout.Fields.Count == 0 || _records.Count == 0)
                return;
            EndEditMode(false);
            int row = ActiveRecord == null ? 0 : ActiveRecord.Index;
            int field = ActiveCell == null ? 0 : Math.Max(0, ActiveCell.Field.Index);
            row = Math.Max(0, Math.Min(_records.Count - 1, row + rowStep));
            field = Math.Max(0, Math.Min(layout.Fields.Count - 1, field + fieldStep));
            ActiveRecord = _records[row];
            ActiveCell = new Cell(ActiveRecord, layout.Fields[field]);
            CellActivated?.Invoke(this, new CellActivatedEventArgs());
        }

        /// <summary>
        /// Records are rebuilt only when the DataSource property itself is replaced; adds and
        /// removes in a bound collection are not followed here, as they are by the real grid.
        /// </summary>
        private void OnDataSourceChanged()
        {
            _records.Clear();
            SelectedItems.Records.Clear();
            _activeRecord = null;
            ActiveCell = null;
            if (DataSource != null)
            {
                int index = 0;
                foreach (object item in DataSource)
                {
                    var record = new DataRecord(this, index++, item);
                    _records.Add(record);
                }
                if (FieldLayouts.Count == 0)
                {
                    FieldLayouts.Add(new FieldLayout { DataPresenter = this });
                    FieldLayoutInitialized?.Invoke(this, new FieldLayoutInitializedEventArgs(DefaultFieldLayout));
                }
                foreach (var record in _records)
                    InitializeRecord?.Invoke(this, new InitializeRecordEventArgs(record));
            }
            DataSourceChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnSelectedRecordsChanged()
        {
            if (_syncingSelection)
                return;
            _syncingSelection = true;
            SetCurrentValue(SelectedDataItemsProperty, SelectedItems.Records.OfType<DataRecord>().Select(r => r.DataItem).ToArray());
            _syncingSelection = false;
        }

        private void OnSelectedDataItemsChanged()
        {
            if (_syncingSelection)
                return;
            _syncingSelection = true;
            SelectedItems.Records.Clear();
            var items = SelectedDataItems ?? new object[0];
            foreach (var record in _records.OfType<DataRecord>().Where(r => items.Contains(r.DataItem)))
                SelectedItems.Records.Add(record);
            _syncingSelection = false;
        }

        /// <summary>
        /// The grid's selection.
        /// </summary>
        public class SelectedItemHolder
        {
            /// <summary>The selected records.</summary>
            public ObservableCollection<Record> Records { get; } = new ObservableCollection<Record>();
        }
    }

    /// <summary>
    /// Manages the records of a grid.
    /// </summary>
    public class RecordManager
    {
        private readonly DataPresenterBase _dataPresenter;

        internal RecordManager(DataPresenterBase dataPresenter)
        {
            _dataPresenter = dataPresenter;
        }

        /// <summary>
        /// Commits the add record when it is active, ending its edit; this grid makes no add record, so there is
        /// only the edit to end.
        /// </summary>
        public void CommitAddRecord()
        {
            var active = _dataPresenter.ActiveRecord;
            if (active != null && active.IsAddRecord)
                _dataPresenter.ExecuteCommand(DataPresenterCommands.EndEditModeAndCommitRecord);
        }
    }

    /// <summary>
    /// A data grid.
    /// </summary>
    public class XamDataGrid : DataPresenterBase
    {
    }
}
