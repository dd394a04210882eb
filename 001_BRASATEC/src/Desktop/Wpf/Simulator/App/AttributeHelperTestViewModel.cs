/*
 * Builds a self-contained view model for exercising attribute-related UI without loading real
 * data. Create pairs an in-memory exercise with one concept row. The exercise holds a fixed
 * three-attribute table with three levels each. The concept row has one empty-string entry per
 * attribute label. The view model exposes change notification only for IsDirty. Concepts and
 * Exercise are set once by Create, while SelectedDataItems starts empty and can be replaced by
 * bindings.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis;
using BRASATEC.Data;
using BRASATEC.Data.Abstractions;
using BRASATEC.Data.Conjoint;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Analysis.Simulation;
namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	[ExcludeFromCodeCoverage]
	class AttributeHelperTestViewModel : BindableBase
	{
		/// <summary>
		/// Backing field for IsDirty, which writes it and raises the notification.
		/// </summary>
		private bool _isdirty;

		/// <summary>
		/// Private so instances come only from Create; SelectedDataItems starts as an empty
		/// collection so bindings never see null.
		/// </summary>
		private AttributeHelperTestViewModel()
		{
			SelectedDataItems = new ObservableCollection<BindableDynamicDictionary>();
		}

		/// <summary>
		/// The exercise must exist before the loop, because the loop reads its attribute table.
		/// With Brand, Size and Price, the single concept ends up as Brand="", Size="", Price="".
		/// </summary>
		public static AttributeHelperTestViewModel Create()
		{
			var vm = new AttributeHelperTestViewModel { Exercise = new ExerciseImpl() };
			var concepts = new ObservableCollection<BindableDynamicDictionary>();
			var concept = new BindableDynamicDictionary();
			var attributes = vm.Exercise.AttributeInfo;
			// Each attribute label becomes a dictionary key; duplicate labels would write to the
			// same key, leaving fewer entries than attributes.
			for (int i = 0; i < attributes.Count; i++)
			{
				concept[attributes[i].Label] = string.Empty;
			}
			concepts.Add(concept);
			// The new collection is filled from the items of concepts, so Concepts holds exactly
			// the one concept built above.
			vm.Concepts = new ObservableCollection<BindableDynamicDictionary>(concepts);
			return vm;
		}

		/// <summary>
		/// Builds a fresh table on each call. Levels are added after construction because each
		/// attribute is created with a null level list. Only Price is flagged as the price
		/// attribute, and its level values (1.1, 2.22, 3.333) are non-integers, unlike the 1-to-3
		/// values of the others.
		/// </summary>
		private static AttributeTable CreateAttributeTable()
		{
			var table = new AttributeTable();

			var brand = new Attribute("Brand", rankOrder: AttributeRankOrder.None, isPrice: false, variableType: VariableDataType.Numeric, levels: null);
			brand.AddLevel(new AttributeLevel("BrandA", 1.0));
			brand.AddLevel(new AttributeLevel("BrandB", 2.0));
			brand.AddLevel(new AttributeLevel("BrandC", 3.0));
			table.AddAttribute(brand);

			var size = new Attribute("Size", rankOrder: AttributeRankOrder.None, isPrice: false, variableType: VariableDataType.Numeric, levels: null);
			size.AddLevel(new AttributeLevel("Small", 1.0));
			size.AddLevel(new AttributeLevel("Medium", 2.0));
			size.AddLevel(new AttributeLevel("Large", 3.0));
			table.AddAttribute(size);

			var price = new Attribute("Price", rankOrder: AttributeRankOrder.None, isPrice: true, variableType: VariableDataType.Numeric, levels: null);
			price.AddLevel(new AttributeLevel("Cheap", 1.1));
			price.AddLevel(new AttributeLevel("Average", 2.22));
			price.AddLevel(new AttributeLevel("Expensive", 3.333));
			table.AddAttribute(price);

			return table;
		}

		public IConjointExerciseInfo Exercise { get; private set; }

		public ObservableCollection<BindableDynamicDictionary> Concepts { get; private set; }

		public bool IsDirty
		{
			get { return _isdirty; }
			// Raises the change notification on every assignment, even when the value is
			// unchanged.
			internal set
			{
				_isdirty = value;
				RaisePropertyChanged("IsDirty");
			}
		}

		public ObservableCollection<BindableDynamicDictionary> SelectedDataItems { get; set; }

		/// <summary>
		/// Only AttributeInfo and NoneParameter are assigned. Every get-only member stays null, and
		/// the settable ones stay null until set.
		/// </summary>
		private class ExerciseImpl : IConjointExerciseInfo
		{
			public IAttributeTable AttributeInfo { get; set; }

			public bool NoneParameter { get; set; }

			public ExerciseImpl()
			{
				// Calls the outer static builder, so each exercise instance owns its own attribute
				// table.
				AttributeInfo = CreateAttributeTable();
				NoneParameter = false;
			}

			public string ExerciseLabel { get; set; }

			public ConditionalPriceInfo ReadOnlyConditionalPriceInfo { get; }

			public ConditionalPriceInfo ConditionalPriceInfo { get; }

			public IPricingInfo PricingInfo { get; }

			public IDesignConstraintInfo ReadOnlyDesignConstraintInfo { get; }

			public IDesignConstraintInfo DesignConstraintInfo { get; }

			public IHoldoutTaskInfo ReadOnlyHoldoutTaskInfo { get; }

			public IHoldoutTaskInfo HoldoutTaskInfo { get; }

			public IUtilityRunManager UtilityManager { get; set; }

			public IList<IConjointScenario> Scenarios { get; set; }

			public IDictionary<string, string> AdditionalSettings { get; set; }
		}
	}
}
