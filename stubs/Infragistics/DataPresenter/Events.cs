// Stand-in for Infragistics.Windows.DataPresenter.Events (Infragistics WPF data presenter): the arguments of the
// grid's events that the app handles.
using System;
using System.Collections.Generic;
using Infragistics.Windows.Editors;

namespace Infragistics.Windows.DataPresenter.Events
{
    public class FieldLayoutInitializedEventArgs : EventArgs
    {
        public FieldLayoutInitializedEventArgs(FieldLayout fieldLayout) { FieldLayout = fieldLayout; }

        /// <summary>The layout that was made.</summary>
        public FieldLayout FieldLayout { get; }

        /// <summary>Set by a handler that has set up the layout's fields.</summary>
        public bool Handled { get; set; }
    }

    public class SelectedItemsChangedEventArgs : EventArgs
    {
    }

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

    public class RecordAddedEventArgs : EventArgs
    {
        public RecordAddedEventArgs(DataRecord record) { Record = record; }

        /// <summary>The added record.</summary>
        public DataRecord Record { get; }
    }

    public class RecordUpdatedEventArgs : EventArgs
    {
        public RecordUpdatedEventArgs(DataRecord record) { Record = record; }

        /// <summary>The updated record.</summary>
        public DataRecord Record { get; }
    }

    public class EditModeStartedEventArgs : EventArgs
    {
    }

    public class EditModeEndingEventArgs : EventArgs
    {
        /// <summary>Set to keep the cell in edit mode.</summary>
        public bool Cancel { get; set; }
    }

    public class EditModeEndedEventArgs : EventArgs
    {
        public EditModeEndedEventArgs(ValueEditor editor) { Editor = editor; }

        /// <summary>The editor that edited the cell.</summary>
        public ValueEditor Editor { get; }
    }

    public class ClipboardOperationErrorEventArgs : EventArgs
    {
        public ClipboardOperationErrorEventArgs(ClipboardError error) { Error = error; }

        /// <summary>Why the operation failed.</summary>
        public ClipboardError Error { get; }

        /// <summary>Whether the error is shown to the user.</summary>
        public bool DisplayErrorMessage { get; set; } = true;
    }

    public class CellChangedEventArgs : EventArgs
    {
    }

    public class CellActivatedEventArgs : EventArgs
    {
    }

    public class RecordActivatedEventArgs : EventArgs
    {
    }

    public class InitializeRecordEventArgs : EventArgs
    {
        public InitializeRecordEventArgs(Record record) { Record = record; }

        /// <summary>The new record.</summary>
        public Record Record { get; }
    }

    public class SortedEventArgs : EventArgs
    {
    }

    public class GroupedEventArgs : EventArgs
    {
    }

    public class RecordExpandedEventArgs : EventArgs
    {
    }

    public class RecordCollapsedEventArgs : EventArgs
    {
    }

    public class RecordsInViewChangedEventArgs : EventArgs
    {
    }
}
