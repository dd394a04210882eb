namespace BRASATEC.Desktop.Licensing.LicenseManager
{
    /// <summary>
    /// The parts of a product a licence limit can be asked for.
    /// </summary>
    public enum LicenseComponent
    {
        Simulator
    }
}
