using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BRASATEC.Application;
using BRASATEC.Data;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    /// <summary>
    /// Holds the state of a single fit in static fields, so two fits running at the same time would
    /// overwrite each other.
    /// </summary>
    public static class ExponentCalculator
    {
        private static double[][] Targets;
        private static ConjointScenarioSettings[] Settings;
        private static IUtilityDataProvider Utilities;
        private static IConjointExerciseInfo Exercise;
        private static IAttributeModel AttributeModel;
        private static double[][][] Options;
        private static bool[] IncludeNone;
        private static Simulator Simulator;

        /// <summary>
        /// Computes the exponent adjustment for a set of target shares by line search.
        /// The line search runs over the base-10 logarithm of the exponent in the range [-4,4].
        /// </summary>
        /// <param name="targets">The target shares to fit selection against</param>
        /// <param name="usemultistore">Whether the multi-store settings of the scenarios are applied</param>
        /// <param name="tasks">Dimension[1] - scenario, Dimension[2] all choices, Dimension[3] - attribute levels</param>
        /// <param name="includenone">A boolean indicator per task whether the task includes a none option</param>
        /// <param name="utilities">The utility set used for the simulation</param>
        /// <param name="exercise">The exercise the tasks belong to</param>
        /// <param name="locale">The culture used to read the option values</param>
        /// <returns>The exponent which given the tasks and utilities will hit the targets most closely</returns>
        public static double ComputeExponentAdjustment(ref double[][] targets, bool usemultistore, int[][][] tasks, bool[] includenone, IUtilityDataProvider utilities, IConjointExerciseInfo exercise, CultureInfo locale)
        {
            // Damn you generics without type coveriance...
            IConjointScenario[] scenarios = tasks
                .Select((t, i) => HoldoutTaskConverter.ConvertTask(exercise, t, includenone[i]))
                .ToArray();
            return ComputeExponentAdjustment(ref targets, usemultistore, scenarios, utilities, exercise, locale );
        }
        public static double ComputeExponentAdjustment(ref double[][] targets, bool usemultistore, string[][][] tasks, bool[] includenone, IUtilityDataProvider utilities, IConjointExerciseInfo exercise, CultureInfo locale)
        {
            // Damn you generics without type coveriance...
            IConjointScenario[] scenarios = tasks
                .Select((t, i) => HoldoutTaskConverter.ConvertTask(exercise, t, includenone[i]))
                .ToArray();
            return ComputeExponentAdjustment( ref targets, usemultistore, scenarios, utilities, exercise, locale );
        }
        /// <summary>
        /// Normalizes each target row in place through the ref parameter, so the caller's arrays
        /// hold the normalized shares afterwards.
        /// </summary>
        public static double ComputeExponentAdjustment(ref double[][] targets, bool usemultistore, IConjointScenario [] scenarios, IUtilityDataProvider utilities, IConjointExerciseInfo exercise, CultureInfo locale )
        {
            AttributeModel = ( utilities as IUtilityAttributeModelProvider ).GetAttributeModel( );
            // The utilities must match the effects-coded parameter count, including the none
            // parameter, or the fit stops before any simulation runs.
            if(utilities.UtilityCount != AttributeModel.GetCodedParameterCount(VariableCodingMethod.EffectsCoding, true, exercise.NoneParameter))
            {
                throw new Exception("The utility count does not match the attribute table.");
            }
           
            for (int i = 0; i < targets.Length; i++)
            {
                targets[i] = targets[i].Normalize( );
            }
            Targets = targets;
            Utilities = utilities;
            Exercise = exercise;
            Options = new double[scenarios.Length][][];
            Settings = new ConjointScenarioSettings[scenarios.Length];
            for( int i = 0; i < scenarios.Length; i++ )
            {
                var scenario = scenarios[i];
                if( scenario.Options.Count( ) == 0 )
                {
                    throw new Exception( "The scenario has no defined options or products." );
                }
                
                // Works on a clone so the forced method and the multistore flag do not change the
                // caller's scenario.
                Settings[i] = scenario.Settings.Clone( );
                // Multistore is applied only when the caller asks for it and the scenario holds
                // enough store information.
                Settings[i].ExternalEffectsSettings.UseMultistore = usemultistore && Settings[i].ExternalEffectsSettings.MultiStoreSettings.HasInfo;
                //the expoent calculation must always make use of share of preference as the method
                Settings[i].SimulationMethod = SimulationMethod.ShareOfPreference;

                var options = scenario.Options.Select( x => x.ToOptionValues( exercise, locale ).ToArray( ) ).ToArray( );

                Options[i] = options.RowCount( ).AllocateMatrix<double>( options.ColumnCount( ) );

                for( int r = 0; r < options.Length; r++ )
                {
                    for( int c = 0; c < options[r].Length; c++ )
                    {
                        // A range attribute is fixed at its default, so each option gives one
                        // point value.
                        if( options[r][c].IsRange )
                        {
                            Options[i][r][c] = options[r][c].Default.Value;
                        }
                        else
                        {
                            Options[i][r][c] = options[r][c].Value.Value;
                        }
                    }
                }
            }
            IncludeNone = scenarios.Select(s => s.IncludeNoneOption).ToArray();
            Simulator = Simulator.CreateSimulator( Exercise );

            // The search runs over log10 of the exponent, so the range [-4,4] covers exponents
            // from 0.0001 to 10000.
            var lo	= -4.0;
            var hi	= 4.0;
            // Starts above any error Sim can return, so the first successful evaluation always
            // becomes the best so far.
            double f	= int.MaxValue;
            var x	= 0.0;
            // Perform the Line Search
            for( double step = 1.0 / 10; step >= 0.0001; step /= 10 )
            {
                var fbak = f;
                var found = false;
                for( double e = lo; e <= hi; e += step )
                {
                    var r = Math.Pow( 10, e );
                    var fn = Sim( r );
                    if( fn < f )
                    {
                        // On an improvement the lower bound moves to one step below the new best,
                        // so the next, finer pass searches around it.
                        lo = e - step;
                        f = fn;
                        x = r;
                        found = true;
                        continue;
                    }
                    // The scan stops at the first worse value after an improvement, which assumes
                    // the error has a single minimum along the scan.
                    if( fn > f && found ) { hi = e; break; }
                }
                // Stops early once a pass improves the error by less than 1e-5.
                if( ( fbak - f ) < 1.0 * Math.Pow( 10,-5 ) ) { break; }
            }
            // x is left at 0 when no evaluation ever beats the starting error.
            return x;
        }

        /// <summary>
        /// This computes the error from the simulation.  We define the error as the average Euclidean distance
        /// between the target shares and the shares simulated with this exponent.
        /// </summary>
        private static double Sim( double exponent )
        {
            var error = new List<double>( );
            for( int i = 0; i < Options.GetLength( 0 ); i++ )
            {
                var manager = SimulationMethodFactory.Create( Settings[i].SimulationMethod, Exercise, AttributeModel, IncludeNone[i], Settings[i] );
                SimulatorOutput results = null;
                try
                {
                    if( Utilities.UtilityType == UtilityType.Aggregate )
                    {
                        results = Simulator.Simulate( Options[i], Utilities as IAggregateUtilities, AttributeModel, IncludeNone[i], exponent, manager );
                    }
                    else
                    {
                        results = Simulator.Simulate(
                            Options[i],
                            Utilities as IIndividualUtilities,
                            AttributeModel,
                            IncludeNone[i],
                            exponent,
                            manager,
                            new SingleSegmentProvider( ) );
                    }
                    if( results.Success )
                    {
                        //get the shares
                        var shares = results.SharesBySegment["Total@INTERNAL"].Shares;
                        error.Add( Targets[i].EuclideanDistance( shares ) );
                    }
                    else
                    {
                        // One failed simulation makes the whole exponent score as int.MaxValue, so
                        // the search never picks it.
                        return int.MaxValue;
                    }
                }
                finally
                {
                    if( results != null ) results.Dispose( );
                }
            }

            // The result is the mean over scenarios of the Euclidean distance, clamped to the int
            // range.
            return Math.Max( Math.Min( error.Average( ), int.MaxValue ), int.MinValue );
        }
    }
}
