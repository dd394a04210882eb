/*
 * Code-behind for the level labels and values override window, doing nothing beyond loading its
 * XAML.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    [ExcludeFromCodeCoverage]
    internal partial class LevelLabelsAndValuesOverrideWindow : Window
    {
        public LevelLabelsAndValuesOverrideWindow()
        {
            InitializeComponent();
        }
    }
}
