// Stand-in for the OpenId sign-in client library's encrypted JSON store: it keeps nothing, so nothing stored is ever found. Its folder exists, since Licensing watches it.
using System;
using System.Collections.Generic;
using System.IO;

namespace SawtoothOpenId.Desktop.DataPersistence
{
    /// <summary>
    /// A store that keeps nothing. Its folder is created under the local application data folder.
    /// </summary>
    public class PersistEncryptedJson : IPersistData, IDisposable
    {
        private readonly DpApiDataProtector protector;

        public PersistEncryptedJson(DpApiDataProtector protector, string foldername)
        {
            this.protector = protector;
            BasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), foldername);
            Directory.CreateDirectory(BasePath);
        }

        public string BasePath { get; }

        /// <summary>
        /// Nothing is kept, so no key exists.
        /// </summary>
        public bool Exists(string key)
        {
            return false;
        }

        /// <summary>
        /// Nothing is kept, so every key is missing.
        /// </summary>
        public T Retrieve<T>(string key)
        {
            throw new KeyNotFoundException($"'{key}' is not stored.");
        }

        /// <summary>
        /// Keeps nothing.
        /// </summary>
        public void Store<T>(string key, T value)
        {
        }

        /// <summary>
        /// Nothing is kept, so there is nothing to delete.
        /// </summary>
        public void Delete(string key)
        {
        }

        public void Dispose()
        {
        }
    }
}
