/*
 * Backs the dye list editor. It queries dyes through the data engine client, shows them with
 * default dyes first, and opens the create/edit, sign and verify dialogs for the selected dye.
 * Results arrive later as event-aggregator events, so each request subscribes a handler that
 * unsubscribes itself once it has handled a response. The fields curMethodName and methodId carry
 * the current dye's name and id from a request to these later handlers and dialog callbacks, where
 * they feed audit entries and the signing call. Saving can lead straight into a signature prompt
 * when the security policy requires one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommonServiceLocator;
using Pegasus.Backend.Core.Repositories;
using Pegasus.Client.Core.CommonUI.Dialogs;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Infrastructure.Services;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Utilities;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using SecurityInterfaces;

namespace Pegasus.Client.Modules.Settings
{
    public class DyeEditorViewModel : BindableBase
    {
        private ObservableCollection<Dye> _dyes = new ObservableCollection<Dye>();
        /// <summary>
        /// Name of the dye most recently deleted, saved or chosen for signing. The asynchronous
        /// handlers read it later to build audit text and notifications.
        /// </summary>
        private string curMethodName;
        /// <summary>
        /// Id of the dye to sign. It is set from the save response or from the selection in
        /// SignMethod, then passed to SignData once the sign dialog confirms.
        /// </summary>
        private Guid methodId;

        public DelegateCommand AddCommand { get; set; }
        public DelegateCommand EditCommand { get; set; }
        public DelegateCommand DeleteCommand { get; set; }
        public DelegateCommand SignCommand { get; }
        public DelegateCommand VerifyMethodCommand { get; }

        public ObservableCollection<Dye> Dyes
        {
            get { return _dyes; }
            set { SetProperty(ref _dyes, value); }
        }

        private Dye _selectedDye;
        private bool _hasSecurity;

        public Dye SelectedDye
        {
            get => this._selectedDye;
            set
            {
                this.SetProperty(ref this._selectedDye, value);
                // Refreshes the four commands whose CanExecute depends on the selection, so their
                // buttons enable or disable as soon as the selection changes; AddCommand does not
                // depend on it.
                this.EditCommand.RaiseCanExecuteChanged();
                this.DeleteCommand.RaiseCanExecuteChanged();
                this.SignCommand.RaiseCanExecuteChanged();
                this.VerifyMethodCommand.RaiseCanExecuteChanged();
            }
        }

        public bool HasSecurity
        {
            get => this._hasSecurity;
            set => this.SetProperty(ref this._hasSecurity, value);
        }

        /// <summary>
        /// Evaluated on every read, so each CanExecute check asks the security service for the
        /// current permission.
        /// </summary>
        public bool AllowManagement => GlobalSettings.SecurityService.IsAccessAllowed("ManageDyeEditor");

        public DyeEditorViewModel()
        {
            // Services come from the global service locator and must be assigned before LoadDyes
            // runs, because LoadDyes uses EventAggregator and DataEngineClient.
            DialogService = ServiceLocator.Current.GetInstance<IDialogService>();
            DataEngineClient = ServiceLocator.Current.GetInstance<IDataEngineClient>();
            EventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            DispatcherService = ServiceLocator.Current.GetInstance<IDispatcherService>();
            SignatureEngineClient = ServiceLocator.Current.GetInstance<ISignatureEngineClient>();
            AddCommand = new DelegateCommand(AddDye, () => AllowManagement);
            EditCommand = new DelegateCommand(EditDye, () => AllowManagement && SelectedDye != null);
            DeleteCommand = new DelegateCommand(DeleteDye, () => AllowManagement && SelectedDye != null);
            // Sign and verify need only a selected dye, not the ManageDyeEditor permission that
            // add, edit and delete require.
            SignCommand = new DelegateCommand(this.SignMethod, () => this.SelectedDye != null);
            VerifyMethodCommand = new DelegateCommand(this.VerifyMethod, () => this.SelectedDye != null);
            HasSecurity = !GlobalSettings.HasNoSecurity;
            // Only starts the query; Dyes fills when the response event arrives.
            LoadDyes();
        }

        private IDialogService DialogService { get; }
        private IDataEngineClient DataEngineClient { get; }
        private IEventAggregator EventAggregator { get; }
        private IDispatcherService DispatcherService { get; }
        private ISignatureEngineClient SignatureEngineClient { get; }


        private void LoadDyes()
        {
            // The handler is subscribed before the query is issued, so a response published while
            // QueryDyes runs still reaches it.
            EventAggregator.GetEvent<PubSubEvent<IDyeQueryResponseEvent>>().Subscribe(HandleQueryResponse);
            DataEngineClient.QueryDyes();
        }

        private void HandleQueryResponse(IDyeQueryResponseEvent response)
        {
            // Unsubscribes on the first response, so each subscription made by LoadDyes, DeleteDye
            // or SaveDye handles a single reload.
            EventAggregator.GetEvent<PubSubEvent<IDyeQueryResponseEvent>>().Unsubscribe(HandleQueryResponse);
            // ShowDyes clears and refills the observable collection, so it is queued through the
            // dispatcher instead of running on the thread that raised the event.
            DispatcherService.BeginInvoke(() => { ShowDyes(response); });
            // A reload flagged as following a delete is audited as a dye type removal, using the
            // name DeleteDye stored in curMethodName.
            if (response.IsReloadAfterDeleting)
            {
                var message = "The dye type \"" + curMethodName + "\" ";
                var auditTrailMessage = new List<string>
                {
                    message, "", curMethodName
                };
                GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.DyeTypeRemove, AuditEventCategory.Dataset,
                    AuditEventSeverity.Warning, auditTrailMessage, "", Guid.NewGuid(), "DyeType");
            }
        }

        private void ShowDyes(IDyeQueryResponseEvent response)
        {
            Dyes.Clear();
            // Default dyes come first, sorted by Sequence, followed by the non-default dyes in
            // response order. For example, defaults with Sequence 2 and 1 plus non-defaults X and
            // Y give default 1, default 2, X, Y.
            var dyeDataList = response.Dyes.Where(x => x.IsDefault).OrderBy(x => x.Sequence).ToList();
            dyeDataList.AddRange(response.Dyes.Where(x => !x.IsDefault));
            // Each DyeData is copied field by field into a new Dye view object.
            Dyes.AddRange(dyeDataList
                .Select(dyeData => new Dye
                {
                    Id = dyeData.Id,
                    Name = dyeData.Name,
                    Coefficient = dyeData.Coefficient,
                    WaveLength = dyeData.WaveLength,
                    Unit = dyeData.Unit,
                    Correction260 = dyeData.Correction260,
                    Correction280 = dyeData.Correction280,
                    IsLocked = dyeData.IsLocked,
                    IsDefault = dyeData.IsDefault
                }).ToList());
        }

        private void DeleteDye()
        {
            // The list is not changed here. The removal shows up when the reload response reaches
            // HandleQueryResponse, which also writes the removal audit entry.
            DataEngineClient.DeleteDye(SelectedDye.Id);
            curMethodName = SelectedDye.Name;
            EventAggregator.GetEvent<PubSubEvent<IDyeQueryResponseEvent>>().Subscribe(HandleQueryResponse);
        }

        private void EditDye()
        {
            List<string> names = Dyes.Select(p => p.Name).ToList();
            // Remove drops only the first matching name, so the dialog gets the names of the other
            // dyes. For example, A, B, C with B selected sends A, C.
            names.Remove(SelectedDye.Name);
            var parameters = new DialogParameters();
            parameters.Add("Dye", SelectedDye);
            parameters.Add("Operate", "Edit");
            parameters.Add("Names", names);
            DialogService.ShowDyeCreateEditDialog(parameters, Callback);
        }

        private void Callback(IDialogResult result)
        {
            // A save happens only when the dialog set the Modified key; closing it without that
            // key leaves the list unchanged.
            if (result.Parameters.ContainsKey("Modified"))
            {
                result.Parameters.TryGetValue("Dye", out Dye dye);
                SaveDye(dye);
            }
        }

        private void SaveDye(Dye dye)
        {
            // Maps the edited view object back to the data contract that is sent to the engine.
            var dyeData = new DyeData
            {
                Id = dye.Id,
                Name = dye.Name,
                Coefficient = dye.Coefficient,
                WaveLength = dye.WaveLength,
                Unit = dye.Unit,
                Correction260 = dye.Correction260,
                Correction280 = dye.Correction280,
                IsLocked = dye.IsLocked
            };
            curMethodName = dyeData.Name;

            // Two handlers are subscribed: the query response reloads the list, and the add/update
            // event audits the save and may prompt for a signature.
            DataEngineClient.AddOrUpdateDye(dyeData);
            EventAggregator.GetEvent<PubSubEvent<IDyeQueryResponseEvent>>().Subscribe(HandleQueryResponse);
            EventAggregator.GetEvent<PubSubEvent<IAddOrUpdateDyeEvent>>().Subscribe(Handle);
        }

        private void Handle(IAddOrUpdateDyeEvent message)
        {
            try
            {
                if (message.IsSucceeded)
                {
                    this.RunOnUI(() =>
                    {
                        string saveMessage = "Save dye type \"" + curMethodName + "\".";
                        var auditTrailMessage = new List<string>
                        {
                            saveMessage,string.Empty,"Dye type"
                        };
                        // Stores the id returned by the engine, so a sign dialog that follows
                        // signs the dye just saved, including one that was newly created.
                        methodId = message.Id;
                        GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.DyeTypeSave,
                            AuditEventCategory.Dataset, AuditEventSeverity.Warning,
                            auditTrailMessage, saveMessage, Guid.NewGuid(), "Dye type");
                        bool forceSignDyeMethod =
                            GlobalSettings.SecurityService.GetBooleanPolicyValue("options ForceSignDyeMethod");
                        // The sign dialog is forced only when security is enabled and the
                        // ForceSignDyeMethod policy value is true.
                        if (!GlobalSettings.HasNoSecurity && forceSignDyeMethod)
                        {
                            this.ShowSignDialogAndReturn();
                        }
                    });
                }
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                // Unsubscribing in finally means each SaveDye call handles one save response, even
                // when the check or audit throws.
                EventAggregator.GetEvent<PubSubEvent<IAddOrUpdateDyeEvent>>().Unsubscribe(Handle);
            }
        }

        private void ShowSignDialogAndReturn()
        {
            var parameters = new DialogParameters();
            DialogService.ShowSignDialog(parameters, this.SignDialogCallback);
        }

        private void SignDialogCallback(IDialogResult result)
        {
            // Signing goes ahead only when the dialog returned VerifyResult true. A Cancel result
            // is audited, and any other outcome does nothing.
            if (result.Parameters.TryGetValue("VerifyResult", out bool verifyResult) && verifyResult)
            {
                string reasonString = string.Empty, userId = string.Empty;
                result.Parameters.TryGetValue("ReasonString", out reasonString);
                result.Parameters.TryGetValue("Username", out userId);
                // methodId was set earlier, either by the save handler or by SignMethod.
                this.SignData(this.methodId, userId, reasonString);
            }
            else if (result.Result == ButtonResult.Cancel)
            {
                var message = "The signature for dye type \"" + curMethodName + "\" is cancelled.";
                var auditTrailMessage = new List<string>
                {
                    message, "", ""
                };
                GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.DyeTypeSave, AuditEventCategory.Security,
                    AuditEventSeverity.Warning, auditTrailMessage, "", Guid.NewGuid(), "Signature");
            }
        }


        private void SignData(Guid MethodId, string Signer, string Reason)
        {
            this.SignatureEngineClient.SignDyeMethod(MethodId, Signer, Reason);
            // The handler is subscribed after the sign request. The IDyeMethodSignedEvent overload
            // of Handle unsubscribes itself when a result arrives.
            this.EventAggregator.GetEvent<PubSubEvent<IDyeMethodSignedEvent>>().Subscribe(this.Handle);
        }

        private void SignMethod()
        {
            // Sets the shared id and name before the dialog opens, so SignDialogCallback and the
            // signed handler act on the selected dye.
            this.methodId = this.SelectedDye.Id;
            this.curMethodName = this.SelectedDye.Name;
            this.ShowSignDialogAndReturn();
        }

        private void VerifyMethod()
        {
            // The result arrives as an IDyeMethodVerifiedEvent and is handled by the matching
            // Handle overload, which shows the signature overview.
            this.SignatureEngineClient.VerifyDyeMethod(this.SelectedDye.Id);
            this.EventAggregator.GetEvent<PubSubEvent<IDyeMethodVerifiedEvent>>()
                .Subscribe(this.Handle);
        }

        private void Handle(IDyeMethodVerifiedEvent message)
        {
            // Unsubscribes first so that the next verification request gets exactly one response
            // handled, even when an exception is thrown below.
            this.EventAggregator.GetEvent<PubSubEvent<IDyeMethodVerifiedEvent>>().Unsubscribe(this.Handle);
            if (message.IsSucceeded)
            {
                // When signatures exist, the dialog gets them newest first by SignAt, and Signed
                // reflects whether the last signature is valid. With no signatures, or when
                // verification fails, Signed is false and no list is passed.
                if (message.ElectronicSignature.Signatures.Any())
                {
                    DialogParameters parameters = new DialogParameters
                    {
                        {"Title", Strings.SignatureLog},
                        {"Name", this.SelectedDye.Name},
                        {
                            "Signatures", message.ElectronicSignature.Signatures
                                ?.OrderByDescending(r => r.SignAt)
                                .ToList()
                        },
                        {"Signed", message.ElectronicSignature.LastSignature.IsValid}
                    };
                    this.RunOnUI(() =>
                    {
                        // The dialog shows the name of the dye selected when the response arrives,
                        // which is not necessarily the dye whose verification was requested.
                        this.DialogService.ShowSignatureOverviewDialog(parameters);
                    });
                }
                else
                {
                    DialogParameters parameters = new DialogParameters
                    {
                        {"Title", Strings.SignatureLog},
                        {"Name", this.SelectedDye.Name},
                        {"Signed", false}
                    };
                    this.RunOnUI(() =>
                    {
                        this.DialogService.ShowSignatureOverviewDialog(parameters);
                    });
                }
            }
            else
            {
                DialogParameters parameters = new DialogParameters
                {
                    {"Title", Strings.SignatureLog},
                    {"Name", this.SelectedDye.Name},
                    {"Signed", false}
                };
                this.RunOnUI(() =>
                {
                    this.DialogService.ShowSignatureOverviewDialog(parameters);
                });
            }
        }

        private void Handle(IDyeMethodSignedEvent message)
        {
            try
            {
                if (message.IsSucceeded)
                {
                    this.RunOnUI(() =>
                    {
                        this.DialogService.ShowNotification(Strings.VerifySignedDyeType,
                            Strings.SuccessfullySignedDyeType + this.curMethodName);
                    });
                    // The audit entry includes the reason returned with the sign result.
                    var auditTrailMessage = new List<string>
                    {
                        "Dye type \"" + curMethodName + "\" was signed.", message.Reason, ""
                    };
                    GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.DyeTypeSave, AuditEventCategory.Security,
                        AuditEventSeverity.Warning, auditTrailMessage, "", Guid.NewGuid(), "Signature");
                }
                else
                {
                    // A sign result the engine reports as failed is shown and audited as DyeTypeSignFail.
                    this.RunOnUI(() =>
                    {
                        this.DialogService.ShowNotification(Strings.Sign, Strings.SignatureFailed + this.curMethodName);
                    });
                    var auditTrailMessage = new List<string> { "Dye type " + curMethodName + ".", message.Reason, "" };
                    GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.DyeTypeSignFail, AuditEventCategory.Security,
                        AuditEventSeverity.Warning, auditTrailMessage, "", Guid.NewGuid(), "Signature");
                }
            }
            catch (Exception)
            {
                // An exception while handling a sign result is also audited as DyeTypeSignFail.
                var auditTrailMessage = new List<string>
                {
                    "Dye type " + curMethodName + ".", message.Reason, ""
                };
                GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.DyeTypeSignFail, AuditEventCategory.Security,
                    AuditEventSeverity.Warning, auditTrailMessage, "", Guid.NewGuid(), "Signature");
            }
            finally
            {
                // Unsubscribing in finally means each SignData call handles one result, whichever
                // branch ran.
                this.EventAggregator.GetEvent<PubSubEvent<IDyeMethodSignedEvent>>().Unsubscribe(this.Handle);
            }
        }


        private void AddDye()
        {
            var parameters = new DialogParameters();
            // A fresh Dye is passed for creation, and the names of all existing dyes go to the
            // dialog, since no name is excluded as in EditDye.
            parameters.Add("Dye", new Dye());
            parameters.Add("Operate", "Create");
            parameters.Add("Names", Dyes.Select(p => p.Name).ToList());
            DialogService.ShowDyeCreateEditDialog(parameters, Callback);
        }
    }
}
