/*
 * Pairs an attribute number with a level number, both settable integers.
 */
namespace BRASATEC.Analysis.Simulation.Conjoint {
    public class AttributeLevelPair {
        public int Attribute {get;set;}
        public int Level {get;set;}
        /// <summary>
        /// Leaves both values at zero until they are set.
        /// </summary>
        public AttributeLevelPair()
        {

        }
    }
}
