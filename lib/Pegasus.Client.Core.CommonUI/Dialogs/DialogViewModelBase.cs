/*
 * Base for the shared dialog view models. It implements Prism's IDialogAware so a dialog may
 * always close, and gives subclasses Close, which raises RequestClose with a button result and
 * optional parameters for the dialog service.
 */
using System;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Core.CommonUI.Dialogs;

public abstract class DialogViewModelBase : BindableBase, IDialogAware
{
    private string _title;

    public event Action<IDialogResult> RequestClose;

    public string Title
    {
        get => _title;
        protected set => SetProperty(ref _title, value);
    }

    public bool CanCloseDialog() => true;

    public void OnDialogClosed()
    {
    }

    /// <summary>
    /// Takes the title when one is given, and refreshes every binding.
    /// </summary>
    public virtual void OnDialogOpened(IDialogParameters parameters)
    {
        if (parameters.TryGetValue("Title", out string title))
        {
            Title = title;
        }

        // An empty property name tells WPF bindings that every property changed. That is why
        // subclasses set their plain, non-notifying properties first and call this last.
        RaisePropertyChanged(string.Empty);
    }

    protected void Close(ButtonResult result, IDialogParameters parameters = null)
    {
        RequestClose?.Invoke(new DialogResult(result, parameters));
    }
}
