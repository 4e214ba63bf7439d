/*
 * Adds nothing to ObservableCollection; AddRange comes from the Extensions class.
 */
using System.Collections.ObjectModel;

namespace Pegasus.Client.Core.Controls;

public class ObservableRangeCollection<T> : ObservableCollection<T>
{
}
