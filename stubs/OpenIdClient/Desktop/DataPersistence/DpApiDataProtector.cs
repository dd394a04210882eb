// Stand-in for the OpenId sign-in client library's DPAPI data protector; nothing is stored in this build, so it protects nothing.
namespace SawtoothOpenId.Desktop.DataPersistence
{
    /// <summary>
    /// The protector handed to <see cref="PersistEncryptedJson"/>.
    /// </summary>
    public class DpApiDataProtector
    {
    }
}
