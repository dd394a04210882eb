/*
 * Code-behind that keeps an attribute grid's row selection and layout in step with user actions.
 * Selection changes in a data grid are copied into each row view model's Selected flag by
 * position. Checkbox clicks walk up to the enclosing expander, open it, and for the continuous
 * option show or hide the grid's Value column. A help icon opens a popup stored in its Tag on
 * hover. Leaving the icon starts a two-second one-shot timer that closes the popup on the UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using BRASATEC.Desktop.Wpf.Application;
using System.Threading;
using System.Windows.Controls.Primitives;
namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	/// <summary>
	/// Interaction logic for AttributeInfoView.xaml
	/// </summary>
	[ExcludeFromCodeCoverage]
	partial class AttributeInfoView : UserControl
	{
		/// <summary>
		/// One-shot timer that closes the popup; it is disposed when it fires or when another icon
		/// is hovered.
		/// </summary>
		private Timer _timer;
		/// <summary>
		/// Popup currently shown, taken from the hovered icon's Tag.
		/// </summary>
		private Popup _popup;

		public AttributeInfoView()
		{
			InitializeComponent();
		}

		[Obsolete("Refactor this somehow")]
		private void DataPresenterBase_OnSelectedItemsChanged(object sender, Infragistics.Windows.DataPresenter.Events.SelectedItemsChangedEventArgs e)
		{
			// The casts assume the sender is a data grid bound to row view models; a null data
			// source just returns.
			var grid = (XamDataGrid) sender;
			var tablevm = (ObservableCollection<AttributeInfoViewModel.AttributeLevelViewModel>) grid.DataSource;
			if (tablevm == null) return;

			var indices = new List<int>();
			for (int i = 0; i < grid.SelectedItems.Records.Count; i++)
			{
				indices.Add(grid.SelectedItems.Records[i].Index);
			}
			// Positions must match: if records 0 and 2 of four are selected, the flags become
			// true, false, true, false.
			for (int i = 0; i < tablevm.Count; i++)
			{
				tablevm[i].Selected = indices.Contains(i);
			}
		}

		private void IsContinuous_Clicked(object sender, RoutedEventArgs e)
		{
			var cbox = (CheckBox)sender;
			// Relies on the XAML shape of checkbox inside a Grid inside an Expander; changing that
			// nesting breaks these casts.
			var expander = (Expander)((Grid)cbox.Parent).Parent;
			//Only expand if the attriubte has contents.
			if (expander.HasContent)
			{
				if (cbox.IsChecked.GetValueOrDefault()) expander.IsExpanded = true;
				// The data grid is found as the first child of the first child Grid in the
				// expander content.
				var attributetable = (XamDataGrid)((Grid)((Grid) expander.Content).Children[0]).Children[0];
				// The Value column is shown only while the attribute is marked continuous.
				attributetable.FieldLayouts[0].Fields["Value"].Visibility = cbox.IsChecked.GetValueOrDefault() ? Visibility.Visible : Visibility.Collapsed;
			} 
		}
		private void IsPrice_Clicked(object sender, RoutedEventArgs e)
		{
			var cbox = (CheckBox) sender;
			var expander = (Expander)((Grid)cbox.Parent).Parent;
			//Only expand if the attriubte has contents.
			if (expander.HasContent)
			{
				// Checking opens the expander, but unchecking leaves it as it was.
				if (cbox.IsChecked.GetValueOrDefault()) expander.IsExpanded = true;
			}
		}

		private void FrameworkElement_OnInitialized(object sender, EventArgs e)
		{
			//This looks dumb, I know, but without this the inital state is sometimes weird.
			var cbox = (CheckBox) sender;
			// Toggling through false makes a checked box go through a fresh unchecked-to-checked
			// transition; unchecked boxes are left alone.
			if (cbox.IsChecked.GetValueOrDefault())
			{
				cbox.IsChecked = false;
				cbox.IsChecked = true;
			}
		}

		private void PriceHelpIconMouseEnter(object sender, MouseEventArgs e)
		{
			// Closes any popup still open and drops its pending close timer before showing the new
			// one.
			if (_popup != null)
			{
				_popup.IsOpen = false;
				
				_timer?.Dispose();
			} 
			_popup = (Popup) ((Image) sender).Tag;
			_popup.IsOpen = true;
		}

		private void PriceHelpIconMouseLeave(object sender, MouseEventArgs e)
		{
			// Fires once after 2000 ms with no repeat; the previous timer reference is passed as
			// state but TimerProc does not read it.
			_timer = new Timer(TimerProc, _timer, 2000, 0);
		}

		private void TimerProc(object state)
		{
			// Timer callbacks run off the UI thread, so the popup is closed directly only when
			// already on the dispatcher thread and otherwise marshalled there.
			if (Dispatcher.CheckAccess())
			{
				if (_popup != null)
					_popup.IsOpen = false;

				_timer?.Dispose();
			}   
			else
			{
				Dispatcher.Invoke(() => 
				{
					if (_popup != null)
						_popup.IsOpen = false;

					_timer?.Dispose();
				});
			}
		}

		private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
		{
			// Opens the help topic by its key.
			HelpProvider.ShowHelpTopic("PriceAttributesAndRFC");
		}

		
	}
}
