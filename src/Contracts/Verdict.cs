/*
 * Init-only carriers for a verdict and a norm snapshot. Status starts as "PENDING" and N defaults
 * to 0.
 */
using System.Collections.Generic;

namespace VeltaRex.Contracts;

public sealed class Verdict
{
    public List<string> Reached { get; init; } = new();
    public List<string> Below { get; init; } = new();
    public string Summary { get; init; } = "";
    public string HonestyStatement { get; init; } = "";
}

public sealed class NormSnapshot
{
    public int N { get; init; }
    public string Status { get; init; } = "PENDING";
}
