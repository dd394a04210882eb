using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace BRASATEC.Desktop.Wpf.Data.CSVUtilities
{
    /// <summary>
    /// Dialog in which the user describes the utility columns of a CSV file; its DataContext is a
    /// CSVAttributeModelViewModel. Finish, enabled while the description has no error, closes it
    /// with a true dialog result, and Cancel with a false one.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class CsvAttributeModelWindow : Window
    {
        public CsvAttributeModelWindow()
        {
            InitializeComponent();
        }

        private void Finish_Click(object sender, RoutedEventArgs e)
        {
            // The button's FinishCommand runs after this, with the dialog already closed.
            DialogResult = true;
        }
    }
}
