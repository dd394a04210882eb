namespace BRASATEC.Desktop.Licensing.LicenseManager
{
    /// <summary>
    /// The products the simulator asks the licence manager about.
    /// </summary>
    public enum ProductCode
    {
        Simulator,
        PC,
        Client,
        ClientSimulatorBuilder,
        InterviewDataProcessing,
        AcbcQuants
    }
}
