// Stand-in for the security server's client (a sign-in and audit service): the contract the
// client calls, and a service that answers from what the host gave it, with no server behind it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SecurityInterfaces;

public enum AuditEventId
{
    SessionEnded,
    DyeTypeRemove,
    DyeTypeSave,
    DyeTypeSignFail,
    AddProteinType,
    RemoveProteinType,
    AddUserSigned,
    AddUserCanceledSignature,
    SignatureFailed
}

public enum AuditEventCategory
{
    ServiceAccess,
    Dataset,
    Security,
    DataChanges,
    Authentication
}

public enum AuditEventSeverity
{
    Info,
    Warning,
    ActionableByUser
}

public interface ISecurityService
{
    void AddAuditEvent(AuditEventId eventId, AuditEventCategory category, AuditEventSeverity severity, List<string> messages, string description, Guid eventGuid, string source);

    bool IsAccessAllowed(string action);

    bool GetBooleanPolicyValue(string policy);

    bool VerifyCredentials(string userName, string password);
}

public class AuditEvent
{
    public AuditEventId EventId { get; set; }

    public AuditEventCategory Category { get; set; }

    public List<string> Messages { get; set; }
}

public class SecurityService : ISecurityService
{
    private readonly HashSet<string> _allowedActions;
    private readonly HashSet<string> _policiesOn;
    private readonly IDictionary<string, string> _passwords;

    /// <summary>
    /// Only the actions, policies and users given here are allowed, on and known.
    /// </summary>
    public SecurityService(IEnumerable<string> allowedActions, IEnumerable<string> policiesOn, IDictionary<string, string> passwords)
    {
        _allowedActions = new HashSet<string>(allowedActions);
        _policiesOn = new HashSet<string>(policiesOn);
        _passwords = passwords;
    }

    public List<AuditEvent> AuditEvents { get; } = new List<AuditEvent>();

    public void AddAuditEvent(AuditEventId eventId, AuditEventCategory category, AuditEventSeverity severity, List<string> messages, string description, Guid eventGuid, string source)
    {
        AuditEvents.Add(new AuditEvent { EventId = eventId, Category = category, Messages = messages.ToList() });
    }

    public bool IsAccessAllowed(string action) => _allowedActions.Contains(action);

    public bool GetBooleanPolicyValue(string policy) => _policiesOn.Contains(policy);

    public bool VerifyCredentials(string userName, string password)
    {
        return userName != null && _passwords.TryGetValue(userName, out var known) && known == password;
    }
}
