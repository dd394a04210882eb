namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	public static class LicensingConstants
	{
		public const string SimulatorProductID = "SIMS";
		public const string ClientSimBuilderProductID = "CLIENTSIMBLDRS";

		// SizeIDs are used by this application (and also by the WPF app that uses its components)
		// The below SizeIDs come directly from the XML sent back by the license server (the SubType values of <Attr>)
		public const string DemoSizeID = "Demonstration";
		public const string StandardSizeID = "Standard";
		public const string AdvancedSizeID = "Advanced";
		public const string AcademicSizeID = "Academic";
		public const string AcademicResearchSizeID = "Academic Research";

		// Actual sizes retrieved from the license server
		public const int StandardSize = 1;
		public const int AcademicSize = 2;
		public const int AcademicResearchSize = 3;
		public const int AdvancedSize = 4;
	}
}
