/*
 * Turns the parsed system spec into immutable typed objects in one constructor pass. Every section
 * is read with GetProperty, so a missing key or a wrong value kind throws during construction
 * instead of later. Str and Each are the shared helpers, and SubjectSpec reuses Str for each
 * catalog entry. Lists keep JSON array order, which is how Phases carries flow order. Optional
 * data lives only in SubjectSpec: cuts and reference_value may become null, and params are kept as
 * cloned JSON that typed accessors read with fallbacks.
 */
using System.Text.Json;

namespace VeltaRex.Contracts;

/// <summary>
/// system-spec.json 的类型化视图：版本、诚实声明、领域、流程阶段、试次协议、被试目录、分级与采集格式。
/// 键名与 spec 一致（snake_case），缺键直接抛错。
/// </summary>
public sealed class SystemSpec
{
    public SystemSpec(JsonElement root)
    {
        var system = root.GetProperty("system");
        AppVersion = Str(system, "app_version");
        CutVersion = Str(system, "cut_version");
        ExamineeSubjectCount = system.GetProperty("examinee_subject_count").GetInt32();
        DerivedSubjectCount = system.GetProperty("derived_subject_count").GetInt32();
        RoundRestSeconds = system.GetProperty("round_rest_seconds").GetInt32();
        var honesty = root.GetProperty("honesty");
        Honesty = new HonestySpec(Str(honesty, "statement"), Str(honesty, "grade_statement"));
        Domains = Each(root, "domains", d => new DomainDef(Str(d, "code"), Str(d, "label")));
        Phases = Each(root.GetProperty("flow"), "phases", p => new PhaseDef(Str(p, "id")));
        var verification = root.GetProperty("verification");
        TrialKinds = Each(verification, "protocol", k => new TrialKindDef(Str(k, "kind"), Str(k, "interaction")));
        ValidityRule = Str(verification, "validity_rule");
        SubjectCatalog = Each(root, "subject_catalog", s => new SubjectSpec(s));
        GradeBands = Each(root, "grade_bands", b => new GradeBandDef(Str(b, "rank")));
        var cuts = root.GetProperty("cut_semantics");
        CutSemantics = new CutSemanticsSpec(cuts.GetProperty("cuts_count").GetInt32(), Str(cuts, "marker"));
        var mode = root.GetProperty("measurement_mode");
        MeasurementMode = new MeasurementModeSpec(
            mode.GetProperty("sidebar_hidden").GetBoolean(), mode.GetProperty("hud_data_block_hidden").GetBoolean(),
            Str(mode, "preference_toggle"), Str(mode, "animation"), Str(mode, "extra_timer"));
        var capture = root.GetProperty("capture_format");
        CaptureFormat = new CaptureFormatSpec(Str(capture, "root"),
            Each(capture, "required_meta_fields", f => f.GetString() ?? ""),
            Each(capture, "trial_row_fields", f => f.GetString() ?? ""), Str(capture, "honest_rule"));
    }

    public string AppVersion { get; }
    public string CutVersion { get; }
    /// <summary>system.examinee_subject_count：需要受试者作答的被试数。</summary>
    public int ExamineeSubjectCount { get; }
    public int DerivedSubjectCount { get; }
    public int RoundRestSeconds { get; }
    public HonestySpec Honesty { get; }
    public IReadOnlyList<DomainDef> Domains { get; }
    /// <summary>flow.phases[*].id，按流程顺序。</summary>
    public IReadOnlyList<PhaseDef> Phases { get; }
    /// <summary>verification.protocol：每个试次 kind 与其操作说明。</summary>
    public IReadOnlyList<TrialKindDef> TrialKinds { get; }
    public string ValidityRule { get; }
    public IReadOnlyList<SubjectSpec> SubjectCatalog { get; }
    public IReadOnlyList<GradeBandDef> GradeBands { get; }
    public CutSemanticsSpec CutSemantics { get; }
    public MeasurementModeSpec MeasurementMode { get; }
    public CaptureFormatSpec CaptureFormat { get; }

    /// <summary>
    /// Returns an empty string only for a JSON null value; a missing key throws
    /// KeyNotFoundException and a non-string value throws InvalidOperationException.
    /// </summary>
    internal static string Str(JsonElement e, string name) => e.GetProperty(name).GetString() ?? "";

    /// <summary>
    /// ToList builds every mapped object once, in array order, while the constructor runs, so
    /// mapping errors surface there.
    /// </summary>
    static IReadOnlyList<T> Each<T>(JsonElement e, string name, Func<JsonElement, T> map) =>
        e.GetProperty(name).EnumerateArray().Select(map).ToList();
}

public sealed record HonestySpec(string Statement, string GradeStatement);
public sealed record DomainDef(string Code, string Label);
public sealed record PhaseDef(string Phase);
public sealed record TrialKindDef(string Kind, string Interaction);
public sealed record GradeBandDef(string Rank);
public sealed record CutSemanticsSpec(int CutsCount, string Marker);
public sealed record MeasurementModeSpec(bool SidebarHidden, bool HudDataBlockHidden, string PreferenceToggle, string Animation, string ExtraTimer);
public sealed record CaptureFormatSpec(string Root, IReadOnlyList<string> RequiredMetaFields, IReadOnlyList<string> TrialRowFields, string HonestRule);

/// <summary>
/// 被试目录里的一项（subject_catalog[*]）。cuts 为四个分级切点或 null；reference_value 只作对比基准。
/// </summary>
public sealed class SubjectSpec
{
    public SubjectSpec(JsonElement e)
    {
        Id = SystemSpec.Str(e, "id");
        Name = SystemSpec.Str(e, "name");
        Domain = SystemSpec.Str(e, "domain");
        Unit = SystemSpec.Str(e, "unit");
        Derived = e.GetProperty("derived").GetBoolean();
        TrialKind = SystemSpec.Str(e, "trial_kind");
        ScoreDirection = DirectionX.Parse(SystemSpec.Str(e, "score_direction"));
        Formula = SystemSpec.Str(e, "formula");
        var cuts = e.GetProperty("cuts");
        // Any cuts value that is not an array, such as null, yields null. An array of any length
        // is kept, so HasCuts, not this line, enforces four entries. For example,
        // [400,300,200,100] becomes a four-item list and HasCuts is true.
        Cuts = cuts.ValueKind == JsonValueKind.Array ? cuts.EnumerateArray().Select(c => c.GetDouble()).ToList() : null;
        var reference = e.GetProperty("reference_value");
        // Only a JSON number is kept; a null or string reference_value becomes null instead of
        // throwing.
        ReferenceValue = reference.ValueKind == JsonValueKind.Number ? reference.GetDouble() : null;
        // Clone copies each value out of the parent document, so the dictionary stays readable
        // after that document is gone. A duplicate name inside params makes ToDictionary throw.
        Params = e.GetProperty("params").EnumerateObject().ToDictionary(p => p.Name, p => p.Value.Clone());
    }

    public string Id { get; }
    public string Name { get; }
    /// <summary>领域代码（domains[*].code）。</summary>
    public string Domain { get; }
    /// <summary>
    /// Parses on every access, case-sensitively, and throws ArgumentException when the code has no
    /// matching enum member.
    /// </summary>
    public Domain DomainEnum => Enum.Parse<Domain>(Domain);
    public string Unit { get; }
    public bool Derived { get; }
    /// <summary>verification.protocol 里的 kind 字符串。</summary>
    public string TrialKind { get; }
    public TrialKind Kind => TrialKindX.Parse(TrialKind);
    public ScoreDirection ScoreDirection { get; }
    public IReadOnlyList<double>? Cuts { get; }
    /// <summary>
    /// True only for a non-null list of exactly four cuts; a three-item list counts as having no
    /// cuts.
    /// </summary>
    public bool HasCuts => Cuts is { Count: 4 };
    public double? ReferenceValue { get; }
    public string Formula { get; }
    public IReadOnlyDictionary<string, JsonElement> Params { get; }

    /// <summary>
    /// Falls back when the key is absent or the value is not a JSON string, so the result is never
    /// null.
    /// </summary>
    public string StringParam(string key, string fallback) =>
        Params.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() ?? fallback : fallback;

    /// <summary>
    /// Falls back for a missing key, a non-number, or a number that is not an integer in Int32
    /// range; for example, 2.5 and 3000000000 both give the fallback.
    /// </summary>
    public int IntParam(string key, int fallback) =>
        Params.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var n) ? n : fallback;

    /// <summary>
    /// Accepts only JSON true or false; the string "true" or the number 1 gives the fallback.
    /// </summary>
    public bool BoolParam(string key, bool fallback) =>
        Params.TryGetValue(key, out var v) && v.ValueKind is JsonValueKind.True or JsonValueKind.False ? v.GetBoolean() : fallback;
}
