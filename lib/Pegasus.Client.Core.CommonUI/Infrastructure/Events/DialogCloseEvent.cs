using Prism.Events;

namespace Pegasus.Client.Core.Infrastructure.Events;

/// <summary>
/// Published with the name of the dialog whose changes were applied.
/// </summary>
public class DialogCloseEvent : PubSubEvent<string>
{
}
