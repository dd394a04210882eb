/*
 * A prohibition table row: a dynamic dictionary of cells plus a group brush and flags marking the
 * first and last row. Each property raises a change notification on every assignment, including
 * assignments of the same value.
 */
using BRASATEC.Desktop.Wpf.Application;
using System.Windows.Media;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    class ProhibitionRowItem : BindableDynamicDictionary
    {
        private Brush _groupcolor = null;
        public Brush GroupColor
        {
            get
            {
                return _groupcolor;
            }
            set
            {
                _groupcolor = value;
                this.RaisePropertyChanged(nameof(GroupColor));
            }
        }

        /// <summary>
        /// Both flags default to false, and nothing in this class keeps them in line with the row's
        /// position.
        /// </summary>
        private bool _isfirst = false;
        public bool IsFirst
        {
            get
            {
                return _isfirst;
            }
            set
            {
                _isfirst = value;
                this.RaisePropertyChanged(nameof(IsFirst));
            }
        }

        private bool _islast = false;
        public bool IsLast
        {
            get
            {
                return _islast;
            }
            set
            {
                _islast = value;
                this.RaisePropertyChanged(nameof(IsLast));
            }
        }
    }
}
