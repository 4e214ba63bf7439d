/*
 * Base view model for the dye and protein create/edit dialogs. Opening the dialog deep-copies the
 * passed item through a JSON round trip, so edits never reach the caller's object until Save hands
 * the copy back. Each subclass supplies only the parameter key and a way to read an item's name.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Client.Core.ViewObjects;
using Prism.Commands;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Core.CommonUI.Dialogs;

/// <summary>
/// Edits a copy of the item given under the key; Save hands the copy back under the same key
/// with "Modified", unless its name is empty or one of "Names".
/// </summary>
public abstract class CreateEditDialogViewModel<T> : DialogViewModelBase
{
    private readonly string _key;
    private readonly Func<T, string> _nameOf;
    private List<string> _names;
    private string _errorMessage;

    protected CreateEditDialogViewModel(string key, Func<T, string> nameOf)
    {
        _key = key;
        _nameOf = nameOf;
        SaveCommand = new DelegateCommand(Save);
        CancelCommand = new DelegateCommand(() => Close(ButtonResult.Cancel));
    }

    public DelegateCommand SaveCommand { get; }

    public DelegateCommand CancelCommand { get; }

    public T Item { get; private set; }

    public string ErrorMessage
    {
        get => _errorMessage;
        private set => SetProperty(ref _errorMessage, value);
    }

    public override void OnDialogOpened(IDialogParameters parameters)
    {
        parameters.TryGetValue(_key, out T item);
        parameters.TryGetValue("Operate", out string operate);
        parameters.TryGetValue("Names", out _names);
        // With no item under the key, item is default and the copy is null.
        Item = JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(item));
        // The "Operate" text becomes the title first. The base call then replaces it when a
        // "Title" parameter is also given, and it raises change notification for every property so
        // the view shows Item.
        Title = operate;
        base.OnDialogOpened(parameters);
    }

    private void Save()
    {
        var name = _nameOf(Item);
        // A name of only spaces counts as empty. A name that differs only in case from one in
        // Names passes, for example "cy5" against "Cy5", because List.Contains compares strings
        // exactly.
        if (string.IsNullOrWhiteSpace(name))
        {
            ErrorMessage = Strings.NameIsEmpty;
        }
        else if (_names.Contains(name))
        {
            // An error only sets ErrorMessage and leaves the dialog open for another try.
            ErrorMessage = Strings.NameAlreadyExists;
        }
        else
        {
            // The copy goes back under the same key the caller used, so the caller reads it where
            // it put the original.
            Close(ButtonResult.OK, new DialogParameters { { "Modified", true }, { _key, Item } });
        }
    }
}

public class DyeCreateEditDialogViewModel : CreateEditDialogViewModel<Dye>
{
    /// <summary>
    /// "Dye" is both the key read on open and the key written on save.
    /// </summary>
    public DyeCreateEditDialogViewModel()
        : base("Dye", dye => dye.Name)
    {
    }
}

public class ProteinCreateEditDialogViewModel : CreateEditDialogViewModel<ProteinType>
{
    /// <summary>
    /// "ProteinType" is both the key read on open and the key written on save.
    /// </summary>
    public ProteinCreateEditDialogViewModel()
        : base("ProteinType", proteinType => proteinType.Name)
    {
    }
}
