/*
 * Code-behind for a settings window with editable data grids. A key handler starts and ends edit
 * mode and asks before a row is deleted, then passes that answer to the grid's deletion event
 * through a flag. Before a paste runs, empty rows are appended so that the clipboard's lines fit
 * from the active record down. In two grids, a selection change copies the selected record indexes
 * onto the Selected flag of the bound model items.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Controls.Events;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.InfragisticsExtensions;
using Application = System.Windows.Application;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	[ExcludeFromCodeCoverage]
	internal partial class ShareAdjustmentSettingsWindow : Window
	{
		/// <summary>
		/// Set only after the user confirms a deletion; OnRecordsDeleting reads and clears it, so
		/// one confirmation permits one delete.
		/// </summary>
		private bool _deleteRow;
		/// <summary>
		/// Kept current by the EditModeStarted and EditModeEnding handlers, and decides which set
		/// of keys the key handler reacts to.
		/// </summary>
		private bool _isEditMode;

		public ShareAdjustmentSettingsWindow()
		{
			InitializeComponent();
		}

		[Obsolete("This event handler should be replaced by the EditModeOnTypeBehavior behavior")]
		private void DataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Keys held with Ctrl, Alt or the Windows key pass through untouched, so grid
			// shortcuts such as paste are not turned into edits.
			if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) || Keyboard.Modifiers.HasFlag(ModifierKeys.Alt) ||
				Keyboard.Modifiers.HasFlag(ModifierKeys.Windows))
			{
				return;
			}

			var dataGrid = sender as XamDataGrid;

			if (!_isEditMode)
			{
				switch (e.Key)
				{
					case Key.Delete:
						var record = dataGrid.ActiveDataItem as BindableDynamicDictionary;
						// Prompts only when exactly one record is selected and its item is a
						// BindableDynamicDictionary that is not empty.
						if (record != null && !record.IsEmpty() && dataGrid.SelectedItems.Records.Count == 1)
						{
							if (MessageBox.Show(this, "Are you sure you want to delete this row?",
								SimulatorApp.MessageBoxTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
							{
								_deleteRow = true;
							}
						}
						// The key is not marked handled, so it still reaches the grid, and any
						// deletion that follows is allowed or cancelled by the flag.
						return;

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
						// A printable key starts edit mode; e.Handled stays unset, so the key
						// press itself continues to the grid.
						dataGrid.ExecuteCommand(DataPresenterCommands.StartEditMode);
						break;
				}
			}
			else
			{
				switch (e.Key)
				{
					case Key.Enter:
					case Key.Up:
					case Key.Down:
						// While editing, Enter and the up and down arrows commit the current
						// record.
						dataGrid.ExecuteCommand(DataPresenterCommands.EndEditModeAndCommitRecord);
						break;
				}
			}
		}

		private void DataPresenterBase_OnRecordsDeleting(object sender, RecordsDeletingEventArgs e)
		{
			// The grid's own prompt is suppressed because the key handler already asked, and
			// clearing the flag makes each later delete need a fresh confirmation.
			e.DisplayPromptMessage = false;
			e.Cancel = !_deleteRow;
			_deleteRow = false;
		}

		private void DataPresenterBase_OnEditModeStarted(object sender, EditModeStartedEventArgs e)
		{
			_isEditMode = true;
		}

		private void DataPresenterBase_OnEditModeEnding(object sender, EditModeEndingEventArgs e)
		{
			_isEditMode = false;
		}

		private void DataPresenterBase_OnExecutingCommand(object sender, ExecutingCommandEventArgs e)
		{
			Application.UIServices.SetBusyState();

			// Automatically add rows for the paste operation when row to paste count exceeds number of rows
			if (e.Command == DataPresenterCommands.Paste)
			{
				var dataGrid = (XamDataGrid)sender;
				var recordsToPaste = RecordsToPasteInClipboard();

				// Add additional records if pasting more rows than available
				int additionalRows = (dataGrid.Records.Count - 1 - dataGrid.ActiveRecord.Index);
				if (additionalRows < recordsToPaste)
				{
					for (int i = 1; i < (recordsToPaste - additionalRows); i++)
						((ObservableCollection<BindableDynamicDictionary>)dataGrid.DataSource).Add(new BindableDynamicDictionary());
				}
			}
		}

		/// <summary>
		/// Count the number of '\n' characters on the clipboard, no specific way to see how many rows there are
		/// </summary>
		/// <returns>Number of '\n' characters on clipboard</returns>
		private int RecordsToPasteInClipboard()
		{
			var clipboardText = System.Windows.Clipboard.GetData(DataFormats.Text) as string;

			if (clipboardText == null)
				return 0;

			// A last line with no trailing newline is not counted, and clipboard content that is
			// not text gives 0.
			return clipboardText.ToCharArray().Count(c => (c == '\n'));
		}

		private void ShareAdjustmentDataGrid_OnSelectedItemsChanged(object sender, SelectedItemsChangedEventArgs e)
		{
			// These are model records
			var dataGrid = (XamDataGrid)sender;
			var dataSource = (ObservableCollection<ShareAdjustment>)dataGrid.DataSource;

			// These are UI records
			var selected = new System.Collections.Generic.List<int>();
			for (int i = 0; i < dataGrid.SelectedItems.Records.Count; i++)
			{
				// A UI record's Index is used as a position in the bound collection, and every
				// item is set, so items no longer selected are cleared.
				selected.Add(dataGrid.SelectedItems.Records[i].Index);
			}
			for (int i = 0; i < dataSource.Count; i++)
			{
				dataSource[i].Selected = selected.Contains(i);
			}
		}

		private void DataPresenterBase_OnSelectedItemsChanged(object sender, SelectedItemsChangedEventArgs e)
		{
			// These are model records
			var dataGrid = (XamDataGrid)sender;
			// Mirrors the selection onto the Selected flag in the same index-based way as above,
			// for the grid bound to ProductTargetShare items.
			var dataSource = (ObservableCollection<ProductTargetShare>)dataGrid.DataSource;

			// These are UI records
			var selected = new System.Collections.Generic.List<int>();
			for (int i = 0; i < dataGrid.SelectedItems.Records.Count; i++)
			{
				selected.Add(dataGrid.SelectedItems.Records[i].Index);
			}
			for (int i = 0; i < dataSource.Count; i++)
			{
				dataSource[i].Selected = selected.Contains(i);
			}
		}
	}
}
