using System.Windows.Forms;

namespace Pegasus.Client.Core.Infrastructure.Services;

public interface IFolderBrowserDialogService
{
    /// <summary>
    /// The chosen folder, or empty when the user cancels.
    /// </summary>
    string OpenFolderBrowserDialog();
}

public class FolderBrowserDialogService : IFolderBrowserDialogService
{
    public string OpenFolderBrowserDialog()
    {
        using (var dialog = new FolderBrowserDialog())
        {
            return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : string.Empty;
        }
    }
}
