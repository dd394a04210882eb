/*
 * Defines a respondent's utility set for XML serialization, with ID, weight, fit and utilities
 * each written as an attribute. It also defines the interface for providers that hold one utility
 * set per respondent, looked up by ID.
 */
using System.Xml.Serialization;

namespace BRASATEC.Data.Simulation
{
    public class UtilityCase
    {
        [XmlAttribute("ID")]
        public string ID { get; set; } 

        [XmlAttribute("Weight")]
        public double Weight { get; set; } 

        [XmlAttribute("Fit")]
        public double UtilityFit { get; set; } 

        [XmlAttribute("Utilities")]
        public double[] Utilities { get; set; } 
    }

    /// <summary>
    /// Any provider that presents individual sets of utilities.
    /// </summary>
    public interface IIndividualUtilities : IUtilityDataProvider
    {
        int NumRespondents { get; }
        bool IsRespondentAvailable(string strID);

        UtilityCase GetRespondent(string strID);
    }
}
