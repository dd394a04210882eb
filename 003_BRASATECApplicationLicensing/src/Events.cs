/*
 * Prism pub/sub events that Licensing publishes as sign-in and sign-out progress.
 */
using Prism.Events;

namespace BRASATEC.Desktop.Licensing.LicenseManager
{
    public class UserSignedInEvent : PubSubEvent
    {


    }

    public class SignInWindowClosedEvent : PubSubEvent
    {
    }

    public class UserSignedOutEvent : PubSubEvent
    {
    }

    /// <summary>
    /// The payload is the user-facing error message.
    /// </summary>
    public class LicensingErrorEvent : PubSubEvent<string>
    {
    }
}
