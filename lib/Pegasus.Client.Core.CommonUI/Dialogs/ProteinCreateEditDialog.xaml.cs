/*
 * Code-behind that only loads the protein create/edit dialog's XAML.
 */
namespace Pegasus.Client.Core.CommonUI.Dialogs;

public partial class ProteinCreateEditDialog
{
    public ProteinCreateEditDialog()
    {
        InitializeComponent();
    }
}
