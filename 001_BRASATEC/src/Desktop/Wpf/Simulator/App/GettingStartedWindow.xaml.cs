/*
 * Code-behind for a tabbed getting-started wizard whose first tab picks a role. Choosing analyst
 * or end user sets which tab indexes the Next and Back buttons may land on, and then advances at
 * once. Both navigation handlers skip any index not in the chosen set. The checkbox stores the
 * inverse of its state in the application's ShowGettingStarted setting.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    [ExcludeFromCodeCoverage]
    internal partial class GettingStartedWindow : Window
    {
        /// <summary>
        /// Null until a role button is clicked. Next and Back both read it, so they depend on a
        /// role being chosen first, which the initially disabled Next button enforces.
        /// </summary>
        private int[] _tabstoshow;

        readonly int[] _analysttabs = new[] { 0, 1, 2, 4, 5, 6, 7, 8 };
        readonly int[] _clienttabs = new[] { 0, 3, 4, 5, 6, 8 };

        public GettingStartedWindow()
        {
            InitializeComponent();

            ckShowWizard.IsChecked = !GlobalApplicationProperties.AppSettings.ShowGettingStarted;

            // next button is disabled until a role button is clicked
            btNext.IsEnabled = false;

            // back button is disabled until after the next button is clicked
            btBack.IsEnabled = false;
            btBack.Visibility = Visibility.Hidden;

            tabs.SelectedIndex = 0;
        }

        private void ShowWizard_Checked(object sender, RoutedEventArgs e)
        {
            GlobalApplicationProperties.AppSettings.ShowGettingStarted = !ckShowWizard.IsChecked.Value;
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            btNext.IsEnabled = true;

            var index = tabs.SelectedIndex - 1;
            // Walks down past tabs hidden for the role; for example, with the client set, Back
            // from tab 3 tries 2 and then 1 before stopping at 0.
            while (!_tabstoshow.Contains(index))
            {
                index--;
            }

            tabs.SelectedIndex = index;

            // Landing on the first tab returns to role selection, so Back is disabled and hidden
            // again.
            if (tabs.SelectedIndex <= 0)
            {
                tabs.SelectedIndex = 0;
                btBack.IsEnabled = false;
                btBack.Visibility = Visibility.Hidden;
            }   
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            btBack.IsEnabled = true;
            btBack.Visibility = Visibility.Visible;

            var index = tabs.SelectedIndex + 1;
            while (!_tabstoshow.Contains(index))
            {
                index++;
            }

            tabs.SelectedIndex = index;

            // Next stays enabled only between the first and last tab, so reaching the last tab
            // disables it.
            btNext.IsEnabled = tabs.SelectedIndex > 0 && tabs.SelectedIndex < tabs.Items.Count - 1;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Analyst_Click(object sender, RoutedEventArgs e)
        {
            _tabstoshow = _analysttabs;

            btNext.IsEnabled = true;
            // Calls the Next handler directly so choosing a role moves straight to the role's
            // first tab after 0, which is tab 1 for analysts.
            Next_Click(null, e);
        }

        private void EndUser_Click(object sender, RoutedEventArgs e)
        {
            _tabstoshow = _clienttabs;

            btNext.IsEnabled = true;
            Next_Click(null, e);
        }
    }
}
