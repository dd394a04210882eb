namespace BRASATEC.Desktop.Licensing.LicenseManager
{
    /// <summary>
    /// The licensing tiers a user can work under; which ones are offered follows the sizes of the
    /// user's licences. Each tier is one value; its other names are the same value.
    /// </summary>
    public enum LicensingMode
    {
        Commercial,
        Retail = Commercial,
        Research,
        Academic,
        Education = Academic,
        EducationalOrNonProfit = Academic
    }
}
