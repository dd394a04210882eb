namespace BRASATEC.Application
{
    /// <summary>
    /// The answers a user can give to a message (the buttons shown).
    /// </summary>
    public enum UserInteractionOption
    {
        Ok,
        YesNo,
        YesNoCancel
    }

    /// <summary>
    /// The icon a message is shown with.
    /// </summary>
    public enum UserInteractionIcon
    {
        None,
        Info,
        Question,
        Exclam,
        Error,
        Stop
    }

    /// <summary>
    /// The answer the user gave to a message.
    /// </summary>
    public enum UserInteractionResult
    {
        Ok,
        Yes,
        No,
        Cancel
    }
}
