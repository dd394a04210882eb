/*
 * Code-behind for the randomized first choice settings window; its only work is loading the
 * XAML-defined content through InitializeComponent in the constructor.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// Interaction logic for RandomizedFirstChoiceSettingsWindow.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal partial class RandomizedFirstChoiceSettingsWindow : Window
    {
        public RandomizedFirstChoiceSettingsWindow()
        {
            InitializeComponent();
        }
    }
}
