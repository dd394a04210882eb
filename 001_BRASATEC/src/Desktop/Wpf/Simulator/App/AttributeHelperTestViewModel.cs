using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis;
using BRASATEC.Data.Abstractions;
using BRASATEC.Data.Conjoint;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Analysis.Simulation;
namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	/// <summary>
	/// Test view model holding a fixed Brand, Size and Price table for trying attribute screens
	/// without survey data.
	/// </summary>
	[ExcludeFromCodeCoverage]
	class AttributeHelperTestViewModel : BindableBase
	{
		private bool _isdirty;

		private AttributeHelperTestViewModel()
		{
			SelectedDataItems = new ObservableCollection<BindableDynamicDictionary>();
		}

		/// <summary>
		/// Builds one concept whose keys are the attribute labels, each set to an empty string, so
		/// bindings find every column.
		/// </summary>
		public static AttributeHelperTestViewModel Create()
		{
			var vm = new AttributeHelperTestViewModel { Exercise = new ExerciseImpl() };
			var concepts = new ObservableCollection<BindableDynamicDictionary>();
			var concept = new BindableDynamicDictionary();
			// The cast assumes the table is also an IList of Attribute, which holds for the
			// AttributeTable built here.
			var attributes = (IList<Attribute>) vm.Exercise.AttributeInfo;
			for (int i = 0; i < attributes.Count; i++)
			{
				concept[attributes[i].Label] = string.Empty;
			}
			concepts.Add(concept);
			vm.Concepts = new ObservableCollection<BindableDynamicDictionary>(concepts);
			return vm;
		}

		/// <summary>
		/// Three attributes with three levels each; only Price is flagged true in the fourth slot,
		/// and its values 1.1, 2.22 and 3.333 differ in decimal places.
		/// </summary>
		private static AttributeTable CreateAttributeTable()
		{
			var table = new AttributeTable();

			var brand = new Attribute("Brand", AttributeRankOrder.None, false, VariableType.Numeric, null);
			brand.Add(new AttributeLevel("BrandA", 1.0));
			brand.Add(new AttributeLevel("BrandB", 2.0));
			brand.Add(new AttributeLevel("BrandC", 3.0));
			table.Add(brand);

			var size = new Attribute("Size", AttributeRankOrder.None, false, VariableType.Numeric, null);
			size.Add(new AttributeLevel("Small", 1.0));
			size.Add(new AttributeLevel("Medium", 2.0));
			size.Add(new AttributeLevel("Large", 3.0));
			table.Add(size);

			var price = new Attribute("Price", AttributeRankOrder.None, true, VariableType.Numeric, null);
			price.Add(new AttributeLevel("Cheap", 1.1));
			price.Add(new AttributeLevel("Average", 2.22));
			price.Add(new AttributeLevel("Expensive", 3.333));
			table.Add(price);

			return table;
		}

		public IConjointExerciseInfo Exercise { get; private set; }

		public ObservableCollection<BindableDynamicDictionary> Concepts { get; private set; }

		public bool IsDirty
		{
			get { return _isdirty; }
			// Raises change notification on every set, even when the value is unchanged.
			internal set
			{
				_isdirty = value;
				RaisePropertyChanged("IsDirty");
			}
		}

		public ObservableCollection<BindableDynamicDictionary> SelectedDataItems { get; set; }

		/// <summary>
		/// Only AttributeInfo and NoneParameter are filled in; the getter-only info members stay
		/// null.
		/// </summary>
		private class ExerciseImpl : IConjointExerciseInfo
		{
			public IAttributeTable AttributeInfo { get; set; }

			public bool NoneParameter { get; set; }

			public ExerciseImpl()
			{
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
