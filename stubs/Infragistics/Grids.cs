// Stand-in for Infragistics.Controls.Grids (Infragistics WPF XamGrid): a grid of rows over an items source, with
// text columns, row selection and a cell-clicked event, as a plain WPF control.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Infragistics.Controls.Grids
{
    /// <summary>
    /// How many rows can be selected.
    /// </summary>
    public enum SelectionType
    {
        /// <summary>No selection.</summary>
        None,

        /// <summary>One row.</summary>
        Single,

        /// <summary>Several rows.</summary>
        Multiple
    }

    /// <summary>
    /// A row of a <see cref="XamGrid"/>: one item of its items source.
    /// </summary>
    public class Row
    {
        internal Row(int index, object data)
        {
            Index = index;
            Data = data;
        }

        /// <summary>The row's position in the grid.</summary>
        public int Index { get; }

        /// <summary>The item shown by the row.</summary>
        public object Data { get; }
    }

    /// <summary>
    /// The grid's selection settings and selected rows.
    /// </summary>
    public class SelectionSettings : DependencyObject
    {
        /// <summary>How many rows can be selected.</summary>
        public SelectionType RowSelection { get; set; }

        /// <summary>The selected rows.</summary>
        public ObservableCollection<Row> SelectedRows { get; } = new ObservableCollection<Row>();
    }

    /// <summary>
    /// A column showing one property of the items as text.
    /// </summary>
    public class TextColumn : DependencyObject
    {
        /// <summary>The property the column shows.</summary>
        public string Key { get; set; }

        /// <summary>The column header.</summary>
        public string HeaderText { get; set; }
    }

    /// <summary>
    /// Arguments of <see cref="XamGrid.CellClicked"/>.
    /// </summary>
    public class CellClickedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A grid over an items source.
    /// </summary>
    public class XamGrid : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(IEnumerable), typeof(XamGrid),
            new PropertyMetadata(null, (d, e) => ((XamGrid)d).BuildRows()));

        private readonly ObservableCollection<Row> _rows = new ObservableCollection<Row>();

        public XamGrid()
        {
            Rows = new ReadOnlyObservableCollection<Row>(_rows);
            SelectionSettings = new SelectionSettings();
        }

        /// <summary>
        /// Occurs when a cell is clicked.
        /// </summary>
        public event EventHandler<CellClickedEventArgs> CellClicked;

        /// <summary>The items the rows show.</summary>
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>Whether a column is made for each property of the items.</summary>
        public bool AutoGenerateColumns { get; set; } = true;

        /// <summary>The grid's columns.</summary>
        public ObservableCollection<TextColumn> Columns { get; } = new ObservableCollection<TextColumn>();

        /// <summary>The selection settings and selected rows.</summary>
        public SelectionSettings SelectionSettings { get; set; }

        /// <summary>The rows, one for each item of <see cref="ItemsSource"/>.</summary>
        public ReadOnlyObservableCollection<Row> Rows { get; }

        /// <summary>The item of the selected row.</summary>
        public object ActiveItem
        {
            get { return SelectionSettings.SelectedRows.Count > 0 ? SelectionSettings.SelectedRows[0].Data : null; }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            CellClicked?.Invoke(this, new CellClickedEventArgs());
        }

        private void BuildRows()
        {
            _rows.Clear();
            SelectionSettings.SelectedRows.Clear();
            if (ItemsSource == null)
                return;
            int index = 0;
            foreach (object item in ItemsSource)
                _rows.Add(new Row(index++, item));
        }
    }
}
