using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Resources.Localization;
using Prism.Commands;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Core.CommonUI.Dialogs;

/// <summary>
/// Sign checks the credentials with the security service and closes with the check's answer as
/// "VerifyResult", the user name and the reason.
/// </summary>
public class SignDialogViewModel : DialogViewModelBase
{
    public SignDialogViewModel()
    {
        Title = Strings.Sign;
        SignCommand = new DelegateCommand(Sign);
        CancelCommand = new DelegateCommand(() => Close(ButtonResult.Cancel));
    }

    public DelegateCommand SignCommand { get; }

    public DelegateCommand CancelCommand { get; }

    public string UserName { get; set; }

    public string Password { get; set; }

    public string Reason { get; set; }

    private void Sign()
    {
        var verified = GlobalSettings.SecurityService.VerifyCredentials(UserName, Password);
        Close(verified ? ButtonResult.OK : ButtonResult.None, new DialogParameters
        {
            { "VerifyResult", verified },
            { "Username", UserName },
            { "ReasonString", Reason }
        });
    }
}
