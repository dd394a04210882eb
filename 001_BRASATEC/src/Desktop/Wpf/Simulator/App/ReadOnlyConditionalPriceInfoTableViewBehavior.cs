/*
 * Attached behavior that rebuilds a `XamDataGridEx`'s columns from the dynamic member names of the
 * first data row. On attach it looks up a read-only cell style. On each field layout
 * initialization it posts work to the dispatcher that replaces the fields. Three reserved names
 * get special treatment, the other names become read-only text columns, and a record filter hides
 * rows whose `ALTSPEC@INTERNAL` value is true. Changing the data source clears the default
 * layout's fields, so the next rebuild starts empty.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Microsoft.Xaml.Behaviors;
using BRASATEC.Desktop.Wpf.InfragisticsExtensions;
using Trace = System.Diagnostics.Trace;
using BRASATEC.Desktop.Wpf.Application;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    [ExcludeFromCodeCoverage]
    class ReadOnlyConditionalPriceInfoTableViewBehavior : Behavior<XamDataGridEx>
    {
        /// <summary>
        /// A cell style from the grid's resources, looked up once on attach and applied to the
        /// read-only columns.
        /// </summary>
        private Style _readonlystyle;
        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.FieldLayoutInitialized += this.FieldLayoutInitialized;
            this.AssociatedObject.DataSourceChanged += DataSourceChanged;
            // `FindResource` throws if the key cannot be found, so the style must be reachable
            // from the grid by the time the behavior attaches.
            _readonlystyle =
                (Style)AssociatedObject.FindResource("CellValuePresenterReadOnlyStyle");

        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            // Removing both handlers stops a detached behavior from rebuilding this grid's
            // columns.
            this.AssociatedObject.FieldLayoutInitialized -= this.FieldLayoutInitialized;
            this.AssociatedObject.DataSourceChanged -= DataSourceChanged;
        }

        private void FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            // Deferred through the dispatcher, so the field list is rebuilt after this event
            // handler has returned rather than inside it.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (sender is not XamDataGridEx grid || grid.DataSource == null)
                {
                    return;
                }

                // Columns come only from the first row. An empty source, or a first row that is
                // not a `DynamicObject`, leaves the existing fields untouched.
                var tableFirstRow = grid.DataSource.Cast<object>().FirstOrDefault() as DynamicObject;
                if (tableFirstRow == null)
                {
                    return;
                }

                var names = tableFirstRow.GetDynamicMemberNames().ToList();

                e.FieldLayout.Fields.Clear();
                foreach (var name in names)
                {
                    // `SELECTED@INTERNAL` never becomes a column.
                    if (name != "SELECTED@INTERNAL")
                    {
                        //default
                        var field = new Field
                        {
                            Name = name,
                            Label = name,
                            BindingType = BindingType.UseAlternateBinding,
                            AlternateBinding = new Binding($"[{name.Replace("^", "^^").Replace(",", "^,")}]")
                            {
                                Mode = BindingMode.TwoWay
                            },
                            Width = new FieldLength(1, FieldLengthUnitType.Auto)
                        };

                        // The field above binds two-way through the row's indexer. In the name,
                        // '^' is doubled and ',' gets a '^' prefix, so the path parser reads the
                        // name as one key; for example, the name a,b becomes the path [a^,b].
                        var item = field;

                        // special columns 
                        if (name == "DISPLAYTEXT@INTERNAL")
                        {
                            // This column keeps the default auto width and is drawn with the
                            // read-only style.
                            item.Label = "Displayed Text";
                            item.DataType = typeof(string);
                            item.Settings.AllowEdit = false;
                            item.CellValuePresenterStyle = _readonlystyle;
                        }
                        else if (name == "VALUE@INTERNAL")
                        {
                            // This is the only visible column whose editing this code does not
                            // switch off. It is edited as a string and right-aligned.
                            item.Label = "Value";
                            item.DataType = typeof(string);

                            item.Settings.EditAsType = typeof(string);

                            item.HorizontalContentAlignment = HorizontalAlignment.Right;
                        }
                        else if (name == "ALTSPEC@INTERNAL")
                        {
                            // The field stays in the layout, collapsed, because the record filter
                            // below reads its value.
                            item.DataType = typeof(bool);
                            item.AllowEdit = false;
                            item.Visibility = Visibility.Collapsed;

                        }
                        else
                        {
                            // Every other member becomes a read-only text column. Star width lets
                            // these columns share the remaining space.
                            item.DataType = typeof(string);
                            item.Settings.AllowEdit = false;
                            item.CellValuePresenterStyle = _readonlystyle;
                            item.Width = new FieldLength(1, FieldLengthUnitType.Star);
                            
                        }

                        // A click enters edit mode only where the field allows it, so the columns
                        // made read-only above open no editor.
                        item.Settings.CellClickAction = CellClickAction.EnterEditModeIfAllowed; //allow editing
                        e.FieldLayout.Fields.Add(item);
                    }
                }

                // The filters are cleared before one is added, so repeated initializations still
                // leave a single filter.
                grid.DefaultFieldLayout.RecordFilters.Clear();
                // `Hide` removes filtered-out records from view rather than only marking them.
                grid.FieldLayoutSettings.FilterAction = RecordFilterAction.Hide;
                // Only records whose `ALTSPEC@INTERNAL` equals false stay visible; a row with true
                // is hidden.
                var filter = new RecordFilter() { FieldName = "ALTSPEC@INTERNAL" };
                filter.Conditions.Add(new Infragistics.Windows.Controls.ComparisonCondition()
                    { ComparisonOperator = Infragistics.Windows.Controls.ComparisonOperator.Equals, CompareValue = false });
                grid.DefaultFieldLayout.RecordFilters.Add(filter);

                e.Handled = true;
                Trace.WriteLine("Field Layouts Initialized");
            }));
        }

        /// <summary>
        /// Clearing on a source change drops the previous table's columns. The layout
        /// initialization handler is what fills them again.
        /// </summary>
        private void DataSourceChanged(object sender, EventArgs e)
        {
            (sender as XamDataGridEx)?.DefaultFieldLayout.Fields.Clear();
        }
    }
}
