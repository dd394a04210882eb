namespace BRASATEC.Desktop.Licensing.Abstractions.Models
{
    /// <summary>
    /// One licence as the simulator handles it: the sign-in library's licence model, so it is
    /// verified by that library and can be written into a package as XML.
    /// </summary>
    public class License : SawtoothOpenId.Desktop.Models.License
    {
    }
}
