// Stand-in for the OpenId sign-in client library's licence verification result.
namespace SawtoothOpenId.Desktop.Models
{
    /// <summary>
    /// Whether a licence passed verification.
    /// </summary>
    public class LicenseVerificationResult
    {
        public bool IsValid { get; }

        public LicenseVerificationResult(bool isvalid)
        {
            IsValid = isvalid;
        }
    }
}
