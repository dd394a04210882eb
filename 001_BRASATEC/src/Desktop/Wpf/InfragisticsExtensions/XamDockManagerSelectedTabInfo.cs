using Infragistics.Windows.DockManager;

namespace BRASATEC.Desktop.Wpf.InfragisticsExtensions
{
    /// <summary>
    /// Names a document tab of a dock manager: the dock manager and the ID of the tab's item.
    /// </summary>
    public class XamDockManagerSelectedTabInfo
    {
        public XamDockManager DockManager { get; set; }

        public string ID { get; set; }
    }
}
