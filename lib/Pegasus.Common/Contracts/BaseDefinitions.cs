/*
 * Data contracts that the engine client interfaces carry: dyes, protein methods, and electronic
 * signatures made of a signer, a reason, a time and a validity flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pegasus.Common.Contracts.BaseDefinitions;

public class DyeData
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public double Coefficient { get; set; }

    public int WaveLength { get; set; }

    public string Unit { get; set; }

    public double Correction260 { get; set; }

    public double Correction280 { get; set; }

    public bool IsLocked { get; set; }

    public bool IsDefault { get; set; }

    public int Sequence { get; set; }
}

public class ProteinMethodData
{
    public Guid MethodId { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public double ExtCoeff1000 { get; set; }

    public double ExtCoeff { get; set; }

    public double MolWeight { get; set; }

    public string ProteinSubType { get; set; }
}

public class ElectronicSignature
{
    /// <summary>
    /// The list starts empty rather than null, so LastSignature gives null when nothing has been
    /// signed instead of throwing.
    /// </summary>
    public List<Signature> Signatures { get; set; } = new List<Signature>();

    /// <summary>
    /// The last entry in list order counts as the latest; nothing here sorts by SignAt.
    /// </summary>
    public Signature LastSignature => Signatures.LastOrDefault();
}

public class Signature
{
    public string Signer { get; set; }

    public string Reason { get; set; }

    public DateTime SignAt { get; set; }

    /// <summary>
    /// A new Signature starts with IsValid false until a verifier sets it.
    /// </summary>
    public bool IsValid { get; set; }
}
