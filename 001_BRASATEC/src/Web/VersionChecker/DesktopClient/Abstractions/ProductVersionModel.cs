using System.Runtime.Serialization;

namespace BRASATEC.Web.VersionChecker.DesktopClient.Abstractions
{
    /// <summary>
    /// What the update server tells about a product's versions.
    /// </summary>
    [DataContract]
    public class ProductVersionModel
    {
        /// <summary>
        /// The product asked about.
        /// </summary>
        [DataMember(Name = "product")]
        public string Product { get; set; }

        /// <summary>
        /// The newest released version.
        /// </summary>
        [DataMember(Name = "latest")]
        public ProductVersionInfo Latest { get; set; }
    }
}
