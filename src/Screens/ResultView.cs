/*
 * Builds the result page for the subject just finished from the session's last outcome and current
 * spec. The verdict compares the raw value with the spec's reference value in the direction its
 * scoring rule sets. The validity banner reports round counts only when the outcome marks its
 * validity usable. The next-button wording depends on whether this was the final subject and
 * whether the session will auto-advance.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using VeltaRex.Contracts;
using VeltaRex.DesignSystem;
using VeltaRex.Subjects;

namespace VeltaRex.Screens;

/// <summary>
/// 被试结论页（kicker.result）。只呈现本次唯一原始值、命中门槛方向与判定文本，不作分级或排序；
/// 有效性文本来自结局的有效性判定，缺失或不可用时显示不可用提示。
/// 重测入口调用 S.Redo；【下一位】调用 S.Next。
/// </summary>
public sealed class ResultView : ScreenViewBase
{
    protected override Phase Phase => Phase.Result;

    protected override FrameworkElement Compose()
    {
        var outcome = S.LastOutcome;
        var spec = S.Current;
        var id = outcome?.SubjectId ?? spec?.Id ?? "";
        var brief = spec == null ? null : SubjectBriefInfo.Build(spec);

        // 命中门槛方向（reference_value 只作对比基准）
        bool? reached = Reached(outcome?.Raw, spec);
        string verdict = reached == null ? C.Verdicts[0] : reached.Value ? C.T("result.reached") : C.T("result.below");
        string verdictKind = reached == null ? "Ink3" : reached.Value ? "Ok" : "Warn";

        // 唯一原始值以文本呈现；不引用 reference_value 替代本次值
        string rawDisplay = outcome?.Display ?? C.Verdicts[0];
        var meta = Meta("result.raw", C.T("result.rawLabel"), rawDisplay);
        var lineMeta = Meta("result.line", C.T("result.lineLabel"), brief?.LineLabel ?? "");

        var validity = outcome?.Validity;
        string validityText = validity != null && validity.Usable
            ? C.ValidityOk(validity.ValidRounds, validity.TotalRounds)
            : C.T("result.validityBad");

        var total = SubjectCatalog.Shared.Examinee.Count;
        // Index is zero-based here: Index 4 of 5 examinee subjects gives 5 >= 5, so the
        // last-subject labels are used.
        bool lastSubject = S.Index + 1 >= total;
        // Clamped to at least one second, so a zero or negative configured rest still passes a
        // positive value to the advance text.
        int restSec = Math.Max(1, Spec.System.RoundRestSeconds);
        string nextLabel = S.WillAdvance
            ? (lastSubject ? C.T("result.reportNow") : C.T("result.nextNow"))
            : (lastSubject ? C.T("result.report") : C.T("result.next"));

        return V(
            Kicker("result.kicker", C.ResultKicker(id)),
            Title("result.title", spec?.Name ?? ""),
            H(meta, lineMeta),
            Body("result.noBand", C.T("result.noBand"), "callout"),
            Reg(Ds.Text("result.reach", verdict, "callout", verdictKind), "result.reach"),
            Body("result.detail", outcome?.Detail ?? ""),
            Banner("result.validity", validityText, accent: false),
            Body("result.advance", S.WillAdvance ? C.Advance(restSec, lastSubject) : "", "callout"),
            Btn("result.next", nextLabel, S.Next, primary: true).Control,
            Btn("result.redo", C.T("result.redo"), S.Redo).Control);
    }

    private static bool? Reached(double? raw, SubjectSpec? spec)
    {
        // Any missing piece (raw, spec or reference) gives null, which the page shows as the first
        // verdict text in the Ink3 tone.
        if (raw is not { } v || spec == null || spec.ReferenceValue is not { } reference) return null;
        // Ties count as reached. With reference 300, raw 280 reaches under LowerIsBetter but falls
        // below for any other direction.
        return spec.ScoreDirection == ScoreDirection.LowerIsBetter ? v <= reference : v >= reference;
    }
}
