using BRASATEC;
using BRASATEC.Analysis.Simulation;
using System.Collections.Generic;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
	/// <summary>
	/// Represents the result of a single objective.
	/// </summary>
	public class ObjectivesResult
	{

        public string Error;

		/// <summary>
		/// Results are keyed by a sequence of strings. Assigning through the setter replaces any
		/// existing item for that key.
		/// </summary>
		public ObjectivesResultItem this[params string[] key]
		{
			get
			{
				return Results[key];
			}
			set
			{
				Results[key] = value;
			}
		}
		public bool ContainsKey(params string[] key)
		{
			return Results.ContainsKey(key);
		}

		public bool Success = true;

		public BRASATEC.MultikeyDictionary<string, ObjectivesResultItem> Results = new MultikeyDictionary<string, ObjectivesResultItem>();

		/// <summary>
		/// This defaults to 1 when no market size has been set.
		/// </summary>
		public double MarketSize = 1;

		/// <summary>
		/// Holds the value error pair for a specific model.
		/// </summary>
		public class ValueErrorPair
		{
			/// <summary>
			/// The value.
			/// </summary>
			public double Value { get; set; }

			/// <summary>
			/// The model error.
			/// </summary>
			public double Error { get; set; }
		}

		/// <summary>
		/// A dictionary of the value error pairs per objective for a specific product.
		/// </summary>
		public class ObjectivesResultItem : Dictionary<ObjectiveFunction, ValueErrorPair>
		{
			/// <summary>
			/// Adds the specified value error pair for an objective function.
			/// </summary>
			/// <param name="func">The <see cref="ObjectiveFunction"/>.</param>
			/// <param name="value">The value.</param>
			/// <param name="error">The error.</param>
			public void Add(ObjectiveFunction func, double value, double error)
			{
				// The indexer is used instead of Dictionary.Add, so adding a second pair for the
				// same objective replaces the first rather than throwing.
				base[func] = new ValueErrorPair()
				{
					Value = value,
					Error = error
				};
			}

		}
	}
}
