using System.Windows;
using System.Windows.Controls;

namespace Pegasus.Client.Core.CommonUI.Dialogs;

public partial class SignDialog
{
    public SignDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// A PasswordBox does not bind its password, so it is handed on here.
    /// </summary>
    private void OnPasswordChanged(object sender, RoutedEventArgs e)
    {
        ((SignDialogViewModel)DataContext).Password = ((PasswordBox)sender).Password;
    }
}
