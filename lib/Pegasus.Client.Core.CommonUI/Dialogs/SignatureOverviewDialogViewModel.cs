/*
 * Read-only view model for the signature overview: it takes an item's name, whether it is signed,
 * and its signatures from the open parameters.
 */
using System.Collections.Generic;
using Pegasus.Common.Contracts.BaseDefinitions;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Core.CommonUI.Dialogs;

public class SignatureOverviewDialogViewModel : DialogViewModelBase
{
    public string Name { get; private set; }

    public bool Signed { get; private set; }

    public IEnumerable<Signature> Signatures { get; private set; }

    public override void OnDialogOpened(IDialogParameters parameters)
    {
        parameters.TryGetValue("Name", out string name);
        parameters.TryGetValue("Signed", out bool signed);
        // Missing parameters leave defaults, that is a null name, Signed false and null
        // Signatures. All are set before the base call, whose all-property notification makes the
        // view read them.
        parameters.TryGetValue("Signatures", out IEnumerable<Signature> signatures);
        Name = name;
        Signed = signed;
        Signatures = signatures;
        base.OnDialogOpened(parameters);
    }
}
