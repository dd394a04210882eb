/*
 * Carries an ID and an array of objective scores through IDominationRankObjectivesProvider as
 * plain settable properties.
 */
namespace BRASATEC.Analysis.Simulation.Conjoint
{
	class SimpleObjectiveScoresInfo : IDominationRankObjectivesProvider
	{
		#region Implementation of IDominationRankObjectivesProvider

		public string ID
		{
			get;
			set;
		}

		/// <summary>
		/// The setter keeps the caller's array itself, so later changes to that array show here.
		/// </summary>
		public double[] ObjectiveScores
		{
			get;
			set;
		}

		#endregion
	}
}
