/*
 * Collects a label for each attribute of an IAttributeInfo in an editable list and shows each
 * attribute's level labels beside it. When the continue command runs, it writes the labels back to
 * the IAttributeInfo. The command's can-execute check also validates the list: it rejects blank
 * labels and labels repeated regardless of case, and sets the error text and flag the view binds
 * to. The list order matches the attribute indexes, and both the check and the write-back rely on
 * that.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BRASATEC.Application.SWAP;
using BRASATEC.Windows.Application;
using System.Windows.Data;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    class AttributeLabelViewModel : ViewModelBase
    {
        public BasicCommand ContinueCommand { get; private set; }
        /// <summary>
        /// This is the default view over a plain list, so SourceCollection still yields the rows in
        /// attribute-index order even if the view is sorted or filtered.
        /// </summary>
        public ICollectionView AttLabels { get; set; }

        readonly IAttributeInfo _attributeInfo;

        private bool _showError = false;
        public bool ShowErrorMessage
        {
            get
            {
                return _showError;
            }

            private set
            {
                if (_showError != value)
                {
                    _showError = value;
                    // ErrorMessage has no notifying setter, so its change is announced together
                    // with this flag.
                    RaisePropertyChanged(nameof(ShowErrorMessage));
                    RaisePropertyChanged(nameof(ErrorMessage));
                }
            }
        }

        public string ErrorMessage { get; private set; }

        public AttributeLabelViewModel(IAttributeInfo attinfo)
        {

            ErrorMessage = string.Empty;
            _attributeInfo = attinfo;
            ContinueCommand = new BasicCommand(Continue, CanContinue);

            List<AttInfo> tmplist = new List<AttInfo>();
            for (int i = 0; i < _attributeInfo.AttributeCount; i++)
            {
                // The levels are joined for display only; for example, levels "Low" and "High"
                // become "Low;High".
                tmplist.Add(new AttInfo(string.Join(";", attinfo.GetAttributeLevelLabels(i)))
                {
                    Label = attinfo.GetAttributeLabel(i)
                });
            }

            AttLabels = CollectionViewSource.GetDefaultView(tmplist);
        }

        /// <summary>
        /// Stops at the first problem found, so only one message shows at a time.
        /// </summary>
        private bool CanContinue(object parameter)
        {
            var atts = AttLabels.SourceCollection.Cast<AttInfo>().ToArray();
            for (int i = 0; i < _attributeInfo.AttributeCount; i++)
            {
                if (string.IsNullOrEmpty(atts[i].Label))
                {
                    ErrorMessage = "Attribute labels may not be blank.";
                    ShowErrorMessage = true;
                    return false;
                }
                else
                {
                    for (int j = i + 1; j < _attributeInfo.AttributeCount; j++)
                    {
                        // The comparison ignores case, so "Price" and "price" count as the same
                        // label. Each pair is checked once because j starts after i.
                        if (string.Compare(atts[i].Label, atts[j].Label, true) == 0)
                        {
                            ErrorMessage = "Attribute labels must be unique.";
                            ShowErrorMessage = true;
                            return false;
                        }
                    }
                }
            }

            // Clearing the message here hides one left by an earlier failed check once the labels
            // are fixed.
            ErrorMessage = string.Empty;
            ShowErrorMessage = false;
            return true;
        }

        private void Continue(object parameter)
        {
            var atts = AttLabels.SourceCollection.Cast<AttInfo>().ToArray();
            for (int i = 0; i < _attributeInfo.AttributeCount; i++)
            {
                _attributeInfo.SetAttributeLabel(i, atts[i].Label);
            }
            // When a command parameter is given, it is the window to close after the labels are
            // saved.
            if (parameter != null)
            {
                (parameter as System.Windows.Window).Close();
            }
        }

        /// <summary>
        /// One row of the grid: the user edits Label, while Levels is fixed at construction.
        /// </summary>
        public class AttInfo
        {
            public string Label { get; set; }
            public string Levels { get; private set; }
            public AttInfo(string levels)
            {
                Levels = levels;
            }
        }
    }
}
