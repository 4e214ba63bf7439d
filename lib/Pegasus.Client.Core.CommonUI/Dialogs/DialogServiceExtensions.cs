/*
 * Wraps ShowDialog with one method per shared dialog and names each dialog by its view class,
 * which matches the name RegisterDialog gives it by default. Callers pass the parameters the
 * dialog's view model reads. The signature overview and the notification take no callback, so
 * their results are dropped.
 */
using System;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Core.CommonUI.Dialogs;

/// <summary>
/// Each opens a dialog registered under its view's name.
/// </summary>
public static class DialogServiceExtensions
{
    public static void ShowDyeCreateEditDialog(this IDialogService dialogService, IDialogParameters parameters, Action<IDialogResult> callback)
    {
        dialogService.ShowDialog(nameof(DyeCreateEditDialog), parameters, callback);
    }

    public static void ShowProteinCreateEditDialog(this IDialogService dialogService, IDialogParameters parameters, Action<IDialogResult> callback)
    {
        dialogService.ShowDialog(nameof(ProteinCreateEditDialog), parameters, callback);
    }

    public static void ShowSignDialog(this IDialogService dialogService, IDialogParameters parameters, Action<IDialogResult> callback)
    {
        dialogService.ShowDialog(nameof(SignDialog), parameters, callback);
    }

    public static void ShowSignatureOverviewDialog(this IDialogService dialogService, IDialogParameters parameters)
    {
        dialogService.ShowDialog(nameof(SignatureOverviewDialog), parameters, null);
    }

    public static void ShowNotification(this IDialogService dialogService, string title, string message)
    {
        // Builds the "Title" parameter that DialogViewModelBase reads and the "Message" parameter
        // that NotificationDialogViewModel reads.
        dialogService.ShowDialog(nameof(NotificationDialog), new DialogParameters { { "Title", title }, { "Message", message } }, null);
    }
}
