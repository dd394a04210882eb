/*
 * Records a utility run as a label, a UtilityType and a file string, without any logic.
 */
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	public class SimArchiveUtilityRunInfo
	{
		#region Properties

		public string Label { get; set; }
		public UtilityType Type { get; set; }
		public string File { get; set; }

		#endregion
	}
}
