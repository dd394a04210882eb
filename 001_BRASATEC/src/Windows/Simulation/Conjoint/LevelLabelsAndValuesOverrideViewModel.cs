/*
 * Backs a dialog that shows, for each attribute, its current and proposed level values and asks
 * whether to apply the proposal. Create fills the read-only texts and copies the given values into
 * an observable collection. The apply and reject commands set ShouldApply to true or false and
 * close the window passed as their parameter. ShouldApply starts false, so closing the window any
 * other way leaves it false.
 */
using BRASATEC.Desktop.Wpf.Application;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    class LevelLabelsAndValuesOverrideViewModel : ViewModelBase
    {
        private LevelLabelsAndValuesOverrideViewModel()
        {
            this.ApplyNewValuesCommand = new BasicCommand(this.ApplyNewValues);
            this.RejectNewValuesCommand = new BasicCommand(this.RejectNewValues);
        }

        public static LevelLabelsAndValuesOverrideViewModel Create(string title, string header, string prompt, string extranote, IEnumerable<ValuesViewModel> values)
        {
            return new LevelLabelsAndValuesOverrideViewModel()
            {
                TitleText = title,
                HeaderText = header,
                PromptText = prompt,
                ExtraNoteText = extranote,
                ValuesInfo = new ObservableCollection<ValuesViewModel>(values)
            };
        }

        public string TitleText { get; private set; }
        public string HeaderText { get; private set; }
        public string PromptText { get; private set; }
        public string ExtraNoteText { get; private set; }

        public ObservableCollection<ValuesViewModel> ValuesInfo { get; private set; }

        /// <summary>
        /// The setter is public, so code outside the commands can also change the result.
        /// </summary>
        public bool ShouldApply { get; set; } = false;

        public BasicCommand ApplyNewValuesCommand { get; private set; }

        private void ApplyNewValues(object parameter)
        {
            this.ShouldApply = true;
            Window window = parameter as Window;

            if (window != null)
            {
                window.Close();
            }
        }

        public BasicCommand RejectNewValuesCommand { get; private set; }

        private void RejectNewValues(object parameter)
        {
            this.ShouldApply = false;
            Window window = parameter as Window;

            if (window != null)
            {
                window.Close();
            }
        }

        /// <summary>
        /// One attribute's comparison: each value dictionary maps a value text to a brush, and
        /// CurrentLabels and the header texts are kept separately.
        /// </summary>
        internal class ValuesViewModel : ViewModelBase
        {
            public string AttributeLabel { get; set; }
            public Dictionary<string, Brush> CurrentValues { get; set; }
            public Dictionary<string, Brush> ProposedValues { get; set; }
            public IEnumerable<string> CurrentLabels { get; set; }
            public string CurrentValuesHeaderText { get; set; }
            public string ProposedValuesHeaderText { get; set; }
        }
    }
}
