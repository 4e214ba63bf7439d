/*
 * Code-behind that only loads the notification dialog's XAML.
 */
namespace Pegasus.Client.Core.CommonUI.Dialogs;

public partial class NotificationDialog
{
    public NotificationDialog()
    {
        InitializeComponent();
    }
}
