using BRASATEC.Data;
using BRASATEC.Data.Demographics.Abstractions;
using System.Collections.Generic;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public interface IConjointProject
    {
        string ProjectLabel { get; set; }

        IDemographicProvider DemographicProvider { get; }

        int ExerciseCount { get; }

        IEnumerable<string> ExerciseLabels { get; }

        /// <summary>
        /// Gets an exercise by position; the overload below gets one by label from ExerciseLabels.
        /// </summary>
        IConjointExerciseInfo GetExercise(int idx);

        IConjointExerciseInfo GetExercise(string label);

        /// <summary>
        /// Holds a label, so it should name one of ExerciseLabels.
        /// </summary>
        string SelectedExerciseLabel { get; set; }

        SerializableDictionary<string, string> AdditionalSettings
        {
            get;
        }
    }
}
