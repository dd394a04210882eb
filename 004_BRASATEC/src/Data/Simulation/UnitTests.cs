using System.Diagnostics;
using System.Linq;
using BRASATEC.Analysis;

namespace BRASATEC.Data.Simulation
{
    /// <summary>
    /// Implement all unit tests as public static methods, and call from within the single exe through the Run method
    /// </summary>
    public static class UnitTests
    {
        /// <summary>
        /// Runs the test procedure in DEBUG builds only.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Run()
        {
            //User simulation
            UtilityRecord[] ucases = new UtilityRecord[] { new UtilityRecord() { ID = "Casey", Weight = 1, Fit = 1, Utilities = new double[] { 1, 2, 3 } } };
            // The round trip only checks that writing and reading back completes without throwing.
            // The read result is not compared with the input.
            XmlSerializer<UtilityRecord[]>.ReadFromString(XmlSerializer<UtilityRecord[]>.WriteToString(ucases, ""), "");
        }
    }
}
