/*
 * Typed reader over a JSON copy tree: every lookup walks a dot-separated path from the root
 * element given at construction, and any missing segment throws InvalidOperationException at the
 * call site. T returns a string, L returns a string array, and F fills {key} slots in a T result
 * by plain text replacement. The named properties and the kicker, stage and label helpers are thin
 * wrappers over these three. HonestyMatchesSpec compares two copy strings against the SystemSpec
 * passed in.
 */
using System.Text.Json;

namespace VeltaRex.Contracts;

/// <summary>
/// copy-zh.json 的类型化读取器。
/// 壳里每一句玩家看到的字都从这里来；缺字直接抛错——"壳里出现硬编码中文"在调用点就炸，不靠 grep 才发现。
/// </summary>
public sealed class CopyBook
{
    readonly JsonElement _root;
    readonly SystemSpec _spec;

    public CopyBook(JsonElement root, SystemSpec spec)
    {
        _root = root;
        _spec = spec;
    }

    /// <summary>按点路径取一个字符串。path 形如 "shell.sidebarTitle"。</summary>
    public string T(string path)
    {
        JsonElement cur = _root;
        foreach (var seg in path.Split('.'))
        {
            // A segment after a non-object node also throws: for "shell.sidebarTitle.x" the walk
            // reaches a string at "sidebarTitle", and the next step fails.
            if (cur.ValueKind != JsonValueKind.Object || !cur.TryGetProperty(seg, out var next))
            {
                throw new InvalidOperationException($"copy-zh.json missing copy path '{path}'");
            }
            cur = next;
        }
        // A node that exists but is not a string is returned as its JSON text, so a number 12
        // comes back as "12" instead of throwing.
        return cur.ValueKind == JsonValueKind.String ? (cur.GetString() ?? "") : cur.ToString();
    }

    /// <summary>按点路径取一个数组。</summary>
    public IReadOnlyList<string> L(string path)
    {
        JsonElement cur = _root;
        foreach (var seg in path.Split('.'))
        {
            if (cur.ValueKind != JsonValueKind.Object || !cur.TryGetProperty(seg, out var next))
            {
                throw new InvalidOperationException($"copy-zh.json missing copy array '{path}'");
            }
            cur = next;
        }
        // Only a missing path throws here; a path that exists but is not an array yields an empty
        // list. A JSON null element becomes "", while any other non-string element makes GetString
        // throw.
        return cur.ValueKind != JsonValueKind.Array
            ? Array.Empty<string>()
            : cur.EnumerateArray().Select(e => e.GetString() ?? "").ToArray();
    }

    /// <summary>取模板并填槽: F("report.footerTemplate", ("taskCount","12"), ("nFemale","17"))</summary>
    public string F(string path, params (string Key, string Value)[] args)
    {
        var s = T(path);
        // Slots are replaced in argument order, and a slot with no matching argument stays
        // literal. For example, "共{taskCount}项" with ("taskCount","12") gives "共12项".
        foreach (var (k, v) in args) s = s.Replace("{" + k + "}", v);
        return s;
    }

    public string ProductName => T("productName");
    public string VersionBadge => T("versionBadge");
    public string Footer => T("shell.footer");
    public string SidebarTitle => T("shell.sidebarTitle");
    public string SidebarGroupBy => T("shell.sidebarGroupBy");
    public string Brand => T("shell.header.brand");
    public string StatusLabel => T("shell.header.statusLabel");
    public IReadOnlyList<string> ShellMeta => L("shell.meta");
    public IReadOnlyList<string> ShellStatus => L("shell.status");
    public IReadOnlyList<string> Toggles => L("shell.toggles");
    public IReadOnlyList<string> SidebarStatus => L("shell.sidebarStatus");
    public IReadOnlyList<string> ReportSections => L("report.sections");
    public IReadOnlyList<string> TableHeader => L("report.tableHeader");
    public IReadOnlyList<string> Verdicts => L("report.verdicts");
    public IReadOnlyList<string> Exports => L("report.exports");
    public string SavePanelTitle => T("report.savePanelTitle");

    public string HonestyStatement => T("honesty.statement");
    public string GradeStatement => T("honesty.gradeStatement");

    /// <summary>
    /// Indexes shell.status by the enum's ordinal, so the array must follow Phase declaration
    /// order. Phase.Report (6) needs at least seven entries, otherwise the lookup throws.
    /// </summary>
    public string StatusWord(Phase phase) => ShellStatus[(int)phase];

    public string LineSourceLabel(LineSource s)
    {
        // GetProperty throws KeyNotFoundException if either object is absent. A missing enum key
        // such as "L3" only yields "".
        var map = _root.GetProperty("honesty").GetProperty("lineSourceDisplay");
        var key = s.ToString();
        return map.TryGetProperty(key, out var v) ? (v.GetString() ?? "") : "";
    }

    public string BriefKicker(string id, string domain) =>
        F("brief.kickerTemplate", ("id", id), ("domain", domain));
    public string ResultKicker(string id) => F("result.kickerTemplate", ("id", id));
    public string ReportKicker(string candidateId) =>
        F("report.kickerTemplate", ("candidateId", candidateId));
    public string StageText(string id, string domain) =>
        F("running.stageTemplate", ("id", id), ("domain", domain));
    public string GapRound(int n) => F("running.gapButton", ("n", n.ToString()));
    public string ValidityOk(int valid, int total) =>
        F("result.validityOk", ("valid", valid.ToString()), ("total", total.ToString()));
    public string Advance(int seconds, bool toReport) => toReport
        ? F("result.advanceReport", ("n", seconds.ToString()))
        : F("result.advanceNext", ("n", seconds.ToString()));

    /// <summary>文案里的免责声明是否与 system.json 一致。</summary>
    public bool HonestyMatchesSpec() =>
        HonestyStatement == _spec.Honesty.Statement
        && GradeStatement == _spec.Honesty.GradeStatement;

    /// <summary>
    /// Built during type initialization, so a load failure here surfaces as a
    /// TypeInitializationException on first use of CopyBook.
    /// </summary>
    public static CopyBook Shared { get; } =
        new CopyBook(SpecLoader.Shared.CopyRoot, SpecLoader.Shared.System);
}
