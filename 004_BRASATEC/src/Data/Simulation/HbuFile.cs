using System.IO;

using BRASATEC.Data.Conjoint;
using BRASATEC.Application;
using BRASATEC.Analysis;

namespace BRASATEC.Data.Simulation
{
    /// <summary>
    /// All properties have private setters, so only this class can fill them.
    /// </summary>
    internal class HbuFile
    {
        #region Properties

        public int NumAttributes { get; private set; }
        public int[] NumLevels { get; private set; }

        public AttributeCodingMethod[] AttributeCodings { get; private set; }

        public Interaction[] Interactions { get; private set; }

        public UtilityRecord[] Cases { get; private set; }

        #endregion

        #region Methods

        public void Read(string strFile)
        {
            
            // Loads the whole file into memory at once.
            string strContents = File.ReadAllText(strFile);


        }


        #endregion

        #region Child Class
        /// <summary>
        /// The private setters leave instances at default values outside this class.
        /// </summary>
        public class Interaction
        {
            public int Attribute1 { get; private set; }
            public int Attribute2 { get; private set; }
        }
        #endregion
    }
}
