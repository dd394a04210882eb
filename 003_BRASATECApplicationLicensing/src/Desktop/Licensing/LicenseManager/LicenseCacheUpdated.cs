using Prism.Events;

namespace BRASATEC.Desktop.Licensing.LicenseManager
{
    /// <summary>
    /// Published after the licence manager has fetched the licences again.
    /// </summary>
    public class LicenseCacheUpdated : PubSubEvent
    {
    }
}
