using BRASATEC.Data;
using BRASATEC.Data.Demographics.Abstractions;
using BRASATEC.Shared.Serialization.Binary;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public interface IConjointProject
    {
        string ProjectLabel { get; set; }

        IDemographicProvider DemographicProvider { get; }

        IList<string> ExerciseLabels { get; }

        /// <summary>
        /// Gets an exercise by its label from ExerciseLabels.
        /// </summary>
        Task<IConjointExerciseInfo> GetExercise(string label, CancellationToken cancellationToken);

        /// <summary>
        /// Holds a label, so it should name one of ExerciseLabels.
        /// </summary>
        string SelectedExerciseLabel { get; set; }

        IDictionary<string, string> AdditionalSettings
        {
            get;
        }

        /// <summary>
        /// Keeps the scenarios' saved results beside the project.
        /// </summary>
        ISerializeBinaryInfo ResultsProvider { get; }
    }
}
