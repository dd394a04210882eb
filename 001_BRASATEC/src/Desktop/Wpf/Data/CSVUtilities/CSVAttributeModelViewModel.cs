using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using BRASATEC.Data;
using BRASATEC.Data.Conjoint;
using Prism.Commands;
using Prism.Mvvm;

namespace BRASATEC.Desktop.Wpf.Data.CSVUtilities
{
    /// <summary>
    /// Describes the columns of a CSV file of individual utilities (respondent ID, fit, then one
    /// utility per column) as an attribute model. The user gives each utility column (a variable)
    /// the number of its attribute: the columns of an attribute stand side by side, one per level,
    /// and the attributes follow in order from 1. The last column may instead be the None utility.
    /// </summary>
    public class CSVAttributeModelViewModel : BindableBase
    {
        /// <param name="fieldNames">The column names of the file, ID and fit first.</param>
        /// <param name="finish">Run by FinishCommand once the columns are described.</param>
        public CSVAttributeModelViewModel(IEnumerable<string> fieldNames, Action finish)
        {
            Variables = new ObservableCollection<VariableViewModel>(fieldNames.Skip(2).Select(name => new VariableViewModel(name)));
            foreach (var variable in Variables)
            {
                variable.PropertyChanged += (s, e) => RefreshVariables();
            }
            FinishCommand = new DelegateCommand(finish, () => string.IsNullOrEmpty(ErrorText));
        }

        /// <summary>
        /// The utility columns, in file order.
        /// </summary>
        public ObservableCollection<VariableViewModel> Variables { get; }

        public DelegateCommand FinishCommand { get; }

        /// <summary>
        /// The number of attributes that the columns are given to.
        /// </summary>
        public int AttributeCount => Variables.Where(v => !v.IsNone).Select(v => v.Attribute).Distinct().Count();

        /// <summary>
        /// What is wrong with the description of the columns, or empty when nothing is.
        /// </summary>
        public string ErrorText
        {
            get
            {
                var utilities = Variables.Where(v => !v.IsNone).ToList();
                if (utilities.Count == 0)
                {
                    return "The file has no utility columns.";
                }
                if (Variables.Take(Variables.Count - 1).Any(v => v.IsNone))
                {
                    return "Only the last column can be the None utility.";
                }
                for (int i = 0; i < utilities.Count; i++)
                {
                    int previous = i == 0 ? 0 : utilities[i - 1].Attribute;
                    if (utilities[i].Attribute != previous && utilities[i].Attribute != previous + 1)
                    {
                        return $"The column '{utilities[i].Label}' is out of order: the columns of an attribute must stand side by side, and the attributes must be numbered in order from 1.";
                    }
                }
                var single = utilities.GroupBy(v => v.Attribute).FirstOrDefault(g => g.Count() < 2);
                if (single != null)
                {
                    return $"Attribute {single.Key} has only one column. Each attribute needs a column for each of at least two levels.";
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Tells the view and the owner that the description of the columns has changed, so that
        /// the errors and the attribute count are read again.
        /// </summary>
        public void RefreshVariables()
        {
            RaisePropertyChanged(nameof(ErrorText));
            RaisePropertyChanged(nameof(AttributeCount));
            FinishCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// True when the last column is the None utility.
        /// </summary>
        public bool HasNone()
        {
            return Variables.Count > 0 && Variables[Variables.Count - 1].IsNone;
        }

        /// <summary>
        /// The attributes as described: part-worth coded, labelled by number (Attribute1,
        /// Attribute2, ...), with a level per column labelled by the column's name and valued 1, 2,
        /// 3 and so on.
        /// </summary>
        public IAttributeModel GetAttributeModel()
        {
            var model = new AttributeModel();
            foreach (var attribute in Variables.Where(v => !v.IsNone).GroupBy(v => v.Attribute))
            {
                int index = model.AttributeCount;
                model.AddAttribute("Attribute" + attribute.Key, VariableDataType.Categorical, AttributeRankOrder.None, false);
                int value = 1;
                foreach (var variable in attribute)
                {
                    model.AddAttributeLevel(index, variable.Label, value++);
                }
                model.SetAttributeCodingMethod(index, AttributeCodingMethod.Categorical);
            }
            return model;
        }

        /// <summary>
        /// One utility column of the file.
        /// </summary>
        public class VariableViewModel : BindableBase
        {
            private int _attribute = 1;
            private bool _isNone;

            public VariableViewModel(string label)
            {
                Label = label;
            }

            /// <summary>
            /// The column's name, which becomes the label of its level.
            /// </summary>
            public string Label { get; }

            /// <summary>
            /// The number of the column's attribute, from 1.
            /// </summary>
            public int Attribute
            {
                get => _attribute;
                set => SetProperty(ref _attribute, value);
            }

            public bool IsNone
            {
                get => _isNone;
                set => SetProperty(ref _isNone, value);
            }
        }
    }
}
