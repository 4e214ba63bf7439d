/*
 * Shows a standard WPF message box with an information or a warning icon and reduces its answer to
 * Yes or No.
 */
using System.Windows;

namespace Pegasus.Client.Core.Messaging;

public static class MessageBoxWPF
{
    public enum MessageBoxResultWPF
    {
        Yes,
        No
    }

    /// <summary>
    /// OK and Yes give Yes; anything else gives No.
    /// </summary>
    public static MessageBoxResultWPF Show(string message, string caption, MessageBoxButton button, bool isInformation)
    {
        var result = MessageBox.Show(message, caption, button, isInformation ? MessageBoxImage.Information : MessageBoxImage.Warning);
        return result == MessageBoxResult.OK || result == MessageBoxResult.Yes ? MessageBoxResultWPF.Yes : MessageBoxResultWPF.No;
    }

    public static MessageBoxResultWPF Show(string message)
    {
        // For example, Show("Saved") shows a warning icon, an empty caption and an OK button, and
        // returns Yes when OK is pressed.
        return Show(message, string.Empty, MessageBoxButton.OK, false);
    }
}
