/*
 * Keeps a file path fixed after construction and exposes its file name as a label.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	[ExcludeFromCodeCoverage]
	internal class RecentProjectInfo
	{
		#region Public Properties

		public string FullPath { get; private set; }

		public string Label
		{
			// Computed on every read, so a path ending in proj\demo.sim gives demo.sim.
			get { return Path.GetFileName(FullPath); }
		}

		#endregion

		#region Constructor

		public RecentProjectInfo(string fullpath)
		{
			this.FullPath = fullpath;
		}

		#endregion
	}
}
