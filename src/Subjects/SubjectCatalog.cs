/*
 * Holds a single shared index over the spec's subject list, built on first access to Shared. It
 * keeps the subjects in spec order in a list and also in a dictionary keyed by id, and answers
 * lookups by position, id and domain from those two. GroupByDomain orders groups by the spec's
 * domain list. SubjectBriefInfo turns one subject into display strings.
 */
using VeltaRex.Contracts;

namespace VeltaRex.Subjects;

/// <summary>The subject catalog, grouped by domain. Every value is in the SubjectSpecs.</summary>
public sealed class SubjectCatalog
{
    /// <summary>
    /// Lazy's default mode creates the instance once, even under concurrent first access. ToList
    /// then copies the spec's list at that moment.
    /// </summary>
    private static readonly System.Lazy<SubjectCatalog> Lazy = new(() => new SubjectCatalog());
    public static SubjectCatalog Shared => Lazy.Value;

    private readonly List<SubjectSpec> _all;
    private readonly Dictionary<string, SubjectSpec> _byId;

    private SubjectCatalog()
    {
        _all = SpecLoader.Shared.System.SubjectCatalog.ToList();
        // ToDictionary throws on a repeated subject id, so constructing Shared fails if the spec
        // has duplicates.
        _byId = _all.ToDictionary(s => s.Id, s => s);
    }

    public IReadOnlyList<SubjectSpec> All => _all;
    /// <summary>
    /// Examinee and Derived build a new filtered list on each access.
    /// </summary>
    public IReadOnlyList<SubjectSpec> Examinee => _all.Where(s => !s.Derived).ToList();
    public IReadOnlyList<SubjectSpec> Derived => _all.Where(s => s.Derived).ToList();
    public int Count => _all.Count;
    public SubjectSpec this[int index] => _all[index];
    /// <summary>
    /// Find returns null for an unknown id, Require throws, and IsDerived treats an unknown id as
    /// not derived.
    /// </summary>
    public SubjectSpec? Find(string id) => _byId.TryGetValue(id, out var s) ? s : null;
    public SubjectSpec Require(string id) =>
        Find(id) ?? throw new System.InvalidOperationException($"unknown subject '{id}'");
    public bool IsDerived(string id) => Find(id)?.Derived ?? false;

    /// <summary>A derived subject redoes a measured subject's trial, and declares which one.</summary>
    public string SourceOf(SubjectSpec derived) => derived.StringParam("sourceSubjectId", "B1");

    /// <summary>
    /// Returns -1 when the id is absent.
    /// </summary>
    public int IndexOf(string id) => _all.FindIndex(s => s.Id == id);

    public IReadOnlyList<DomainGroup> GroupByDomain()
    {
        var system = SpecLoader.Shared.System;
        // A domain code missing from this list gets IndexOf -1 and sorts ahead of the listed
        // domains. OrderBy is stable, so ties keep their order of first appearance.
        var order = system.Domains.Select(d => d.Code).ToList();
        return _all
            .GroupBy(s => s.Domain)
            .OrderBy(g => order.IndexOf(g.Key))
            .Select(g => new DomainGroup(g.Key, SpecLoader.Shared.DomainLabel(g.Key), g.ToList()))
            .ToList();
    }
}

public sealed class DomainGroup
{
    public string Code { get; }
    public string Label { get; }
    public IReadOnlyList<SubjectSpec> Subjects { get; }

    public DomainGroup(string code, string label, IReadOnlyList<SubjectSpec> subjects)
    {
        Code = code;
        Label = label;
        Subjects = subjects;
    }
}

/// <summary>The Subject Brief: a look ahead at one subject, every label from the CopyBook.</summary>
public sealed class SubjectBriefInfo
{
    public string Id { get; init; } = "";
    public string Domain { get; init; } = "";
    public string Name { get; init; } = "";
    public string Interaction { get; init; } = "";
    public string Prep { get; init; } = "";
    public string Why { get; init; } = "";
    public string LineLabel { get; init; } = "";
    public string SourceLabel { get; init; } = "";
    public string NoBand { get; init; } = "";

    public static SubjectBriefInfo Build(SubjectSpec s)
    {
        var system = SpecLoader.Shared.System;
        var kind = system.TrialKinds.FirstOrDefault(k => k.Kind == s.TrialKind);
        var copy = CopyBook.Shared;
        // With a reference of 300 and unit ms, the label is the direction symbol followed by "300
        // ms". Without a reference, it falls back to the second source label.
        var line = s.ReferenceValue is { } reference
            ? $"{DirectionX.Symbol(s.ScoreDirection)} {reference:0.##} {s.Unit}"
            : copy.L("brief.sourceValues")[1];
        var source = s.Derived ? copy.L("brief.sourceValues")[1] : copy.L("brief.sourceValues")[0];
        // Derived subjects show the interaction of the "derived" trial kind. Other subjects list
        // their parameters as "key value" joined by " · ".
        var prep = s.Derived
            ? (system.TrialKinds.FirstOrDefault(k => k.Kind == "derived")?.Interaction ?? "")
            : string.Join(" · ", s.Params.Select(p => $"{p.Key} {p.Value}"));
        return new SubjectBriefInfo
        {
            Id = s.Id, Domain = s.Domain, Name = s.Name,
            Interaction = kind?.Interaction ?? "", Prep = prep,
            Why = kind?.Interaction ?? "",
            LineLabel = line, SourceLabel = source,
            NoBand = copy.T("brief.noBand"),
        };
    }
}
