/*
 * Code-behind for the SettingsHome view; its constructor loads the XAML.
 */
using System.Windows.Controls;

namespace Pegasus.Client.Modules.Settings
{
    public partial class SettingsHome
    {
        public SettingsHome()
        {
            InitializeComponent();
        }
    }
}
