// Stand-in for Infragistics.Windows.DataPresenter.Events (Infragistics WPF data presenter): the arguments of the
// grid's events that the app handles.
using System;
using System.Collections.Generic;
using Infragistics.Windows.Editors;

namespace Infragistics.Windows.DataPresenter.Events
{
    /// <summary>Arguments of the grid's FieldLayoutInitialized event.</summary>
    public class FieldLayoutInitializedEventArgs : EventArgs
    {
        public FieldLayoutInitializedEventArgs(FieldLayout fieldLayout) { FieldLayout = fieldLayout; }

        /// <summary>The layout that was made.</summary>
        public FieldLayout FieldLayout { get; }

        /// <summary>Set by a handler that has set up the layout's fields.</summary>
        public bool Handled { get; set; }
    }

    /// <summary>Arguments of the grid's SelectedItemsChanged event.</summary>
    public class SelectedItemsChangedEventArgs : EventArgs
    {
    }

    /// <summary>Arguments of the grid's RecordsDeleting event.</summary>
    public class RecordsDeletingEventArgs : EventArgs
    {
        public RecordsDeletingEventArgs(IList<Record> records) { Records = records; }

        /// <summary>The records about to be deleted.</summary>
        public IList<Record> Records { get; }

        /// <summary>Whether the user is asked to confirm the deletion.</summary>
        public bool DisplayPromptMessage { get; set; } = true;

        /// <summary>Set to keep the records.</summary>
        public bool Cancel { get; set; }
    }

    /// <summary>Arguments of the grid's RecordAdded event.</summary>
    public class RecordAddedEventArgs : EventArgs
    {
        public RecordAddedEventArgs(DataRecord record) { Record = record; }

        /// <summary>The added record.</summary>
        public DataRecord Record { get; }
    }

    /// <summary>Arguments of the grid's RecordUpdated event.</summary>
    public class RecordUpdatedEventArgs : EventArgs
    {
        public RecordUpdatedEventArgs(DataRecord record) { Record = record; }

        /// <summary>The updated record.</summary>
        public DataRecord Record { get; }
    }

    /// <summary>Arguments of the grid's EditModeStarted event.</summary>
    public class EditModeStartedEventArgs : EventArgs
    {
    }

    /// <summary>Arguments of the grid's EditModeEnding event.</summary>
    public class EditModeEndingEventArgs : EventArgs
    {
        /// <summary>Set to keep the cell in edit mode.</summary>
        public bool Cancel { get; set; }
    }

    /// <summary>Arguments of the grid's EditModeEnded event.</summary>
    public class EditModeEndedEventArgs : EventArgs
    {
        public EditModeEndedEventArgs(ValueEditor editor) { Editor = editor; }

        /// <summary>The editor that edited the cell.</summary>
        public ValueEditor Editor { get; }
    }

    /// <summary>Arguments of the grid's ClipboardOperationError event.</summary>
    public class ClipboardOperationErrorEventArgs : EventArgs
    {
        public ClipboardOperationErrorEventArgs(ClipboardError error) { Error = error; }

        /// <summary>Why the operation failed.</summary>
        public ClipboardError Error { get; }

        /// <summary>Whether the error is shown to the user.</summary>
        public bool DisplayErrorMessage { get; set; } = true;
    }

    /// <summary>Arguments of the grid's CellChanged event.</summary>
    public class CellChangedEventArgs : EventArgs
    {
    }

    /// <summary>Arguments of the grid's CellActivated event.</summary>
    public class CellActivatedEventArgs : EventArgs
    {
    }

    /// <summary>Arguments of the grid's RecordActivated event.</summary>
    public class RecordActivatedEventArgs : EventArgs
    {
    }

    /// <summary>Arguments of the grid's InitializeRecord event.</summary>
    public class InitializeRecordEventArgs : EventArgs
    {
        public InitializeRecordEventArgs(Record record) { Record = record; }

        /// <summary>The new record.</summary>
        public Record Record { get; }
    }

    /// <summary>Arguments of the grid's Sorted event.</summary>
    public class SortedEventArgs : EventArgs
    {
    }

    /// <summary>Arguments of the grid's Grouped event.</summary>
    public class GroupedEventArgs : EventArgs
    {
    }

    /// <summary>Arguments of the grid's RecordExpanded event.</summary>
    public class RecordExpandedEventArgs : EventArgs
    {
    }

    /// <summary>Arguments of the grid's RecordCollapsed event.</summary>
    public class RecordCollapsedEventArgs : EventArgs
    {
    }

    /// <summary>Arguments of the grid's RecordsInViewChanged event.</summary>
    public class RecordsInViewChangedEventArgs : EventArgs
    {
    }
}
