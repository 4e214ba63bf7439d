/*
 * Each test builds a Unity container and process-wide service locator that hold one data engine,
 * event aggregator, dispatcher and scripted dialog service, then drives either the dye or the
 * protein editor through the same steps. Start picks the editor, records its kind and runs queued
 * work; Items, Names and Select read or set the list that matches that kind. Add, Next and SignAs
 * queue user actions that the dialog service hands out one per opened dialog in opening order, so
 * a test queues them before the command that opens those dialogs. Run executes a command and
 * drains the dispatcher, and the tests then check the names, the dialogs shown and the audit
 * events the security service recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CommonServiceLocator;
using DataEngine;
using Pegasus.Client.Core.CommonUI.Dialogs;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Infrastructure.Services;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Contracts.DataEngine;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using Prism.Unity;
using SecurityInterfaces;
using Unity;
using Xunit;

namespace Pegasus.Client.Modules.Settings.Tests;

/// <summary>
/// The dye and protein editors as the host joins them: only the dialog service, which drives the
/// real dialog view models as a user would, and the dispatcher are the tests' own.
/// </summary>
public class EditorTests
{
    /// <summary>
    /// One instance serves as both the SynchronizationContext and the IDispatcherService, so work
    /// posted either way joins a single FIFO queue that runs only when a test calls RunAll.
    /// </summary>
    private readonly TestDispatcher _dispatcher = new TestDispatcher();
    /// <summary>
    /// Keeps every dialog opened in Shown, which the signing tests index by opening position.
    /// </summary>
    private readonly TestDialogService _dialogs = new TestDialogService();
    private readonly DataEngineClient _dataEngine;
    private readonly SecurityService _security;
    private string _kind;
    /// <summary>
    /// Typed dynamic so one test body drives either editor; members are bound at run time, so a
    /// wrong member name fails only when the test runs, with a RuntimeBinderException.
    /// </summary>
    private dynamic _viewModel;

    public EditorTests()
    {
        // The same aggregator goes to the data engine and into the container, so events the engine
        // publishes reach anything that resolves IEventAggregator.
        var eventAggregator = new EventAggregator();
        _dataEngine = new DataEngineClient(eventAggregator);
        var container = new UnityContainer();
        // The data engine is registered under two interfaces, so data and signature calls resolved
        // from the container reach the same instance.
        new UnityContainerExtension(container)
            .RegisterInstance<IEventAggregator>(eventAggregator)
            .RegisterInstance<IDataEngineClient>(_dataEngine)
            .RegisterInstance<ISignatureEngineClient>(_dataEngine)
            .RegisterInstance<IDispatcherService>(_dispatcher)
            .RegisterInstance<IDialogService>(_dialogs);
        // The locator provider is static for the whole process; xUnit creates a new class instance
        // per test, so each test repoints it at its own container.
        ServiceLocator.SetLocatorProvider(() => new UnityServiceLocatorAdapter(container));
        // Only these two actions and these two policies are on, and only the user anna with
        // password secret verifies; the wrong-password test depends on that last rule.
        _security = new SecurityService(
            new[] { "ManageDyeEditor", "ManageProteinEditor" },
            new[] { "options ForceSignDyeMethod", "options ForceSignProteinMethod" },
            new Dictionary<string, string> { { "anna", "secret" } });
        // A static setting, replaced in every test's constructor.
        GlobalSettings.SecurityService = _security;
    }

    /// <summary>
    /// Chooses Dyes or Proteins by _kind; the cast is needed because the dynamic property gives no
    /// static type for ToList, and ToList takes a snapshot, so Items is read again after each
    /// change.
    /// </summary>
    private List<dynamic> Items => ((IEnumerable<object>)(_kind == "dye" ? _viewModel.Dyes : _viewModel.Proteins)).ToList<dynamic>();

    /// <summary>
    /// Keeps the editor's list order, which the tests compare exactly.
    /// </summary>
    private IEnumerable<string> Names => Items.Select(item => (string)item.Name);

    [Theory]
    [InlineData("dye")]
    [InlineData("protein")]
    public void AddedItemsShowAndEditingChangesOne(string kind)
    {
        Start(kind);
        Add("A");
        Add("B");
        Assert.Equal(new[] { "A", "B" }, Names);

        Select("A");
        // Queued before Run so that the edit dialog opened during EditCommand gets it; the
        // expected C, B shows the edited item keeps its position.
        _dialogs.Next(dialog =>
        {
            dialog.Item.Name = "C";
            dialog.SaveCommand.Execute(null);
        });
        Run(_viewModel.EditCommand);
        Assert.Equal(new[] { "C", "B" }, Names);
    }

    [Theory]
    [InlineData("dye")]
    [InlineData("protein")]
    public void EmptyAndDuplicateNamesAreRefusedAndNothingIsSaved(string kind)
    {
        Start(kind);
        Add("A");
        var errors = new List<string>();
        // The first save goes out with the name still unset, the second with a name that already
        // exists; both happen within one opening of the create dialog.
        _dialogs.Next(dialog =>
        {
            dialog.SaveCommand.Execute(null);
            errors.Add(dialog.ErrorMessage);
            dialog.Item.Name = "A";
            dialog.SaveCommand.Execute(null);
            errors.Add(dialog.ErrorMessage);
        });
        Run(_viewModel.AddCommand);

        Assert.Equal(new[] { Strings.NameIsEmpty, Strings.NameAlreadyExists }, errors);
        // Neither refused save may add an item, so only the earlier A remains.
        Assert.Equal(new[] { "A" }, Names);
    }

    [Theory]
    [InlineData("dye", AuditEventId.DyeTypeRemove)]
    [InlineData("protein", AuditEventId.RemoveProteinType)]
    public void DeletingRemovesTheItemAndAuditsItsName(string kind, AuditEventId removed)
    {
        Start(kind);
        Add("A");
        Add("B");
        Select("A");
        Run(_viewModel.DeleteCommand);

        Assert.Equal(new[] { "B" }, Names);
        // The removal audit is expected to carry the removed item's name as its third message.
        Assert.Contains(_security.AuditEvents, entry => entry.EventId == removed && entry.Messages[2] == "A");
    }

    [Fact]
    public void DefaultDyesComeFirstInSequenceOrderThenTheRestAsGiven()
    {
        // Set before the engine calls so that anything the engine posts to the current context
        // lands in the queue drained below, before the editor loads.
        SynchronizationContext.SetSynchronizationContext(_dispatcher);
        _dataEngine.AddOrUpdateDye(new DyeData { Name = "custom 1" });
        _dataEngine.AddOrUpdateDye(new DyeData { Name = "default 2", IsDefault = true, Sequence = 2 });
        _dataEngine.AddOrUpdateDye(new DyeData { Name = "custom 2" });
        _dataEngine.AddOrUpdateDye(new DyeData { Name = "default 1", IsDefault = true, Sequence = 1 });
        _dispatcher.RunAll();
        Start("dye");

        // Defaults are sorted by Sequence although default 2 was added first (2, 1 becomes 1, 2);
        // the custom dyes keep the order they were added in.
        Assert.Equal(new[] { "default 1", "default 2", "custom 1", "custom 2" }, Names);
    }

    [Theory]
    [InlineData("dye", AuditEventId.DyeTypeSave)]
    [InlineData("protein", AuditEventId.AddUserSigned)]
    public void SaveOpensTheSignDialogAndRightCredentialsSign(string kind, AuditEventId signed)
    {
        // A non-empty security server name is what the signing tests pass; the tests without
        // signing leave the default empty name.
        Start(kind, "security-server");
        // The create-dialog action is queued first and SignAs second, so SignAs goes to the sign
        // dialog that opens next.
        Add("A", SignAs("anna", "secret"));

        // Shown[0] is the create dialog, so the sign dialog and the notification are expected at
        // positions 1 and 2.
        Assert.IsType<SignDialogViewModel>(_dialogs.Shown[1]);
        var notification = Assert.IsType<NotificationDialogViewModel>(_dialogs.Shown[2]);
        Assert.EndsWith("A", notification.Message);
        // The "approved" in Messages[1] is the Reason that SignAs types into the sign dialog.
        Assert.Contains(_security.AuditEvents, entry => entry.EventId == signed
            && entry.Messages[0].Contains("\"A\" was signed.") && entry.Messages[1] == "approved");
    }

    [Theory]
    [InlineData("dye")]
    [InlineData("protein")]
    public void WrongCredentialsSignNothing(string kind)
    {
        Start(kind, "security-server");
        // VerifyCredentials fails because the only password on record for anna is secret.
        Add("A", SignAs("anna", "wrong"));
        Select("A");
        // A failed signature must leave the item unsigned in the overview, with no notification
        // and no signed audit.
        Run(_viewModel.VerifyMethodCommand);

        Assert.DoesNotContain(_dialogs.Shown, dialog => dialog is NotificationDialogViewModel);
        Assert.DoesNotContain(_security.AuditEvents, entry => entry.Messages[0].Contains("was signed"));
        var overview = Assert.IsType<SignatureOverviewDialogViewModel>(_dialogs.Shown.Last());
        Assert.False(overview.Signed);
    }

    [Theory]
    [InlineData("dye", AuditEventId.DyeTypeSave)]
    [InlineData("protein", AuditEventId.AddUserCanceledSignature)]
    public void CancelInTheSignDialogIsAudited(string kind, AuditEventId cancelled)
    {
        Start(kind, "security-server");
        // The cancel goes to the sign dialog; for dyes the audit id is the same as for a save, so
        // the test tells the two apart by the message text.
        Add("A", dialog => dialog.CancelCommand.Execute(null));

        Assert.Contains(_security.AuditEvents, entry => entry.EventId == cancelled
            && entry.Messages[0].Contains("\"A\" is cancelled."));
    }

    [Theory]
    [InlineData("dye")]
    [InlineData("protein")]
    public void SignSignsTheSelectedItemAndVerifyShowsItsSignatures(string kind)
    {
        Start(kind, "security-server");
        Add("A");
        Add("B");
        Select("B");
        // Queued for the sign dialog that SignCommand opens for the selected B.
        _dialogs.Next(SignAs("anna", "secret"));
        Run(_viewModel.SignCommand);

        var signed = Verify("B");
        Assert.Equal("B", signed.Name);
        Assert.True(signed.Signed);
        Assert.Equal("anna", Assert.Single(signed.Signatures).Signer);
        var unsigned = Verify("A");
        Assert.False(unsigned.Signed);
        // An unsigned item is expected to have null Signatures, not an empty list.
        Assert.Null(unsigned.Signatures);
    }

    [Theory]
    [InlineData("dye")]
    [InlineData("protein")]
    public void EditDeleteSignAndVerifyWaitForASelection(string kind)
    {
        Start(kind, "security-server");
        Add("A");
        // Each dynamic command is converted to DelegateCommand at run time, so a command of any
        // other type makes the test fail here.
        var commands = new DelegateCommand[] { _viewModel.EditCommand, _viewModel.DeleteCommand, _viewModel.SignCommand, _viewModel.VerifyMethodCommand };
        var raised = 0;
        // One counter is shared by all four commands, so it holds the total number of raises.
        Array.ForEach(commands, command => command.CanExecuteChanged += (sender, e) => raised++);
        Assert.All(commands, command => Assert.False(command.CanExecute(null)));

        Select("A");
        // A total of four raises matches one raise for each command when the selection is set.
        Assert.Equal(commands.Length, raised);
        Assert.All(commands, command => Assert.True(command.CanExecute(null)));
    }

    [Theory]
    [InlineData("dye", AuditEventId.DyeTypeSignFail)]
    [InlineData("protein", AuditEventId.SignatureFailed)]
    public void ASignatureTheEngineRefusesIsShownAndAudited(string kind, AuditEventId failed)
    {
        Start(kind, "security-server");
        Add("A");
        Select("A");
        // The item is deleted first, so the signature that follows is expected to fail with a
        // notification naming A.
        Run(_viewModel.DeleteCommand);
        _dialogs.Next(SignAs("anna", "secret"));
        Run(_viewModel.SignCommand);

        var notification = Assert.IsType<NotificationDialogViewModel>(_dialogs.Shown.Last());
        // The expected message is Strings.SignatureFailed followed directly by the item name.
        Assert.Equal(Strings.SignatureFailed + "A", notification.Message);
        Assert.Contains(_security.AuditEvents, entry => entry.EventId == failed && entry.Messages[0].Contains("A"));
    }

    /// <summary>
    /// The Reason "approved" is checked as the second audit message in the signing test.
    /// </summary>
    private static Action<dynamic> SignAs(string userName, string password)
    {
        return dialog =>
        {
            dialog.UserName = userName;
            dialog.Password = password;
            dialog.Reason = "approved";
            dialog.SignCommand.Execute(null);
        };
    }

    private void Start(string kind, string securityServerName = "")
    {
        // SynchronizationContext.Current is kept per thread, so it is set here again before the
        // view model is built, and anything the constructor posts goes to the test queue.
        SynchronizationContext.SetSynchronizationContext(_dispatcher);
        GlobalSettings.DataSecurityServerName = securityServerName;
        _kind = kind;
        _viewModel = kind == "dye" ? new DyeEditorViewModel() : new ProteinEditorViewModel();
        // Runs whatever the constructor queued, such as loading the list, before the test reads
        // Items.
        _dispatcher.RunAll();
    }

    private void Add(string name, params Action<dynamic>[] then)
    {
        _dialogs.Next(dialog =>
        {
            dialog.Item.Name = name;
            dialog.SaveCommand.Execute(null);
        });
        // These actions are queued after the create-dialog action, so they go, in order, to the
        // dialogs the same command opens after it.
        Array.ForEach(then, _dialogs.Next);
        Run(_viewModel.AddCommand);
    }

    private void Select(string name)
    {
        // Single throws when no item or more than one item has the name.
        var item = Items.Single(candidate => candidate.Name == name);
        // The two editors name their selection property differently.
        if (_kind == "dye")
        {
            _viewModel.SelectedDye = item;
        }
        else
        {
            _viewModel.SelectedProteinType = item;
        }
    }

    private SignatureOverviewDialogViewModel Verify(string name)
    {
        Select(name);
        Run(_viewModel.VerifyMethodCommand);
        return Assert.IsType<SignatureOverviewDialogViewModel>(_dialogs.Shown.Last());
    }

    private void Run(dynamic command)
    {
        // Execute is called without checking CanExecute, so a command runs here even when its
        // CanExecute is false.
        command.Execute(null);
        _dispatcher.RunAll();
    }

    /// <summary>
    /// The UI thread: runs what was queued, and what the data engine posted, in order.
    /// </summary>
    private class TestDispatcher : SynchronizationContext, IDispatcherService
    {
        private readonly Queue<Action> _queue = new Queue<Action>();

        /// <summary>
        /// Queues instead of running, so the callback runs at the next RunAll; Send is not
        /// overridden, so the base class runs it at once.
        /// </summary>
        public override void Post(SendOrPostCallback callback, object state) => _queue.Enqueue(() => callback(state));

        public void BeginInvoke(Action action) => _queue.Enqueue(action);

        public void RunAll()
        {
            // Count is checked on every pass, so work queued while RunAll is running also runs in
            // the same call.
            while (_queue.Count > 0)
            {
                _queue.Dequeue()();
            }
        }
    }

    /// <summary>
    /// Opens the real dialog view model registered under the name and lets the next queued user
    /// action work it; a dialog left open is closed as its window's close box would.
    /// </summary>
    private class TestDialogService : IDialogService
    {
        /// <summary>
        /// Every opening creates a new view model; a name missing here throws KeyNotFoundException
        /// from the indexer.
        /// </summary>
        private static readonly Dictionary<string, Func<IDialogAware>> ViewModels = new Dictionary<string, Func<IDialogAware>>
        {
            { "DyeCreateEditDialog", () => new DyeCreateEditDialogViewModel() },
            { "ProteinCreateEditDialog", () => new ProteinCreateEditDialogViewModel() },
            { "SignDialog", () => new SignDialogViewModel() },
            { "SignatureOverviewDialog", () => new SignatureOverviewDialogViewModel() },
            { "NotificationDialog", () => new NotificationDialogViewModel() }
        };

        private readonly Queue<Action<dynamic>> _users = new Queue<Action<dynamic>>();

        public List<IDialogAware> Shown { get; } = new List<IDialogAware>();

        public void Next(Action<dynamic> user) => _users.Enqueue(user);

        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            var dialog = ViewModels[name]();
            IDialogResult result = null;
            // Subscribed before OnDialogOpened so that a close requested while the dialog opens is
            // still caught; a later request replaces an earlier result.
            dialog.RequestClose += closeResult => result = closeResult;
            dialog.OnDialogOpened(parameters);
            Shown.Add(dialog);
            // With no action queued the dialog is left untouched and reports None, as a close box
            // would.
            if (_users.Count > 0)
            {
                // Each opened dialog takes the next queued action, whatever its kind, so the tests
                // must queue actions in the order the dialogs open.
                _users.Dequeue()(dialog);
            }

            // Called only after the user action has finished; a dialog that never requested a
            // close gives ButtonResult.None.
            callback?.Invoke(result ?? new DialogResult(ButtonResult.None));
        }
    }
}
