/*
 * Attaches to a data grid and builds its columns from the dynamic members of the first bound item.
 * When a field layout initializes, the work is queued on the dispatcher. The queued work replaces
 * the fields with one column per member name. A few internal keys get their own labels, types and
 * visibility, and every other member becomes a read-only text column. It also adds a record filter
 * that hides rows whose ALTSPEC flag is not false. When the data source changes, the default
 * layout's fields are cleared, so the next layout initialization rebuilds them.
 */
using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Microsoft.Xaml.Behaviors;
using BRASATEC.Desktop.Wpf.InfragisticsExtensions;
namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	/// <summary>
	/// This is a basic behavior to dynamically generate Dynamic Object bound infragistcs xam data grid columns
	/// this will break if these dynamic objects are nested, the type info is lost.
	/// </summary>
	[ExcludeFromCodeCoverage]
	class ConditionalPriceInfoTableViewBehavior : Behavior<XamDataGridEx>
	{
		
		/// <summary>
		/// Resolved once when attached; FindResource throws if the style key is absent from the
		/// grid's resource scope.
		/// </summary>
		private System.Windows.Style _readonlystyle;

		public ConditionalPriceInfoTableViewBehavior()
		{
		}

		protected override void OnAttached()
		{
			base.OnAttached();
			AssociatedObject.FieldLayoutInitialized += this.FieldLayoutInitialized;
			AssociatedObject.DataSourceChanged += this.DataSourceChanged;
			_readonlystyle = (Style)AssociatedObject.FindResource("CellValuePresenterReadOnlyStyle");
		}

		/// <summary>
		/// Unhooks both handlers hooked in OnAttached.
		/// </summary>
		protected override void OnDetaching()
		{
			base.OnDetaching();
			AssociatedObject.FieldLayoutInitialized -= this.FieldLayoutInitialized;
			AssociatedObject.DataSourceChanged -= this.DataSourceChanged;
		}

		private void FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
		{
			// Queued on the dispatcher, so the grid's data source is read after the current layout
			// pass returns.
			Dispatcher.BeginInvoke(new Action(() =>
			{
				var grid = sender as XamDataGridEx;
				if (grid?.DataSource == null)
				{
					return;
				}
				// Columns come from the first item only; an empty source or a non-dynamic first
				// item leaves the layout untouched.
				var firstObj = grid.DataSource.Cast<object>().FirstOrDefault();
				if (!(firstObj is System.Dynamic.DynamicObject dynobj))
				{
					return;
				}
				var properties = dynobj.GetDynamicMemberNames().ToList();
				e.FieldLayout.Fields.Clear();
				foreach (var p in properties)
				{
					// The selection key gets no column.
					if (p == "SELECTED@INTERNAL") continue;
					var f = new Field
					{
						Name = p,
						Label = p,
						BindingType = BindingType.UseAlternateBinding,
						AlternateBinding = new System.Windows.Data.Binding($"[{p.Replace("^", "^^").Replace(",", "^,")}]")
						{
							Mode = System.Windows.Data.BindingMode.TwoWay
						},
						Width = new FieldLength(1.0, FieldLengthUnitType.Star)
					};
					if (p == "DISPLAYTEXT@INTERNAL")
					{
						f.Label = "Displayed Text";
						f.DataType = typeof(string);
					} else if (p == "VALUE@INTERNAL")
					{
						f.Label = "Value";  
						f.DataType = typeof(string);
						f.Settings.EditAsType = typeof(string);
						f.HorizontalContentAlignment = HorizontalAlignment.Right;
					}
					else if (p == "ALTSPEC@INTERNAL")
					{
						f.DataType = typeof(bool);
						f.AllowEdit = false;
						f.Visibility = Visibility.Collapsed;
					}
					else
					{
						f.DataType = typeof(string);
						f.Settings.AllowEdit = false;
						f.CellValuePresenterStyle = _readonlystyle;
						f.Width = new FieldLength(1.0, FieldLengthUnitType.StarWithMaximum);
					}
					// Clicking enters edit mode only in columns that allow editing.
					f.Settings.CellClickAction = CellClickAction.EnterEditModeIfAllowed;
					e.FieldLayout.Fields.Add(f);
				}
				// filter out altspec pricetable rows
				grid.DefaultFieldLayout.RecordFilters.Clear();
				// Filtered rows are hidden rather than only marked; the condition keeps rows whose
				// ALTSPEC value equals false.
				grid.FieldLayoutSettings.FilterAction = RecordFilterAction.Hide;
				var filter = new RecordFilter
				{
					FieldName = "ALTSPEC@INTERNAL"
				};
				filter.Conditions.Add(new Infragistics.Windows.Controls.ComparisonCondition(Infragistics.Windows.Controls.ComparisonOperator.Equals, false));
				grid.DefaultFieldLayout.RecordFilters.Add(filter);
				e.Handled = true;
				System.Diagnostics.Trace.WriteLine("Field Layouts Initialized");
			})	);
		}

		private void DataSourceChanged(object sender, EventArgs e)
		{
			if (!(sender is XamDataGridEx grid)) return;
			// Old columns are dropped so a new source with different members does not keep stale
			// fields.
			grid.DefaultFieldLayout?.Fields?.Clear();
		}
	}
}
