namespace BRASATEC.Analysis.Simulation
{
    /// <summary>
    /// The user-defined pricing variables, by name, each holding a number or a formula as text.
    /// </summary>
    public class UserVariableDictionary : SerializableDictionary<string, string>, IUserVariableDictionary
    {
        /// <summary>
        /// Adding a name that already exists replaces its value, so copying variables into a
        /// dictionary that already holds the market size does not throw.
        /// </summary>
        public new void Add(string key, string value)
        {
            this[key] = value;
        }
    }
}
