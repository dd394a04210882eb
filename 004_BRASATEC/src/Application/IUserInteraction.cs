namespace BRASATEC.Application
{
    /// <summary>
    /// Lets an operation reach the user of the application that started it.
    /// </summary>
    public interface IUserInteraction
    {
        /// <summary>
        /// Shows a message with a caption, the answers the user may give and an icon, over the
        /// owner window when one is given, and returns the user's answer.
        /// </summary>
        UserInteractionResult Present(string messageBoxText, string caption, UserInteractionOption option, UserInteractionIcon icon = UserInteractionIcon.None, object owner = null);
    }
}
