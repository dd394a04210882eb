/*
 * Code-behind for the graph options window, which only loads its XAML-defined content.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    [ExcludeFromCodeCoverage]
    internal partial class GraphOptionsWindow
    {
        public GraphOptionsWindow()
        {
            InitializeComponent();
        }
    }
}
