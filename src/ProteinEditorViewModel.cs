/*
 * Holds the protein type list for a settings view and drives the create, edit, delete, sign and
 * verify operations on it. Each operation sends a request through a data or signature engine
 * client. The reply comes back as a Prism PubSubEvent to a handler that unsubscribes itself once
 * it runs, so each subscription serves one reply. The fields curMethodName and methodId carry the
 * name and id of the method being worked on from the request to later handlers, dialog callbacks
 * and audit entries. A save can lead into the sign dialog when a security policy requires it, and
 * every query reply rebuilds the list on the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using CommonServiceLocator;
using Pegasus.Client.Core.CommonUI.Dialogs;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Infrastructure.Services;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Common.Constants;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Contracts.DataEngine;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using SecurityInterfaces;

namespace Pegasus.Client.Modules.Settings
{
    public class ProteinEditorViewModel : BindableBase
    {
        private ObservableCollection<ProteinType> _proteins = new ObservableCollection<ProteinType>();
        /// <summary>
        /// Name of the method last saved, deleted or chosen for signing. Later handlers read it for
        /// notifications and audit text.
        /// </summary>
        string curMethodName;
        /// <summary>
        /// Id of the method the sign dialog will sign. A successful save or SignMethod sets it.
        /// </summary>
        Guid methodId;
        private IDialogService DialogService { get; }
        private IDataEngineClient DataEngineClient { get; }
        private ISignatureEngineClient SignatureEngineClient { get; }
        private IEventAggregator EventAggregator { get; }
        private IDispatcherService DispatcherService { get; }

        public DelegateCommand AddCommand { get; set; }
        public DelegateCommand EditCommand { get; set; }
        public DelegateCommand DeleteCommand { get; set; }
        public DelegateCommand SignCommand { get; }
        public DelegateCommand VerifyMethodCommand { get; }

        public ObservableCollection<ProteinType> Proteins { get => _proteins; set => SetProperty(ref _proteins, value); }

        private ProteinType _selectedProteinType;
        public ProteinType SelectedProteinType
        {
            get => _selectedProteinType;
            set
            {
                // The four commands below depend on the selection, so their CanExecute is queried
                // again whenever it changes. AddCommand depends only on AllowManagement and is not
                // raised here.
                if (_selectedProteinType != value)
                {
                    SetProperty(ref _selectedProteinType, value);
                    EditCommand.RaiseCanExecuteChanged();
                    DeleteCommand.RaiseCanExecuteChanged();
                    SignCommand.RaiseCanExecuteChanged();
                    VerifyMethodCommand.RaiseCanExecuteChanged();
                }
            }
        }

        private bool _hasSecurity;
        public bool HasSecurity { get => _hasSecurity; set => SetProperty(ref _hasSecurity, value); }

        /// <summary>
        /// The access check is asked again on each call, so a command sees the current rights
        /// whenever its CanExecute is queried.
        /// </summary>
        public bool AllowManagement => GlobalSettings.SecurityService.IsAccessAllowed("ManageProteinEditor");

        public ProteinEditorViewModel()
        {
            DialogService = ServiceLocator.Current.GetInstance<IDialogService>();
            DataEngineClient = ServiceLocator.Current.GetInstance<IDataEngineClient>();
            EventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            DispatcherService = ServiceLocator.Current.GetInstance<IDispatcherService>();
            SignatureEngineClient = ServiceLocator.Current.GetInstance<ISignatureEngineClient>();


            // The commands are built before anything can set SelectedProteinType, because its
            // setter calls RaiseCanExecuteChanged on them. Edit and delete need both the
            // management right and a selection; sign and verify need only a selection.
            AddCommand = new DelegateCommand(AddProtein, () => AllowManagement);
            EditCommand = new DelegateCommand(EditProtein, () => AllowManagement && SelectedProteinType != null);
            DeleteCommand = new DelegateCommand(DeleteProtein, () => AllowManagement && SelectedProteinType != null);
            SignCommand = new DelegateCommand(SignMethod, () => SelectedProteinType != null);
            VerifyMethodCommand = new DelegateCommand(VerifyMethod, () => SelectedProteinType != null);

            HasSecurity = !GlobalSettings.HasNoSecurity;

            // LoadProteins runs last, after the clients and event aggregator it uses have been
            // resolved.
            LoadProteins();
        }

        private void AddProtein()
        {
            // The dialog gets a blank ProteinType, the "Create" mode and the names of all listed
            // types.
            var parameters = new DialogParameters
            {
                { "ProteinType", new ProteinType() },
                { "Operate", "Create" },
                { "Names", Proteins.Select(p => p.Name).ToList() }
            };
            DialogService.ShowProteinCreateEditDialog(parameters, Callback);
        }

        private void EditProtein()
        {
            // For an edit, the selected type's own name is taken out of the list. List.Remove
            // drops only the first match, so with two types named "A", one "A" stays in the list.
            var names = Proteins.Select(p => p.Name).ToList();
            names.Remove(SelectedProteinType.Name);
            var parameters = new DialogParameters
            {
                { "ProteinType", SelectedProteinType },
                { "Operate", "Edit" },
                { "Names", names }
            };
            
            DialogService.ShowProteinCreateEditDialog(parameters, Callback);
        }

        private void Callback(IDialogResult result)
        {
            // Only the presence of the "Modified" key is checked, not its value. A dialog closed
            // without that key saves nothing.
            if (result.Parameters.ContainsKey("Modified"))
            {
                result.Parameters.TryGetValue<ProteinType>("ProteinType", out var pt);
                SaveProtein(pt);
            }
        }

        private void SaveProtein(ProteinType protein)
        {
            // Maps the view object onto the engine contract. IsMolar true becomes "Molar" and
            // false becomes "Mass", the inverse of the mapping in ShowProteinTypes.
            var proteinMethod = new ProteinMethodData
            {
                MethodId = protein.Id,
                Name = protein.Name,
                Description = protein.Description,
                ExtCoeff1000 = protein.Epsilon1000,
                ExtCoeff = protein.ExtCoeff,
                MolWeight = protein.MWkda,
                ProteinSubType = protein.IsMolar ? "Molar" : "Mass"
            };

            curMethodName = proteinMethod.Name;

            // The query-response subscription lets a list reload after the save refresh Proteins.
            // The add-or-update subscription receives the result of the save.
            DataEngineClient.AddOrUpdateProteinMethod(proteinMethod);
            EventAggregator.GetEvent<PubSubEvent<IProteinMethodQueryResponseEvent>>().Subscribe(HandleProteinMethodQueryEvent);
            EventAggregator.GetEvent<PubSubEvent<IAddOrUpdateProteinMethodEvent>>().Subscribe(Handle);
        }

        /// <summary>
        /// Handles the result of one save. On success it records the saved id and writes an audit
        /// entry on the UI thread. When security is on and the ForceSignProteinMethod policy is
        /// set, it then opens the sign dialog for that id.
        /// </summary>
        private void Handle(IAddOrUpdateProteinMethodEvent message)
        {
            try
            {
                if (message.IsSucceeded)
                {
                    new Action(() =>
                    {
                        var info = "Save protein type \"" + curMethodName + "\".";
                        var auditTrailMessage = new List<string>() { info, string.Empty, "Protein type" };
                        // add audit trail
                        methodId = message.MethodId;
                        GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.AddProteinType, AuditEventCategory.DataChanges, AuditEventSeverity.ActionableByUser, auditTrailMessage, info, Guid.NewGuid(), "Protein type");
                        // The policy is read on every successful save, so a changed policy applies
                        // from the next save on.
                        bool forceSignProteinMethod = GlobalSettings.SecurityService.GetBooleanPolicyValue("options ForceSignProteinMethod");
                        if (!GlobalSettings.HasNoSecurity & forceSignProteinMethod)
                        {
                            ShowSignDialogAndReturn();
                        }
                    }).RunOnUI();
                }
            }
            catch (Exception )
            {
                // ignore
            }
            finally
            {
                // Unsubscribing in finally happens on success, failure and exception alike, so the
                // handler serves exactly one save reply.
                EventAggregator.GetEvent<PubSubEvent<IAddOrUpdateProteinMethodEvent>>().Unsubscribe(Handle);
            }
        }

        /// <summary>
        /// Opens the sign dialog with no parameters. SignDialogCallback signs whatever id methodId
        /// holds when the dialog returns.
        /// </summary>
        private void ShowSignDialogAndReturn()
        {
            var p = new DialogParameters();
            DialogService.ShowSignDialog(p, SignDialogCallback);
        }

        private void SignDialogCallback(IDialogResult result)
        {
            // There are three outcomes. A true VerifyResult signs methodId with the returned user
            // name and reason. A Cancel result without a verified signature is audited as a
            // cancelled signature. Any other result does nothing.
            if (result.Parameters.TryGetValue<bool>("VerifyResult", out var verifyResult) && verifyResult)
            {
                var reason = string.Empty;
                var userName = string.Empty;
                result.Parameters.TryGetValue<string>("ReasonString", out reason);
                result.Parameters.TryGetValue<string>("Username", out userName);
                SignData(methodId, userName, reason);
            }
            else if (result.Result == ButtonResult.Cancel)
            {
                var info = $"The signature for protein type \"{curMethodName }\" is cancelled.";
                var auditTrailMessage = new List<string> { info, "", "" };
                GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.AddUserCanceledSignature,
                    AuditEventCategory.Authentication, AuditEventSeverity.ActionableByUser, auditTrailMessage, "", Guid.NewGuid(), "Signature");
            }

        }

        /// <summary>
        /// Sends the sign request, then subscribes the signed-event handler, which unsubscribes
        /// itself after one reply.
        /// </summary>
        private void SignData(Guid MethodId, string Signer, string Reason)
        {
            SignatureEngineClient.SignProteinMethod(MethodId, Signer, Reason);
            EventAggregator.GetEvent<PubSubEvent<IProteinMethodSignedEvent>>().Subscribe(Handle);
        }

        private void SignMethod()
        {
            // A manual signature targets the current selection, which the command requires.
            methodId = SelectedProteinType.Id;
            // The name is stored as well, so the notification and audit text of the signed-event
            // handler name this type.
            curMethodName = SelectedProteinType.Name;
            ShowSignDialogAndReturn();
        }

        private void VerifyMethod()
        {
            // The handler for IProteinMethodVerifiedEvent shows the reply in the signature
            // overview dialog.
            SignatureEngineClient.VerifyProteinMethod(SelectedProteinType.Id);
            EventAggregator.GetEvent<PubSubEvent<IProteinMethodVerifiedEvent>>().Subscribe(Handle);
        }

        /// <summary>
        /// Shows the signature overview for the selected type in one of three ways. A failed
        /// verification and a reply with no signatures both show it with Signed false and no list.
        /// Otherwise the signatures are listed newest first by SignAt, and Signed takes the
        /// validity of LastSignature.
        /// </summary>
        private void Handle(IProteinMethodVerifiedEvent message)
        {
            // Runs first so that an exception below does not leave the handler subscribed.
            EventAggregator.GetEvent<PubSubEvent<IProteinMethodVerifiedEvent>>().Unsubscribe(Handle);
            if (!message.IsSucceeded)
            {
                var p = new DialogParameters();
                p.Add("Title", Strings.SignatureLog);
                // The name is read from SelectedProteinType when the reply arrives, not when the
                // request was sent.
                p.Add("Name", SelectedProteinType.Name);
                p.Add("Signed", false);
                // show no signature log to user
                new Action(() =>
                {
                    DialogService.ShowSignatureOverviewDialog(p);
                }).RunOnUI();
            }
            else
            {
                if (message.ElectronicSignature.Signatures.Any())
                {
                    var p = new DialogParameters
                    {
                        { "Title", Strings.SignatureLog },
                        { "Name", SelectedProteinType.Name },
                        { "Signatures", message.ElectronicSignature.Signatures?.OrderByDescending(r=>r.SignAt).ToList()},
                        { "Signed", message.ElectronicSignature.LastSignature.IsValid }
                    };
                    new Action(() =>
                    {
                        DialogService.ShowSignatureOverviewDialog(p);
                    }).RunOnUI();
                }
                else
                {
                    var p = new DialogParameters();
                    p.Add("Title", Strings.SignatureLog);
                    p.Add("Name", SelectedProteinType.Name);
                    p.Add("Signed", false);
                    // show no signature log to user
                    new Action(() =>
                    {
                        DialogService.ShowSignatureOverviewDialog(p);
                    }).RunOnUI();
                }

            }
        }

        /// <summary>
        /// Handles one sign reply. Success shows a notification and audits AddUserSigned with the
        /// engine's reason. Failure shows a failure notification and audits SignatureFailed. An
        /// exception in either path is also audited as SignatureFailed, and finally unsubscribes in
        /// every case.
        /// </summary>
        private void Handle(IProteinMethodSignedEvent message)
        {
            try
            {
                if (message.IsSucceeded)
                {
                    // show success message to user
                    new Action(() =>
                    {
                        DialogService.ShowNotification(Strings.VerifySignedProteinType,
                            Strings.SuccessfullySignedProteinType + curMethodName);
                    }).RunOnUI();
                    // audit trail the successful signature
                    var info = $"Protein type \"{curMethodName}\" was signed.";
                    var auditTrailMessage = new List<string> { info, message.Reason, "" };
                    GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.AddUserSigned,
                        AuditEventCategory.Authentication, AuditEventSeverity.ActionableByUser, auditTrailMessage, "", Guid.NewGuid(), "Signature");

                }
                else
                {
                    // show the failure to the user and audit it as a failed signature
                    new Action(() =>
                    {
                        DialogService.ShowNotification(Strings.Sign, Strings.SignatureFailed + curMethodName);
                    }).RunOnUI();
                    var auditTrailMessage = new List<string> { $"Protein type {curMethodName}.", message.Reason, "" };
                    GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.SignatureFailed,
                        AuditEventCategory.Authentication, AuditEventSeverity.ActionableByUser, auditTrailMessage, "", Guid.NewGuid(), "Signature");
                }
            }
            catch (Exception )
            {
                var info = $"Protein type {curMethodName}.";
                var auditTrailMessage = new List<string> { info, message.Reason, "" };
                GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.SignatureFailed,
                    AuditEventCategory.Authentication, AuditEventSeverity.ActionableByUser, auditTrailMessage, "", Guid.NewGuid(), "Signature");
            }
            finally
            {
                EventAggregator.GetEvent<PubSubEvent<IProteinMethodSignedEvent>>().Unsubscribe(Handle);
            }
        }

        /// <summary>
        /// The list reload after a deletion arrives as a query reply. Its IsReloadAfterDeleting
        /// flag makes HandleProteinMethodQueryEvent write the removal audit entry, using the
        /// curMethodName stored here.
        /// </summary>
        private void DeleteProtein()
        {
            DataEngineClient.DeleteProteinMethod(SelectedProteinType.Id);
            curMethodName = SelectedProteinType.Name;

            EventAggregator.GetEvent<PubSubEvent<IProteinMethodQueryResponseEvent>>().Subscribe(HandleProteinMethodQueryEvent);
        }

        private void LoadProteins()
        {
            // The handler is subscribed before the query is sent, so the reply finds it.
            EventAggregator.GetEvent<PubSubEvent<IProteinMethodQueryResponseEvent>>().Subscribe(HandleProteinMethodQueryEvent);

            DataEngineClient.QueryProteinMethods();
        }

        /// <summary>
        /// Every list reload ends here, whether it comes from startup, a save or a delete.
        /// </summary>
        private void HandleProteinMethodQueryEvent(IProteinMethodQueryResponseEvent proteinMethodQueryResponse)
        {
            // The list rebuild is queued on the dispatcher because the view binds to Proteins. The
            // handler then unsubscribes at once, so one subscription handles one reply.
            DispatcherService.BeginInvoke(new Action(() =>
            {
                ShowProteinTypes(proteinMethodQueryResponse);
            }));
            EventAggregator.GetEvent<PubSubEvent<IProteinMethodQueryResponseEvent>>().Unsubscribe(HandleProteinMethodQueryEvent);

            // Only a reload flagged as following a delete is audited as a removal.
            if (proteinMethodQueryResponse.IsReloadAfterDeleting)
            {
                var action = $"The protein type \"{curMethodName}\" ";
                var auditTrailMessage = new List<string> { action, "" , curMethodName};

                GlobalSettings.SecurityService
                    .AddAuditEvent(AuditEventId.RemoveProteinType, AuditEventCategory.DataChanges, AuditEventSeverity.ActionableByUser, auditTrailMessage,
                        "", Guid.NewGuid(), "ProteinType");
            }
        }

        private void ShowProteinTypes(IProteinMethodQueryResponseEvent proteinMethodQueryResponse)
        {
            // The list is cleared and refilled rather than replaced, so the bound collection
            // instance stays the same.
            Proteins.Clear();
            // Any subtype other than "Molar" maps to IsMolar false. For example, "Mass" gives
            // false, and SaveProtein writes that back as "Mass".
            Proteins.AddRange(proteinMethodQueryResponse.Methods
                .Select(m =>
                    new ProteinType
                    {
                        Id = m.MethodId,
                        Name = m.Name,
                        Description = m.Description,
                        Epsilon1000 = m.ExtCoeff1000,
                        ExtCoeff = m.ExtCoeff,
                        MWkda = m.MolWeight,
                        IsMolar = m.ProteinSubType == "Molar"
                    })
                .ToList());
        }
    }
}
