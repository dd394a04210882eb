using System;

namespace BRASATEC.Application
{
    /// <summary>
    /// Handles a change of the dirty state of an object.
    /// </summary>
    public delegate void DirtyEventHandler(object sender, DirtyEventArgs e);

    /// <summary>
    /// Carries the dirty state that an object has after a change.
    /// </summary>
    public class DirtyEventArgs : EventArgs
    {
        /// <summary>
        /// The arguments raised when an object has become dirty.
        /// </summary>
        public static readonly DirtyEventArgs Dirty = new DirtyEventArgs(true);

        /// <summary>
        /// The arguments raised when an object is no longer dirty.
        /// </summary>
        public static readonly DirtyEventArgs NotDirty = new DirtyEventArgs(false);

        private DirtyEventArgs(bool isdirty)
        {
            IsDirty = isdirty;
        }

        /// <summary>
        /// Gets a value indicating whether the sender is dirty.
        /// </summary>
        public bool IsDirty { get; }
    }

    /// <summary>
    /// Implemented by objects that track unsaved changes and report them through DirtyChanged.
    /// </summary>
    public interface ISupportDirtyEvents
    {
        event DirtyEventHandler DirtyChanged;

        bool IsDirty { get; }

        void SetDirty();

        void ClearDirty();
    }
}
