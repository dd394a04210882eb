using System;
using System.Runtime.Serialization;

namespace BRASATEC.Web.VersionChecker.DesktopClient.Abstractions
{
    /// <summary>
    /// One released version of a product.
    /// </summary>
    [DataContract]
    public class ProductVersionInfo
    {
        [DataMember(Name = "version")]
        private string _version;

        public Version Version
        {
            get => string.IsNullOrEmpty(_version) ? null : Version.Parse(_version);
            set => _version = value?.ToString();
        }

        /// <summary>
        /// Where the release can be downloaded.
        /// </summary>
        [DataMember(Name = "downloadUrl")]
        public string DownloadUrl { get; set; }

        /// <summary>
        /// What the release changes.
        /// </summary>
        [DataMember(Name = "releaseNotes")]
        public string ReleaseNotes { get; set; }
    }
}
