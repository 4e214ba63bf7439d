/*
 * Shows the text passed as "Message", which stays null when none is given. The title comes from
 * the base class.
 */
using Prism.Services.Dialogs;

namespace Pegasus.Client.Core.CommonUI.Dialogs;

public class NotificationDialogViewModel : DialogViewModelBase
{
    public string Message { get; private set; }

    public override void OnDialogOpened(IDialogParameters parameters)
    {
        parameters.TryGetValue("Message", out string message);
        Message = message;
        base.OnDialogOpened(parameters);
    }
}
