using System.Collections.ObjectModel;
using System.Linq;
using Prism.Mvvm;
using BRASATEC.Analysis.Segmentation;
using BRASATEC.Data.Abstractions;
using BRASATEC.Data.Demographics.Abstractions;
using BRASATEC.Desktop.Wpf.Application;

namespace BRASATEC.Desktop.Wpf.Data.Segmentation
{
    /// <summary>
    /// The segment and weighting menus' choices over a project's demographics: each categorical
    /// variable with its categories as a segment option, and "None" followed by each continuous
    /// variable as a weight option, of which one is checked.
    /// </summary>
    public class SegmentMenuToolViewModel : BindableBase
    {
        private const string NoWeightLabel = "None";

        private IDemographicProvider _demographics;
        private ObservableCollection<SegmentVariableViewModel> _segmentoptions;
        private ObservableCollection<CheckBoxOption> _weightoptions;
        private SegmentationAnalysisMethod _segmentanalysismethod;

        private SegmentMenuToolViewModel() { }

        public static SegmentMenuToolViewModel Create(IDemographicProvider demographics)
        {
            var vm = new SegmentMenuToolViewModel() { _demographics = demographics };
            vm.UpdateDemographicsSource();
            return vm;
        }

        public ObservableCollection<SegmentVariableViewModel> SegmentOptions
        {
            get { return _segmentoptions; }
            set { SetProperty(ref _segmentoptions, value); }
        }

        public ObservableCollection<CheckBoxOption> WeightOptions
        {
            get { return _weightoptions; }
            set { SetProperty(ref _weightoptions, value); }
        }

        public SegmentationAnalysisMethod SegmentAnalysisMethod
        {
            get { return _segmentanalysismethod; }
            set { SetProperty(ref _segmentanalysismethod, value); }
        }

        /// <summary>
        /// Rebuilds the options from the demographics as they are now. Categories and the weight
        /// that were checked stay checked while their variables are still there; otherwise the
        /// weight falls back to "None".
        /// </summary>
        public void UpdateDemographicsSource()
        {
            var segmentoptions = new ObservableCollection<SegmentVariableViewModel>();
            foreach (DemographicVariable variable in _demographics.DemographicVariables.Where(v => v.VariableType == VariableType.Categorical))
            {
                SegmentVariableViewModel previous = SegmentOptions?.FirstOrDefault(o => o.Name == variable.Label);
                var option = new SegmentVariableViewModel(null, variable.Label, false);
                foreach (DemographicVariable.Category category in variable.Categories ?? new DemographicVariable.Category[0])
                {
                    bool wasChecked = previous != null && previous.SubCategories.Any(c => c.Name == category.Label && c.IsChecked == true);
                    option.SubCategories.Add(new SegmentVariableViewModel(option, category.Label, wasChecked));
                }
                option.UpdateFromSubCategories();
                segmentoptions.Add(option);
            }

            string checkedweight = WeightOptions?.SingleOrDefault(w => w.IsChecked)?.Label;
            var weightoptions = new ObservableCollection<CheckBoxOption>(new[] { NoWeightLabel }
                .Concat(_demographics.DemographicVariables.Where(v => v.VariableType == VariableType.Continuous).Select(v => v.Label))
                .Select(label => new CheckBoxOption(label)));
            (weightoptions.FirstOrDefault(w => w.Label == checkedweight) ?? weightoptions[0]).IsChecked = true;

            SegmentOptions = segmentoptions;
            WeightOptions = weightoptions;
        }
    }
}
