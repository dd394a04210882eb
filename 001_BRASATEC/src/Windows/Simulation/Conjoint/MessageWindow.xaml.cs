/*
 * Code-behind for a simple message dialog that shows text under the simulator's message box title
 * and closes when OK is clicked.
 */
using System.Windows;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    internal partial class MessageWindow
    {
        public MessageWindow()
        {
            InitializeComponent();
            Title = SimulatorApp.MessageBoxTitle;
        }

        public string Message
        {
            get { return txtMessage.Text; }
            set { txtMessage.Text = value; }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
