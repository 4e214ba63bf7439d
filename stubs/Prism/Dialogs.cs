// Stand-in for Prism (not served by the registry): dialogs opened by name, each a view with an
// IDialogAware view model, shown modal in a Window.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using Prism.Ioc;

namespace Prism.Services.Dialogs;

public enum ButtonResult
{
    None,
    OK,
    Cancel
}

public interface IDialogParameters
{
    void Add(string key, object value);

    bool ContainsKey(string key);

    bool TryGetValue<T>(string key, out T value);
}

public class DialogParameters : IDialogParameters, IEnumerable
{
    private readonly Dictionary<string, object> _entries = new Dictionary<string, object>();

    /// <summary>
    /// A repeated key throws ArgumentException from the dictionary here, whereas Prism's parameters
    /// keep their entries in a list and accept the same key twice.
    /// </summary>
    public void Add(string key, object value) => _entries.Add(key, value);

    public bool ContainsKey(string key) => _entries.ContainsKey(key);

    public bool TryGetValue<T>(string key, out T value)
    {
        if (_entries.TryGetValue(key, out var entry) && entry is T typed)
        {
            value = typed;
            return true;
        }

        value = default;
        return false;
    }

    public IEnumerator GetEnumerator() => _entries.GetEnumerator();
}

public interface IDialogResult
{
    IDialogParameters Parameters { get; }

    ButtonResult Result { get; }
}

public class DialogResult : IDialogResult
{
    public DialogResult(ButtonResult result, IDialogParameters parameters = null)
    {
        Result = result;
        Parameters = parameters ?? new DialogParameters();
    }

    public IDialogParameters Parameters { get; }

    public ButtonResult Result { get; }
}

public interface IDialogAware
{
    string Title { get; }

    event Action<IDialogResult> RequestClose;

    bool CanCloseDialog();

    void OnDialogClosed();

    void OnDialogOpened(IDialogParameters parameters);
}

public interface IDialogService
{
    void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
}

public class DialogService : IDialogService
{
    private readonly IContainerProvider _containerProvider;

    public DialogService(IContainerProvider containerProvider)
    {
        _containerProvider = containerProvider;
    }

    public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
    {
        var view = (FrameworkElement)_containerProvider.Resolve(typeof(object), name);
        var viewModel = (IDialogAware)view.DataContext;
        viewModel.OnDialogOpened(parameters);
        var window = new Window
        {
            Content = view,
            Title = viewModel.Title,
            SizeToContent = SizeToContent.WidthAndHeight,
            Owner = Application.Current.MainWindow,
            WindowStartupLocation = WindowStartupLocation.CenterOwner
        };
        IDialogResult result = null;
        Action<IDialogResult> requestClose = closeResult =>
        {
            result = closeResult;
            window.Close();
        };
        viewModel.RequestClose += requestClose;
        window.Closing += (sender, e) => e.Cancel = !viewModel.CanCloseDialog();
        window.ShowDialog();
        viewModel.RequestClose -= requestClose;
        viewModel.OnDialogClosed();
        callback?.Invoke(result ?? new DialogResult(ButtonResult.None));
    }
}
