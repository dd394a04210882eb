/*
 * Carries a licensing error message in EventArgs form; the message is fixed at construction.
 */
using System;

namespace BRASATEC.Desktop.Licensing.LicenseManager
{
    
    /// <summary>
    /// EventArgs for LicensingError event.
    /// </summary>
    public class LicensingErrorEventArgs : EventArgs
    {


        public string ErrorMessage
        {
            get;
            private set;
        }

        public LicensingErrorEventArgs(string errormessage)
        {
            // A null message is stored as given.
            ErrorMessage = errormessage;
        }
    }
}
