/*
 * A string-to-string dictionary that redeclares the indexer and Add on top of IDictionary.
 */
using System.Collections.Generic;

namespace BRASATEC.Analysis.Simulation
{
    public interface IUserVariableDictionary : IDictionary<string, string>
    {
        new string this[string key] { get; set; }
        void Add(string key, string value);
    }
}
