/*
 * Rebuilds the columns of an attached pricing grid from the member names of its dynamic rows, so
 * the columns follow whatever keys the data carries rather than a fixed layout. When the grid
 * raises FieldLayoutInitialized, the handler queues work on the dispatcher that reads the names,
 * clears the layout's fields and adds one string field per name; three configurable keys become
 * labelled Cost, Price and Base Price columns. DataSourceChanged clears the default layout's
 * fields first, so the next initialization starts from an empty layout. Both handlers are wired in
 * OnAttached and removed in OnDetaching, so the grid keeps no reference to a detached behavior.
 */
using Infragistics.Windows.DataPresenter;
using Microsoft.Xaml.Behaviors;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.InfragisticsExtensions;


namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    [ExcludeFromCodeCoverage]
    internal class PricingInfoTableViewBehavior : Behavior<XamDataGridEx>
    {
        #region Constants

        /// <summary>
        /// Member name shown as the "Cost" column, which sets no AllowEdit of its own; it is
        /// matched against each dynamic member name by exact, case-sensitive string equality.
        /// </summary>
        public static readonly DependencyProperty CostColumnKeyProperty =
            DependencyProperty.Register("CostColumnKey", typeof(String), typeof(PricingInfoTableViewBehavior), new PropertyMetadata("COST@INTERNAL"));

        /// <summary>
        /// Member name shown as the "Price" column, which, like Cost, sets no AllowEdit of its own.
        /// </summary>
        public static readonly DependencyProperty PriceColumnKeyProperty =
            DependencyProperty.Register("PriceColumnKey", typeof(String), typeof(PricingInfoTableViewBehavior), new PropertyMetadata("PRICE@INTERNAL"));

        /// <summary>
        /// Member name shown as the read-only "Base Price" column, which reuses the price label
        /// style.
        /// </summary>
        public static readonly DependencyProperty BasePriceColumnKeyProperty =
            DependencyProperty.Register("BasePriceColumnKey", typeof(String), typeof(PricingInfoTableViewBehavior), new PropertyMetadata("BASEPRICE@INTERNAL"));

        /// <summary>
        /// Optional header style for the Price and Base Price columns; when it is null, the grid's
        /// default label style applies.
        /// </summary>
        public static readonly DependencyProperty PriceColumnLabelPresenterStyleProperty =
            DependencyProperty.Register("PriceColumnLabelPresenterStyle", typeof(Style), typeof(PricingInfoTableViewBehavior), new PropertyMetadata(null));

        /// <summary>
        /// Optional header style for the Cost column; when it is null, the default applies.
        /// </summary>
        public static readonly DependencyProperty CostColumnLabelPresenterStyleProperty =
            DependencyProperty.Register("CostColumnLabelPresenterStyle", typeof(Style), typeof(PricingInfoTableViewBehavior), new PropertyMetadata(null));

        #endregion

        #region Properties
        public String CostColumnKey
        {
            get
            {
                return (String)GetValue(CostColumnKeyProperty);
            }
            set
            {
                SetValue(CostColumnKeyProperty, value);
            }
        }

        public String PriceColumnKey
        {
            get
            {
                return (String)GetValue(PriceColumnKeyProperty);
            }
            set
            {
                SetValue(PriceColumnKeyProperty, value);
            }
        }

        public String BasePriceColumnKey
        {
            get
            {
                return (String)GetValue(BasePriceColumnKeyProperty);
            }
            set
            {
                SetValue(BasePriceColumnKeyProperty, value);
            }
        }

        public Style PriceColumnLabelPresenterStyle
        {
            get
            {
                return (Style)GetValue(PriceColumnLabelPresenterStyleProperty);
            }
            set
            {
                SetValue(PriceColumnLabelPresenterStyleProperty, value);
            }
        }

        public Style CostColumnLabelPresenterStyle
        {
            get
            {
                return (Style)GetValue(CostColumnLabelPresenterStyleProperty);
            }
            set
            {
                SetValue(CostColumnLabelPresenterStyleProperty, value);
            }
        }
        #endregion

        #region Methods

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.FieldLayoutInitialized += FieldLayoutInitialized;
            AssociatedObject.DataSourceChanged += DataSourceChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.FieldLayoutInitialized -= FieldLayoutInitialized;
            AssociatedObject.DataSourceChanged -= DataSourceChanged;
        }

        private void FieldLayoutInitialized(Object sender, Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
        {
            // BeginInvoke runs the rebuild later, after the current event handling returns, so it
            // reads the grid and its data source as they stand then; it stops if the sender is not
            // an XamDataGridEx or has no data source yet.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var grid = (sender as XamDataGridEx);
                if (grid == null || grid.DataSource == null)
                    return;
                
                // Names come from the collection's ItemTemplate when it has one, else from its
                // first row; for any other source, only a first row that is a DynamicObject
                // supplies them. An empty collection without a template, an empty source or plain
                // objects leave dynamicProps null.
                List<String> dynamicProps = null;
                if (grid.DataSource is DynamicDictionaryCollection)
                {
                    var dynamicCollection = grid.DataSource as DynamicDictionaryCollection;
                    if (dynamicCollection.ItemTemplate != null)
                        dynamicProps = dynamicCollection.ItemTemplate.GetDynamicMemberNames().ToList();
                    else if (dynamicCollection.Any())
                        dynamicProps = dynamicCollection.First().GetDynamicMemberNames().ToList();
                }
                else
                {
                    var firstItem = grid.DataSource.Cast<Object>().FirstOrDefault();
                    if (firstItem is System.Dynamic.DynamicObject)
                    {
                        dynamicProps = (firstItem as System.Dynamic.DynamicObject).GetDynamicMemberNames().ToList();
                    }
                }
                // With no names, the existing layout is left as it is, so non-dynamic sources keep
                // the grid's own fields.
                if (dynamicProps == null)
                    return;

                // Clearing first makes each rebuild replace the fields instead of appending
                // duplicates of earlier columns.
                e.FieldLayout.Fields.Clear();
                foreach(var prop in dynamicProps)
                {
                    // The "Selected" member never becomes a column.
                    if (prop == "Selected")
                        continue;

                    Field field = null;
                    // The keys are checked in the order Cost, Price, Base Price; if two keys held
                    // the same name, the earlier branch wins.
                    if (prop == this.CostColumnKey)
                    {
                        // The path indexes the row by member name. Inside a WPF indexer, ^ is the
                        // escape character, so ^ becomes ^^ and a comma becomes ^, to keep a name
                        // from splitting into several index arguments: "COST,A" gives "[COST^,A]".
                        // TwoWay lets edits flow back into the row.
                        field = new Field()
                        {
                            Name = prop,
                            Label = "Cost",
                            BindingType = Infragistics.Windows.DataPresenter.BindingType.PropertyPathBinding,
                            AlternateBinding = new System.Windows.Data.Binding(string.Format("[{0}]", prop.Replace("^", "^^").Replace(",", "^,"))) { Mode = BindingMode.TwoWay },
                            Width = new FieldLength(1, FieldLengthUnitType.StarWeighted),
                            DataType = typeof(String)
                        };

                        if (this.CostColumnLabelPresenterStyle != null)
                            field.Settings.LabelPresenterStyle = this.CostColumnLabelPresenterStyle;
                    }
                    else if (prop == this.PriceColumnKey)
                    {
                        field = new Field()
                        {
                            Name = prop,
                            Label = "Price",
                            BindingType = Infragistics.Windows.DataPresenter.BindingType.PropertyPathBinding,
                            AlternateBinding = new System.Windows.Data.Binding(string.Format("[{0}]", prop.Replace("^", "^^").Replace(",", "^,"))) { Mode = BindingMode.TwoWay },
                            Width = new FieldLength(1, FieldLengthUnitType.StarWeighted),
                            DataType = typeof(String)
                        };

                        if (this.PriceColumnLabelPresenterStyle != null)
                            field.Settings.LabelPresenterStyle = this.PriceColumnLabelPresenterStyle;
                    }
                    else if (prop == this.BasePriceColumnKey)
                    {
                        // Base Price is fixed read-only and takes the price label style rather
                        // than a style of its own.
                        field = new Field()
                        {
                            Name = prop,
                            Label = "Base Price",
                            BindingType = Infragistics.Windows.DataPresenter.BindingType.PropertyPathBinding,
                            AlternateBinding = new System.Windows.Data.Binding(string.Format("[{0}]", prop.Replace("^", "^^").Replace(",", "^,"))) { Mode = BindingMode.TwoWay },
                            Width = new FieldLength(1, FieldLengthUnitType.StarWeighted),
                            DataType = typeof(String),
                            AllowEdit = false
                        };

                        if (this.PriceColumnLabelPresenterStyle != null)
                            field.Settings.LabelPresenterStyle = this.PriceColumnLabelPresenterStyle;
                    }    
                    else
                    {
                        // Any other member becomes a read-only column labelled with its own name.
                        field = new Field()
                        {
                            Name = prop,
                            Label = prop,
                            BindingType = Infragistics.Windows.DataPresenter.BindingType.PropertyPathBinding,
                            AlternateBinding = new System.Windows.Data.Binding(string.Format("[{0}]", prop.Replace("^", "^^").Replace(",", "^,"))) { Mode = BindingMode.TwoWay },
                            Width = new FieldLength(1, FieldLengthUnitType.StarWeighted),
                            DataType = typeof(String),
                            AllowEdit = false
                        };
                    }
                    // Every column gets the same star-weighted height and width, and a click
                    // enters edit mode only where the field allows editing.
                    field.Height = new FieldLength(1, FieldLengthUnitType.StarWeighted);
                    field.Settings.CellClickAction = CellClickAction.EnterEditModeIfAllowed;
                    e.FieldLayout.Fields.Add(field);
                }
                e.Handled = true;
                System.Diagnostics.Trace.WriteLine("Field Layouts Initialized");
            }));
        }

        /// <summary>
        /// Empties the default layout's fields when the data source is replaced, so columns from
        /// the previous source do not linger; the null-conditional steps make a missing grid,
        /// layout or field list a no-op.
        /// </summary>
        private void DataSourceChanged(Object sender, EventArgs e)
        {
            (sender as XamDataGridEx)?.DefaultFieldLayout?.Fields?.Clear();
        }

        #endregion
    }
}
