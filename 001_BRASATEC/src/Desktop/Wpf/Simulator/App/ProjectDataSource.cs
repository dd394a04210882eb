namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	/// <summary>
	/// The type of the data source file.
	/// </summary>
	internal enum ProjectDataSource
	{
		/// <summary>
		/// None is the enum's zero value, so an unset ProjectDataSource reads as None.
		/// </summary>
		None,
		HbuFile,
		CsvFile,
		SimPackageFile,
		ExternalApplication
	}
}
