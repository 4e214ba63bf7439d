/*
 * Queues actions asynchronously on the WPF application's dispatcher, behind an interface that
 * callers resolve from the container.
 */
using System;
using System.Windows;

namespace Pegasus.Client.Core.Infrastructure.Services;

public interface IDispatcherService
{
    void BeginInvoke(Action action);
}

public class DispatcherService : IDispatcherService
{
    public void BeginInvoke(Action action)
    {
        Application.Current.Dispatcher.BeginInvoke(action);
    }
}
