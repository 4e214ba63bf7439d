/*
 * Client-side view of a dye with the same fields as DyeData except Sequence. The dye create/edit
 * dialog copies and edits it.
 */
using System;

namespace Pegasus.Client.Core.ViewObjects;

public class Dye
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
}
