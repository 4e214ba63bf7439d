/*
 * Code-behind that only loads the signature overview dialog's XAML.
 */
namespace Pegasus.Client.Core.CommonUI.Dialogs;

public partial class SignatureOverviewDialog
{
    public SignatureOverviewDialog()
    {
        InitializeComponent();
    }
}
