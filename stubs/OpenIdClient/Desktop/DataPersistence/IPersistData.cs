// Stand-in for the OpenId sign-in client library's local store interface.
namespace SawtoothOpenId.Desktop.DataPersistence
{
    /// <summary>
    /// A keyed store on disk under <see cref="BasePath"/>.
    /// </summary>
    public interface IPersistData
    {
        /// <summary>
        /// The folder that holds the store.
        /// </summary>
        string BasePath { get; }

        bool Exists(string key);

        T Retrieve<T>(string key);

        void Store<T>(string key, T value);

        void Delete(string key);
    }
}
