using System.Linq;

namespace BRASATEC.Data.Simulation
{
    /// <summary>
    /// Exposes HB utilities from a file.
    /// </summary>
    public interface IUtilityFileDataProvider : IUtilityDataProvider
    {
        /// <summary>
        /// A Windows Forms file dialog filter, in the form description|pattern.
        /// </summary>
        string FileFilter { get; }
    }
}
