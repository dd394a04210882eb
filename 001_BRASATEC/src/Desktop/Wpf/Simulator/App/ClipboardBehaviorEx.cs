/*
 * Prepares an extended data grid for clipboard pastes. Before a paste command runs, it adds empty
 * rows to the bound collection so that every pasted line below the active record has a row to land
 * in. It decides whether paste errors on read-only cells show a message. On Ctrl+V it rewrites the
 * clipboard text so that each tab-separated cell is trimmed. The three grid handlers are
 * subscribed in OnAttached and removed in OnDetaching.
 */
using Infragistics.Windows.Controls.Events;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.InfragisticsExtensions;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;


namespace BRASATEC.Desktop.Wpf.Simulator.App
{
  [ExcludeFromCodeCoverage]
  class ClipboardBehaviorEx : Microsoft.Xaml.Behaviors.Behavior<XamDataGridEx>
  {
    /// <summary>
    /// Sets the same defaults that the dependency property metadata declares.
    /// </summary>
    public ClipboardBehaviorEx()
    {
      PasteAddsRows = true;
      ShowErrorOnReadOnlyPaste = false;
    }


    /// <summary>
    /// When true, a paste that needs more rows than remain below the active record grows the data
    /// source first.
    /// </summary>
    public static readonly DependencyProperty PasteAddsRowsProperty =
      DependencyProperty.Register("PasteAddsRows", typeof(bool), typeof(ClipboardBehaviorEx),
        new FrameworkPropertyMetadata((bool)true));
    public bool PasteAddsRows
    {
      get { return (bool)GetValue(PasteAddsRowsProperty); }
      set { this.SetValue(PasteAddsRowsProperty, value); }
    }

    /// <summary>
    /// Customize what is doing when paste command is executed
    /// </summary>
    private void ExecutingCommand(object sender, ExecutingCommandEventArgs e)
    {
      // Only the grid's paste command is handled here; every other command passes through
      // untouched.
      if (e.Command == DataPresenterCommands.Paste)
      {
        if (PasteAddsRows)
        {
          var paste_dialog = sender as XamDataGridEx;

          if (paste_dialog == null || paste_dialog.DataSource == null)
            return;

          // A special record, such as an add or filter row, is not a data row, so no rows are
          // added.
          if (paste_dialog.ActiveRecord.IsSpecialRecord)
            return;

          int count = GetRecordCountInClipboard();
          // This is the number of records after the active one. For example, with 10 records and
          // the active index at 7, it is 2.
          int remaining_records = paste_dialog.Records.Count - 1 - paste_dialog.ActiveRecord.Index;

          if (remaining_records < count)
          {
            System.Collections.IEnumerable ds = paste_dialog.DataSource;

            if (ds is ObservableCollection<BindableDynamicDictionary> || ds is DynamicDictionaryCollection)
            {
              var observable = ds as ObservableCollection<BindableDynamicDictionary>;
              // The active row takes the first pasted line, so count - remaining - 1 rows are
              // added. For example, 5 lines with 2 remaining rows gives ii = 1 and 2, which adds 2
              // rows and makes 1 + 2 + 2 = 5.
              for (int ii = 1; ii < count - remaining_records; ii++)
                observable.Add(new BindableDynamicDictionary());
            }
            else if (ds is ObservableCollection<ProhibitionRowItem>)
            {
              var observable = ds as ObservableCollection<ProhibitionRowItem>;
              for (int ii = 1; ii < count - remaining_records; ii++)
                observable.Add(new ProhibitionRowItem());
            }
            else
              throw new NotImplementedException();
          }
        }
      }
    }

    /// <summary>
    /// Returns 0 when the clipboard holds no text or an empty string.
    /// </summary>
    private int GetRecordCountInClipboard()
    {
      var clipboard_info = Clipboard.GetData(DataFormats.Text) as string;
      if (string.IsNullOrEmpty(clipboard_info))
        return 0;

      char[] delimiters = new[] { '\r', '\n' };
      // Counts lines with empty entries removed, so "\r\n" pairs and blank lines are not counted.
      // For example, "a\tb\r\nc\td\r\n" gives 2.
      return clipboard_info.Split(delimiters, StringSplitOptions.RemoveEmptyEntries).Count();
    }


    /// <summary>
    /// Read by ClipboardOperationError to decide whether a read-only-cell error shows a message.
    /// </summary>
    public static readonly DependencyProperty ShowErrorOnReadOnlyPasteProperty =
      DependencyProperty.Register("ShowErrorOnReadOnlyPaste", typeof(bool), typeof(ClipboardBehaviorEx),
        new FrameworkPropertyMetadata((bool)false));
    public bool ShowErrorOnReadOnlyPaste
    {
      get { return (bool)GetValue(ShowErrorOnReadOnlyPasteProperty); }
      set { this.SetValue(ShowErrorOnReadOnlyPasteProperty, value); }
    }

    private void ClipboardOperationError(object sender, ClipboardOperationErrorEventArgs e)
    {
      // Only the read-only-cell error is changed; other clipboard errors keep the grid's default
      // display.
      if (e.Error == ClipboardError.ReadOnlyCell)
      {
        e.DisplayErrorMessage = ShowErrorOnReadOnlyPaste;
      }
    }

    public static readonly DependencyProperty TrimTextProperty =
      DependencyProperty.Register("TrimText", typeof(bool), typeof(ClipboardBehaviorEx),
        new FrameworkPropertyMetadata((bool)false));
    public bool TrimText
    {
      get { return (bool)GetValue(TrimTextProperty); }
      set { this.SetValue(TrimTextProperty, value); }
    }

    private void PreviewKeyDown(object sender, KeyEventArgs e)
    {
      var xdg = sender as XamDataGridEx;

      if (xdg == null || xdg.DataSource == null)
        return;

      // The modifiers must be exactly Control, so Ctrl+Shift+V is not matched.
      if  (e.Key == Key.V && Keyboard.Modifiers == ModifierKeys.Control)
      {
        if (xdg.ActiveCell != null)
        {
          // Trims each cell of the clipboard text before the grid's own paste handler reads it.
          Action paste_and_trim = () =>
          {
            if (Clipboard.ContainsText())
            {
              var txt = Clipboard.GetText();
              if (txt.Contains("\r\n"))
              {
                //Looks like user copy more than one cell values. 
                var untrimmed_lines = txt.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                // Each line is split on tabs, each cell is trimmed and the line is rejoined. For
                // example, " a \t b " becomes "a\tb". Splitting with StringSplitOptions.None keeps
                // empty lines, so the line count is unchanged.
                var trimmed_lines = untrimmed_lines.Select(x => string.Join("\t", x.Split('\t').Select(c => c.Trim())));

                //Trim and put trimmed value to clipboard
                Clipboard.SetDataObject(string.Join("\r\n", trimmed_lines), true);
              }
              else
              {
                // Single-value text has its outer whitespace trimmed. Passing true keeps the data
                // on the clipboard after the application exits.
                Clipboard.SetDataObject(txt.Trim(), true);
              }
            }
          };

          // Dispatcher.Invoke runs the rewrite synchronously, so it finishes before this preview
          // handler returns.
          this.Dispatcher.Invoke(paste_and_trim);

        }
      }
    }

    protected override void OnAttached()
    {
      base.OnAttached();

      AssociatedObject.ExecutingCommand += ExecutingCommand;
      AssociatedObject.ClipboardOperationError += ClipboardOperationError;
      AssociatedObject.PreviewKeyDown += PreviewKeyDown;
    }

    protected override void OnDetaching()
    {
      base.OnDetaching();

      AssociatedObject.ExecutingCommand -= ExecutingCommand;
      AssociatedObject.ClipboardOperationError -= ClipboardOperationError;
      AssociatedObject.PreviewKeyDown -= PreviewKeyDown;
    }
  }

}
