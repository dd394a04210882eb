/*
 * Stores ObjectivesResultItem values under composite keys made of several strings, with add,
 * indexer and lookup.
 */
namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public interface IObjectiveResultProvider
    {
        void Add(string[] key, ObjectivesResultItem value);
        ObjectivesResultItem this[params string[] key] { set; get; }
        bool ContainsKey(params string[] key);
    }
}
