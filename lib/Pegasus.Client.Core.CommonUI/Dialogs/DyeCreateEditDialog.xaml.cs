/*
 * Code-behind that only loads the dye create/edit dialog's XAML.
 */
namespace Pegasus.Client.Core.CommonUI.Dialogs;

public partial class DyeCreateEditDialog
{
    public DyeCreateEditDialog()
    {
        InitializeComponent();
    }
}
