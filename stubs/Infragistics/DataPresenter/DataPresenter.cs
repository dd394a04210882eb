// Stand-in for Infragistics.Windows.DataPresenter (Infragistics WPF data presenter): the data grid with its field
// layouts, fields, records, cells, filters and commands, as plain WPF controls and classes. Records are made from
// the items of the data source; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Controls.Events;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;

namespace Infragistics.Windows.DataPresenter
{
    /// <summary>How a field reaches its value in the data item.</summary>
    public enum BindingType
    {
        /// <summary>Through the field's name.</summary>
        UseNameBinding,

        /// <summary>Not bound to the data item.</summary>
        Unbound,

        /// <summary>Through the property path of the field's <see cref="Field.AlternateBinding"/>.</summary>
        PropertyPathBinding,

        /// <summary>Through the field's <see cref="Field.AlternateBinding"/>.</summary>
        UseAlternateBinding
    }

    /// <summary>What a click on a cell does.</summary>
    public enum CellClickAction
    {
        /// <summary>The grid's default.</summary>
        Default,

        /// <summary>The cell enters edit mode when it may be edited.</summary>
        EnterEditModeIfAllowed
    }

    /// <summary>Where a field is pinned while the grid scrolls.</summary>
    public enum FixedFieldLocation
    {
        /// <summary>Not pinned.</summary>
        Scrollable,

        /// <summary>Pinned to the near side.</summary>
        FixedToNearSide,

        /// <summary>Pinned to the near edge.</summary>
        FixedToNearEdge
    }

    /// <summary>The unit of a <see cref="FieldLength"/>.</summary>
    public enum FieldLengthUnitType
    {
        /// <summary>Device-independent pixels.</summary>
        Pixel,

        /// <summary>Sized to the content.</summary>
        Auto,

        /// <summary>A share of the remaining space.</summary>
        Star,

        /// <summary>A share of the remaining space, up to a maximum.</summary>
        StarWithMaximum,

        /// <summary>A share of the remaining space, weighted by the value.</summary>
        StarWeighted
    }

    /// <summary>What a record filter does with the records it filters out.</summary>
    public enum RecordFilterAction
    {
        /// <summary>The records are hidden.</summary>
        Hide
    }

    /// <summary>When an edited cell value is written to the data item.</summary>
    public enum DataItemUpdateTrigger
    {
        /// <summary>On every change of the cell's value.</summary>
        OnCellValueChange
    }

    /// <summary>What <see cref="Field.PerformAutoSize"/> measures.</summary>
    public enum FieldAutoSizeOptions
    {
        /// <summary>The label and the cells.</summary>
        All
    }

    /// <summary>Which records <see cref="Field.PerformAutoSize"/> measures.</summary>
    public enum FieldAutoSizeScope
    {
        /// <summary>Every record.</summary>
        AllRecords
    }

    /// <summary>Why a clipboard operation failed.</summary>
    public enum ClipboardError
    {
        /// <summary>A value was to be pasted into a read-only cell.</summary>
        ReadOnlyCell
    }

    /// <summary>
    /// A width or height of a field.
    /// </summary>
    public struct FieldLength
    {
        public FieldLength(double value, FieldLengthUnitType unitType)
        {
            Value = value;
            UnitType = unitType;
        }

        internal double Value { get; }

        internal FieldLengthUnitType UnitType { get; }
    }

    /// <summary>
    /// Settings of a field.
    /// </summary>
    public class FieldSettings : DependencyObject
    {
        /// <summary>What a click on a cell does.</summary>
        public CellClickAction CellClickAction { get; set; }

        /// <summary>The type values are edited as.</summary>
        public Type EditAsType { get; set; }

        /// <summary>Whether the values may be edited; null for the layout's default.</summary>
        public bool? AllowEdit { get; set; }

        /// <summary>The style of the column header.</summary>
        public Style LabelPresenterStyle { get; set; }

        /// <summary>The style of the editor of the values.</summary>
        public Style EditorStyle { get; set; }

        /// <summary>The alignment of the header text.</summary>
        public TextAlignment? LabelTextAlignment { get; set; }

        /// <summary>When edited values are written to the data item.</summary>
        public DataItemUpdateTrigger? DataItemUpdateTrigger { get; set; }

        /// <summary>The largest height of a cell.</summary>
        public double CellMaxHeight { get; set; } = double.PositiveInfinity;
    }

    /// <summary>
    /// Settings of the grid's field layouts.
    /// </summary>
    public class FieldLayoutSettings : DependencyObject
    {
        /// <summary>What the record filters do with filtered-out records.</summary>
        public RecordFilterAction FilterAction { get; set; }

        /// <summary>Whether the grid offers a record for adding a new item; null for the default (no).</summary>
        public bool? AllowAddNew { get; set; }
    }

    /// <summary>
    /// A column of the grid: one value of each data item.
    /// </summary>
    public class Field : DependencyObject
    {
        private FieldSettings _settings;

        /// <summary>The field's name: the data item's property it shows unless a binding is given.</summary>
        public string Name { get; set; }

        /// <summary>The column header.</summary>
        public object Label { get; set; }

        /// <summary>How the value is reached in the data item.</summary>
        public BindingType BindingType { get; set; }

        /// <summary>The binding to the value, used unless <see cref="BindingType"/> is <see cref="DataPresenter.BindingType.UseNameBinding"/>.</summary>
        public BindingBase AlternateBinding { get; set; }

        /// <summary>The column width.</summary>
        public FieldLength Width { get; set; }

        /// <summary>The cell height.</summary>
        public FieldLength Height { get; set; }

        /// <summary>The type of the values.</summary>
        public Type DataType { get; set; }

        /// <summary>Whether the column is shown.</summary>
        public Visibility Visibility { get; set; }

        /// <summary>Where the column is pinned.</summary>
        public FixedFieldLocation FixedLocation { get; set; }

        /// <summary>The horizontal alignment of the values.</summary>
        public HorizontalAlignment? HorizontalContentAlignment { get; set; }

        /// <summary>The style of the editor of the values.</summary>
        public Style EditorStyle { get; set; }

        /// <summary>The style of the cells.</summary>
        public Style CellValuePresenterStyle { get; set; }

        /// <summary>Whether the values may be edited; null for the layout's default.</summary>
        public bool? AllowEdit { get; set; }

        /// <summary>The row of the field in the layout's grid of fields.</summary>
        public int Row { get; set; }

        /// <summary>The column of the field in the layout's grid of fields.</summary>
        public int Column { get; set; }

        /// <summary>How many columns of the layout's grid the field spans.</summary>
        public int ColumnSpan { get; set; } = 1;

        /// <summary>The field's settings.</summary>
        public FieldSettings Settings
        {
            get { return _settings ?? (_settings = new FieldSettings()); }
            set { _settings = value; }
        }

        /// <summary>The field's position in its layout.</summary>
        public int Index
        {
            get { return Owner == null ? -1 : Owner.Fields.IndexOf(this); }
        }

        internal FieldLayout Owner { get; set; }

        /// <summary>
        /// Sets <see cref="Width"/> to fit the longest text of the label and the values of the grid's records.
        /// </summary>
        public void PerformAutoSize(FieldAutoSizeOptions options, FieldAutoSizeScope scope)
        {
            const double CharacterWidth = 7.0, Padding = 8.0;
            int longest = Convert.ToString(Label)?.Length ?? 0;
            var grid = Owner?.DataPresenter;
            if (grid != null)
            {
                foreach (var record in grid.Records.OfType<DataRecord>())
                    longest = Math.Max(longest, Convert.ToString(ValueOf(record.DataItem))?.Length ?? 0);
            }
            Width = new FieldLength(longest * CharacterWidth + Padding, FieldLengthUnitType.Pixel);
        }

        /// <summary>
        /// The field's value in a data item.
        /// </summary>
        internal object ValueOf(object dataItem)
        {
            if (dataItem == null || BindingType == BindingType.Unbound)
                return null;
            string path = BindingType != BindingType.UseNameBinding && AlternateBinding is Binding b ? b.Path?.Path : Name;
            if (string.IsNullOrEmpty(path))
                return null;
            var evaluator = new ValueEvaluator();
            BindingOperations.SetBinding(evaluator, ValueEvaluator.ValueProperty, new Binding(path) { Source = dataItem, Mode = BindingMode.OneTime });
            return evaluator.GetValue(ValueEvaluator.ValueProperty);
        }

        private sealed class ValueEvaluator : DependencyObject
        {
            internal static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
                "Value", typeof(object), typeof(ValueEvaluator));
        }
    }

    /// <summary>
    /// The fields of a layout, also reached by name.
    /// </summary>
    public class FieldCollection : ObservableCollection<Field>
    {
        private readonly FieldLayout _owner;

        internal FieldCollection(FieldLayout owner)
        {
            _owner = owner;
        }

        /// <summary>The field of the given name; null when there is none.</summary>
        public Field this[string name]
        {
            get { return this.FirstOrDefault(f => f.Name == name); }
        }

        protected override void InsertItem(int index, Field item)
        {
            item.Owner = _owner;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Owner = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var f in this)
                f.Owner = null;
            base.ClearItems();
        }
    }

    /// <summary>
    /// A filter on the values of one field.
    /// </summary>
    public class RecordFilter
    {
        /// <summary>The name of the filtered field.</summary>
        public string FieldName { get; set; }

        /// <summary>The conditions a value must all meet.</summary>
        public ObservableCollection<ComparisonCondition> Conditions { get; } = new ObservableCollection<ComparisonCondition>();
    }

    /// <summary>
    /// The fields and record filters of the grid's records.
    /// </summary>
    public class FieldLayout
    {
        public FieldLayout()
        {
            Fields = new FieldCollection(this);
        }

        /// <summary>The fields.</summary>
        public FieldCollection Fields { get; }

        /// <summary>The record filters.</summary>
        public ObservableCollection<RecordFilter> RecordFilters { get; } = new ObservableCollection<RecordFilter>();

        internal DataPresenterBase DataPresenter { get; set; }
    }

    /// <summary>
    /// A record of the grid.
    /// </summary>
    public class Record
    {
        internal Record(DataPresenterBase dataPresenter, int index)
        {
            DataPresenter = dataPresenter;
            Index = index;
        }

        internal DataPresenterBase DataPresenter { get; }

        /// <summary>The record's position among the grid's records.</summary>
        public int Index { get; internal set; }

        /// <summary>Whether the record is a special one (such as the add or filter record) rather than a data record.</summary>
        public virtual bool IsSpecialRecord
        {
            get { return false; }
        }

        /// <summary>Whether this is the record for adding a new item.</summary>
        public virtual bool IsAddRecord
        {
            get { return false; }
        }

        /// <summary>Any object the application keeps with the record.</summary>
        public object Tag { get; set; }
    }

    /// <summary>
    /// A record showing one data item.
    /// </summary>
    public class DataRecord : Record
    {
        internal DataRecord(DataPresenterBase dataPresenter, int index, object dataItem)
            : base(dataPresenter, index)
        {
            DataItem = dataItem;
        }

        /// <summary>The data item.</summary>
        public object DataItem { get; }

        /// <summary>The data item's position in the data source.</summary>
        public int DataItemIndex
        {
            get { return Index; }
        }

        /// <summary>
        /// Drops the pending edit of the record's active cell.
        /// </summary>
        public void CancelUpdate()
        {
            if (DataPresenter.ActiveRecord == this)
                DataPresenter.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
        }
    }

    /// <summary>
    /// A cell: one field of one record.
    /// </summary>
    public class Cell
    {
        private CellValuePresenter _presenter;

        internal Cell(Record record, Field field)
        {
            Record = record;
            Field = field;
        }

        /// <summary>The cell's record.</summary>
        public Record Record { get; }

        /// <summary>The cell's field.</summary>
        public Field Field { get; }

        /// <summary>Whether the cell is being edited.</summary>
        public bool IsInEditMode { get; internal set; }

        internal CellValuePresenter Presenter
        {
            get { return _presenter ?? (_presenter = new CellValuePresenter(this)); }
        }
    }

    /// <summary>
    /// A cell of the filter record.
    /// </summary>
    public class FilterCell : Cell
    {
        internal FilterCell(Record record, Field field)
            : base(record, field)
        {
        }
    }

    /// <summary>
    /// Shows the value of a cell through an editor.
    /// </summary>
    public class CellValuePresenter : Control
    {
        private readonly Cell _cell;

        internal CellValuePresenter(Cell cell)
        {
            _cell = cell;
            Editor = new XamTextEditor { Value = Value };
        }

        /// <summary>The presenter of the cell.</summary>
        public static CellValuePresenter FromCell(Cell cell)
        {
            return cell?.Presenter;
        }

        /// <summary>The editor that shows and edits the value.</summary>
        public ValueEditor Editor { get; }

        /// <summary>The cell's value.</summary>
        public object Value
        {
            get { return _cell.Field.ValueOf((_cell.Record as DataRecord)?.DataItem); }
        }

        /// <summary>The cell's record.</summary>
        public Record Record
        {
            get { return _cell.Record; }
        }

        /// <summary>The cell's field.</summary>
        public Field Field
        {
            get { return _cell.Field; }
        }

        /// <summary>The grid of the cell.</summary>
        public DataPresenterBase DataPresenter
        {
            get { return _cell.Record.DataPresenter; }
        }

        /// <summary>Whether the cell is being edited.</summary>
        public bool IsInEditMode
        {
            get { return _cell.IsInEditMode; }
        }
    }

    /// <summary>
    /// Shows a record.
    /// </summary>
    public class RecordPresenter : Control
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Record, RecordPresenter> Presenters =
            new System.Runtime.CompilerServices.ConditionalWeakTable<Record, RecordPresenter>();

        /// <summary>The presenter of the record.</summary>
        public static RecordPresenter FromRecord(Record record)
        {
            return record == null ? null : Presenters.GetValue(record, r => r is DataRecord ? new DataRecordPresenter() : new RecordPresenter());
        }
    }

    /// <summary>
    /// Shows a data record.
    /// </summary>
    public class DataRecordPresenter : RecordPresenter
    {
    }

    /// <summary>
    /// The group-by area above the grid.
    /// </summary>
    public class GroupByArea : Control
    {
        /// <summary>Occurs when the area collapses.</summary>
        public event RoutedEventHandler Collapsed;

        /// <summary>Occurs when the area expands.</summary>
        public event RoutedEventHandler Expanded;
    }

    /// <summary>
    /// Commands of the grid.
    /// </summary>
    public static class DataPresenterCommands
    {
        public static readonly RoutedCommand CellBelow = new RoutedCommand(nameof(CellBelow), typeof(DataPresenterCommands));
        public static readonly RoutedCommand CellLeft = new RoutedCommand(nameof(CellLeft), typeof(DataPresenterCommands));
        public static readonly RoutedCommand CellRight = new RoutedCommand(nameof(CellRight), typeof(DataPresenterCommands));
        public static readonly RoutedCommand CommitChangesToActiveRecord = new RoutedCommand(nameof(CommitChangesToActiveRecord), typeof(DataPresenterCommands));
        public static readonly RoutedCommand EndEditModeAndCommitRecord = new RoutedCommand(nameof(EndEditModeAndCommitRecord), typeof(DataPresenterCommands));
        public static readonly RoutedCommand EndEditModeAndDiscardChanges = new RoutedCommand(nameof(EndEditModeAndDiscardChanges), typeof(DataPresenterCommands));
        public static readonly RoutedCommand Paste = new RoutedCommand(nameof(Paste), typeof(DataPresenterCommands));
        public static readonly RoutedCommand StartEditMode = new RoutedCommand(nameof(StartEditMode), typeof(DataPresenterCommands));
    }
}
