using System.Windows.Controls;


namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal partial class DemographicsView
    {
        /// <summary>
        /// Code-behind only loads the XAML for this view.
        /// </summary>
        public DemographicsView()
        {
            InitializeComponent();
        }
    }
}
