using System.Windows;

namespace BRASATEC.Desktop.Wpf.Licensing
{
    /// <summary>
    /// The window the licence manager's sign-in runs under: the caller owns it to its own window
    /// and passes it to SignInAsync as the parent window of the sign-in.
    /// </summary>
    public partial class RequestSignInWindow : Window
    {
        public RequestSignInWindow()
        {
            InitializeComponent();
        }
    }
}
