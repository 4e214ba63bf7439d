/*
 * Client-side view of a protein type, the item the protein create/edit dialog edits and checks by
 * Name.
 */
using System;

namespace Pegasus.Client.Core.ViewObjects;

public class ProteinType
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public double Epsilon1000 { get; set; }

    public double ExtCoeff { get; set; }

    public double MWkda { get; set; }

    public bool IsMolar { get; set; }
}
