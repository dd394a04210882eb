/*
 * Backs a dialog that compares a current attribute table with a new one that does not fit it.
 * Create records both attribute counts and builds one row per current attribute, holding its level
 * count and the new table's level count at the same position. When the counts differ, the mismatch
 * flag is set and the level list starts collapsed. When the counts match, the level list starts
 * expanded. The close command only closes the window.
 */
using BRASATEC.Data.Conjoint.Attributes.Abstractions;
using BRASATEC.Desktop.Wpf.Application;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    class IncompatibleUtilityRunViewModel : ViewModelBase
    {
        public class IncompatibleAttributesInfo
        {
            public string AttName { get; set; }
            public int CurrentNumLevels { get; set; }
            /// <summary>
            /// Text rather than a number, so an attribute missing from the new table can read
            /// "N/A".
            /// </summary>
            public string NewNumLevels { get; set; }
        }

        private IAttributeTable _currentAttInfo;
        private IAttributeTable _newAttInfo;

        private IncompatibleUtilityRunViewModel()
        {
            this.CloseCommand = new BasicCommand(this.Close);
            return;
        }

        public static IncompatibleUtilityRunViewModel Create(IAttributeTable currentattinfo, IAttributeTable newattinfo)
        {
            var result = new IncompatibleUtilityRunViewModel()
            {
                _currentAttInfo = currentattinfo,
                _newAttInfo = newattinfo,
            };

            result.CurrentNumAttributes = result._currentAttInfo.Count;
            result.NewNumAttributes = result._newAttInfo.Count;

            result.IncompatibleAttributesInfos = new ObservableCollection<IncompatibleAttributesInfo>();
            // Rows follow the current table and match attributes by position, not by label, so
            // extra attributes in the new table get no row. For example, 3 current and 2 new
            // attributes make the third row read "N/A".
            for (int i = 0; i < result._currentAttInfo.Count; i++)
            {
                var a = new IncompatibleAttributesInfo()
                {
                    AttName = result._currentAttInfo[i].Label,
                    CurrentNumLevels = result._currentAttInfo[i].Count,
                    NewNumLevels = i < result.NewNumAttributes ? result._newAttInfo[i].Count.ToString() : "N/A"
                };
                result.IncompatibleAttributesInfos.Add(a);
            }

            return result;
        }

        public int CurrentNumAttributes { get; private set; }
        public int NewNumAttributes { get; private set; }
        public string AttributesMismatchText
        {
            get
            {
                // The leading tab indents the line; for example, counts 3 and 2 give "Expected: 3,
                // Actual: 2.".
                return $"\tExpected: {this.CurrentNumAttributes}, Actual: {this.NewNumAttributes}.";
            }
        }

        public bool ShowIncorrectNumberAttributes
        {
            get
            {
                return CurrentNumAttributes != NewNumAttributes;
            }
        }
        /// <summary>
        /// Expanded exactly when the attribute counts match.
        /// </summary>
        public bool LevelCountsExpanded
        {
            get
            {
                return !this.ShowIncorrectNumberAttributes;
            }
        }

        public ObservableCollection<IncompatibleAttributesInfo> IncompatibleAttributesInfos { get; set; }

        public BasicCommand CloseCommand { get; private set; }
        private void Close(object parameter)
        {
            Window window = parameter as Window;

            if (window != null)
            {
                window.Close();
            }
        }
    }
}
