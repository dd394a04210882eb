/*
 * Sign-in outcome in EventArgs form, with success derived from the message.
 */
using System;

namespace BRASATEC.Desktop.Licensing.LicenseManager
{

    /// <summary>
    /// EventArgs for the SignIn event.
    /// </summary>
    public class SignInEventArgs : EventArgs
    {

        public bool Success
        {
            get;
            private set;
        }

        public string ErrorMessage
        {
            get;
            private set;
        }

        public SignInEventArgs(string errormessage)
        {
            // A null or empty message means success; for example, "timeout" gives Success false.
            Success = string.IsNullOrEmpty(errormessage);
            ErrorMessage = errormessage;
        }
    }
}
