/*
 * Shows a message in a WPF message box and translates between the application's interaction enums
 * and WPF's. Present maps the option to buttons and the icon to an image, shows the box, then maps
 * the clicked button back to a result.
 */
using System.Windows;
using BRASATEC.Application;

namespace BRASATEC.Desktop.Wpf.Application
{
    /// <summary>
    /// Presents messages to the user in a WPF message box.
    /// </summary>
    public class MessageBoxUserInteraction : IUserInteraction
    {
        public UserInteractionResult Present(string messageBoxText, string caption, UserInteractionOption option, UserInteractionIcon icon = UserInteractionIcon.None, object owner = null)
        {
            // The box is owned by the given owner only when it is a Window; any other owner, or
            // null, gives an ownerless box.
            MessageBoxResult result = owner is Window window
                ? MessageBox.Show(window, messageBoxText, caption, ToButton(option), ToImage(icon))
                : MessageBox.Show(messageBoxText, caption, ToButton(option), ToImage(icon));

            switch (result)
            {
                case MessageBoxResult.Yes:
                    return UserInteractionResult.Yes;
                case MessageBoxResult.No:
                    return UserInteractionResult.No;
                case MessageBoxResult.Cancel:
                    return UserInteractionResult.Cancel;
                // OK, None and any other unmatched result come back as Ok, so a box with only an
                // OK button answers Ok.
                default:
                    return UserInteractionResult.Ok;
            }
        }

        private static MessageBoxButton ToButton(UserInteractionOption option)
        {
            switch (option)
            {
                case UserInteractionOption.YesNo:
                    return MessageBoxButton.YesNo;
                case UserInteractionOption.YesNoCancel:
                    return MessageBoxButton.YesNoCancel;
                // Any option other than YesNo and YesNoCancel, Ok included, gets a single OK
                // button.
                default:
                    return MessageBoxButton.OK;
            }
        }

        private static MessageBoxImage ToImage(UserInteractionIcon icon)
        {
            switch (icon)
            {
                case UserInteractionIcon.Info:
                    return MessageBoxImage.Information;
                case UserInteractionIcon.Question:
                    return MessageBoxImage.Question;
                case UserInteractionIcon.Exclam:
                    return MessageBoxImage.Exclamation;
                case UserInteractionIcon.Error:
                    return MessageBoxImage.Error;
                case UserInteractionIcon.Stop:
                    return MessageBoxImage.Stop;
                // Icons without a case here show no image.
                default:
                    return MessageBoxImage.None;
            }
        }
    }
}
