/*
 * Contracts for the data engine and signature engine clients. Their methods return nothing, and
 * results arrive as events whose interfaces carry success flags, ids, lists or signatures. The dye
 * and protein method calls mirror each other, with one set for each kind of item.
 */
using System;
using System.Collections.Generic;
using Pegasus.Common.Contracts.BaseDefinitions;

namespace Pegasus.Common.Contracts.DataEngine;

/// <summary>
/// Each call is answered later by publishing the matching event through the event aggregator.
/// </summary>
public interface IDataEngineClient
{
    void SaveSystemSetting(SystemSettingData data);

    void QueryDyes();

    void AddOrUpdateDye(DyeData dye);

    void DeleteDye(Guid id);

    void QueryProteinMethods();

    void AddOrUpdateProteinMethod(ProteinMethodData method);

    void DeleteProteinMethod(Guid methodId);
}

public interface ISignatureEngineClient
{
    void SignDyeMethod(Guid id, string signer, string reason);

    void VerifyDyeMethod(Guid id);

    void SignProteinMethod(Guid methodId, string signer, string reason);

    void VerifyProteinMethod(Guid methodId);
}

public class SystemSettingData
{
    public string Key { get; set; }

    public string Value { get; set; }
}

public interface IDyeQueryResponseEvent
{
    IEnumerable<DyeData> Dyes { get; }

    /// <summary>
    /// Lets a listener tell a list sent after a delete from one it asked for.
    /// </summary>
    bool IsReloadAfterDeleting { get; }
}

public interface IAddOrUpdateDyeEvent
{
    bool IsSucceeded { get; }

    Guid Id { get; }
}

public interface IDyeMethodSignedEvent
{
    bool IsSucceeded { get; }

    string Reason { get; }
}

public interface IDyeMethodVerifiedEvent
{
    bool IsSucceeded { get; }

    /// <summary>
    /// Carries the whole signature record, from which a listener can read every signature's IsValid
    /// flag.
    /// </summary>
    ElectronicSignature ElectronicSignature { get; }
}

public interface IProteinMethodQueryResponseEvent
{
    IEnumerable<ProteinMethodData> Methods { get; }

    bool IsReloadAfterDeleting { get; }
}

public interface IAddOrUpdateProteinMethodEvent
{
    bool IsSucceeded { get; }

    Guid MethodId { get; }
}

public interface IProteinMethodSignedEvent
{
    bool IsSucceeded { get; }

    string Reason { get; }
}

public interface IProteinMethodVerifiedEvent
{
    bool IsSucceeded { get; }

    ElectronicSignature ElectronicSignature { get; }
}
