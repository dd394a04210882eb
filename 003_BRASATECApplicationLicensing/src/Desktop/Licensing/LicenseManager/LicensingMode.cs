namespace BRASATEC.Desktop.Licensing.LicenseManager
{
    /// <summary>
    /// The licensing tiers a user can work under; which ones are offered follows the sizes of the
    /// user's licences.
    /// </summary>
    public enum LicensingMode
    {
        Commercial,
        Retail,
        Research,
        Academic,
        Education,
        EducationalOrNonProfit
    }
}
