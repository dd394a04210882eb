/*
 * Builds a view model around a fixed, in-memory conjoint exercise for a test window. Create is the
 * only way to get an instance: it makes an exercise whose attribute table holds Brand, Size and
 * Price with three levels each. It then fills Concepts with one row that has a key for each
 * attribute label and an empty string as the value. SelectedDataItems starts empty and IsDirty
 * starts false.
 */
namespace BRASATEC.Windows.Simulation.Conjoint {
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
    using BRASATEC.Data.Conjoint.Attributes.Abstractions;
    using BRASATEC.Desktop.Wpf.Application;
    

    internal class AttributeHelperTestViewModel : ViewModelBase {
        private bool _isdirty;

        /// <summary>
        /// A minimal exercise info. Its constructor fills AttributeInfo and NoneParameter, while
        /// the getter-only members have no setter or initialiser here and so stay null.
        /// </summary>
        class ExerciseImpl : IConjointExerciseInfo {
            public IAttributeTable AttributeInfo { get; set; }
            
            public bool NoneParameter { get; set; }

            public ExerciseImpl() {
                AttributeInfo = AttributeHelperTestViewModel.CreateAttributeTable();
                NoneParameter = false;
            }

            public string ExerciseLabel { get; set; }
            public IConditionalPriceInfo ReadOnlyConditionalPriceInfo { get; }

            public IConditionalPriceInfo ConditionalPriceInfo { get; }

            public IPricingInfo PricingInfo { get; }

            public IDesignConstraintInfo ReadOnlyDesignConstraintInfo { get; }

            public IDesignConstraintInfo DesignConstraintInfo { get; }

            public IHoldoutTaskInfo ReadOnlyHoldoutTaskInfo { get; }

            public IHoldoutTaskInfo HoldoutTaskInfo { get; }

            public IUtilityRunManager UtilityManager { get; set; }

            public IList<IConjointScenario> Scenarios { get; set; }

            public IDictionary<string, string> AdditionalSettings { get; set; }
        }
        /// <summary>
        /// The constructor is private, so instances come from Create, which sets Exercise and
        /// Concepts; a bare instance would have both null.
        /// </summary>
        private AttributeHelperTestViewModel() {
            this.SelectedDataItems = new ObservableCollection<BindableDynamicDictionary>();

        }

        public static AttributeHelperTestViewModel Create() {
            var result = new AttributeHelperTestViewModel() { Exercise = new ExerciseImpl() };
            var sel = new ObservableCollection<BindableDynamicDictionary>();
            var row = new BindableDynamicDictionary();
            // The loop reads the table through Exercise, so the row's keys follow the table's
            // order: Brand, Size, Price for the table built below.
            for (var i = 0; i < result.Exercise.AttributeInfo.Count; ++i)
            {
                row[result.Exercise.AttributeInfo[i].Label] = string.Empty;
            }
            sel.Add(row);
            // The row list is copied into a new collection, and sel itself is not kept.
            result.Concepts = new ObservableCollection<BindableDynamicDictionary>(sel);
            return result;
        }

        /// <summary>
        /// The order in which attributes are added here sets the key order of the concept row.
        /// Brand is unordered, Size decreasing and Price increasing, and only Price passes the
        /// extra true argument.
        /// </summary>
        private static BRASATEC.Data.Conjoint.Attributes.Core.AttributeTable CreateAttributeTable()
        {
            var result = new BRASATEC.Data.Conjoint.Attributes.Core.AttributeTable();
            var a1 = new BRASATEC.Data.Conjoint.Attributes.Abstractions.Attribute("Brand", BRASATEC.Data.Conjoint.Attributes.Abstractions.AttributeRankOrder.Unordered);
            a1.Add(new BRASATEC.Data.Conjoint.Attributes.Abstractions.AttributeLevel("BrandA", 1));
            a1.Add(new BRASATEC.Data.Conjoint.Attributes.Abstractions.AttributeLevel("BrandB", 2));
            a1.Add(new BRASATEC.Data.Conjoint.Attributes.Abstractions.AttributeLevel("BrandC", 3));
            result.Add(a1);
            var a2 = new BRASATEC.Data.Conjoint.Attributes.Abstractions.Attribute("Size", BRASATEC.Data.Conjoint.Attributes.Abstractions.AttributeRankOrder.Decreasing);
            a2.Add(new BRASATEC.Data.Conjoint.Attributes.Abstractions.AttributeLevel("Small", 1));
            a2.Add(new BRASATEC.Data.Conjoint.Attributes.Abstractions.AttributeLevel("Medium", 2));
            a2.Add(new BRASATEC.Data.Conjoint.Attributes.Abstractions.AttributeLevel("Large", 3));
            result.Add(a2);
            var a3 = new BRASATEC.Data.Conjoint.Attributes.Abstractions.Attribute("Price", BRASATEC.Data.Conjoint.Attributes.Abstractions.AttributeRankOrder.Increasing, true);
            a3.Add(new BRASATEC.Data.Conjoint.Attributes.Abstractions.AttributeLevel("Cheap", 1.1));
            a3.Add(new BRASATEC.Data.Conjoint.Attributes.Abstractions.AttributeLevel("Average", 2.22));
            a3.Add(new BRASATEC.Data.Conjoint.Attributes.Abstractions.AttributeLevel("Expensive", 3.333));
            result.Add(a3);
            return result;
        }

        public IConjointExerciseInfo Exercise { get; private set; }
        public ObservableCollection<BindableDynamicDictionary> Concepts { get; private set; }

        public bool IsDirty {
            get { return this._isdirty; }
            // Raises PropertyChanged on every assignment, even when the value is unchanged; only
            // code in this assembly can set it.
            internal set {
                this._isdirty = value;
                this.RaisePropertyChanged("IsDirty");
            }
        }
        public ObservableCollection<BindableDynamicDictionary> SelectedDataItems { get; set; }
    }
}
