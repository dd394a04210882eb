namespace BRASATEC.Desktop.Application.Abstractions
{
    /// <summary>
    /// Checks a label the user typed into an editable text before it is accepted.
    /// </summary>
    public interface IEditableTextLabelValidationInfoProvider
    {
        /// <summary>
        /// Returns false and the reason in <paramref name="error"/> when the text may not be used.
        /// </summary>
        bool ValidateText(string text, out string error);
    }
}
