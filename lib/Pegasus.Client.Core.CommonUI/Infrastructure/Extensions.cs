/*
 * Helper extensions that queue actions onto the UI thread through the dispatcher service found by
 * the service locator, and that add several items to an observable collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CommonServiceLocator;
using Pegasus.Client.Core.Infrastructure.Services;

namespace Pegasus.Client.Core.Infrastructure;

public static class Extensions
{
    /// <summary>
    /// Queues the action on the UI thread through the registered dispatcher service.
    /// </summary>
    public static void RunOnUI(this Action action)
    {
        ServiceLocator.Current.GetInstance<IDispatcherService>().BeginInvoke(action);
    }

    /// <summary>
    /// The source is ignored; this overload only lets callers write RunOnUI on any object.
    /// </summary>
    public static void RunOnUI(this object source, Action action)
    {
        action.RunOnUI();
    }

    public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
    {
        // Items are added one at a time, so the collection raises one change notification per
        // item.
        foreach (var item in items)
        {
            collection.Add(item);
        }
    }
}
