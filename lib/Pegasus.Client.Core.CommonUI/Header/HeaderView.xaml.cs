namespace Pegasus.Client.Core.CommonUI.Header;

/// <summary>
/// The page header: a Back button bound to the page's BackCommand.
/// </summary>
public partial class HeaderView
{
    public HeaderView()
    {
        InitializeComponent();
    }
}
