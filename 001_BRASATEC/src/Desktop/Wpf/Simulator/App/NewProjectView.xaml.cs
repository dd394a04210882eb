/*
 * Code-behind for the new project view, a user control whose constructor just loads its
 * XAML-defined layout through InitializeComponent and adds no behavior.
 */
using Infragistics.Windows.DataPresenter;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// Interaction logic for NewProjectView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal partial class NewProjectView : UserControl
    {
        public NewProjectView()
        {
            InitializeComponent();
        }
    }
}
