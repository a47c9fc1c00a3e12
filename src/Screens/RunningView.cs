/*
 * Builds the running page for the current subject: a trial canvas picked by TrialKindRouter, a
 * between-round panel and an interrupt button, all acting on the session's active trial engine.
 * Each answer is recorded and then either advances to the next stimulus or, once the recorded
 * count reaches the planned total, hands the outcome, results and components to FinishSubject. The
 * interrupt button does the same handoff early.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using VeltaRex.Contracts;
using VeltaRex.DesignSystem;
using VeltaRex.Tasks;

namespace VeltaRex.Screens;

/// <summary>
/// 测试运转页（kicker.running）。接线任务引擎与逐试次录入（TrialKindRouter）。
///
/// 行为：据当前被试 S.Current 与 S.ActiveTrial：
///       1) TrialKindRouter.Route 选试次呈现视图；
///       2) TrialView.Answered 接 TrialEngine.Record + StimulusOnset 继续试次；
///       3) 回合间休息按钮 → ActiveTrial.NextRound；
///       4) 整个被试完成 → S.FinishSubject(outcome, results, components)。
///
/// 动作：「中断并标记」以当前已录结果结束本被试。
/// </summary>
public sealed class RunningView : ScreenViewBase
{
    protected override Phase Phase => Phase.Running;

    protected override FrameworkElement Compose()
    {
        var spec = S.Current; // catalog[index]
        var stage = spec == null ? "" : C.StageText(spec.Id, spec.Domain);
        string hint = S.ActiveTrial?.Hint ?? "";
        // The planned total is trials per round times rounds, e.g. 10 × 3 = 30, clamped to at
        // least 1. With no active trial it is 0, which turns off automatic completion.
        int totalTrials = S.ActiveTrial is { } te0 ? Math.Max(1, te0.TrialsPerRound * te0.Rounds) : 0;

        // 阶段起点立刻就位 StimulusOnset
        S.ActiveTrial?.StimulusOnset();

        var body = spec == null ? Ds.VStack(12) : BuildCanvas(spec, totalTrials);

        // 回合间休息：GAP 区 + 继续按钮
        var gap = new DsButton("run.gap.action", C.GapRound(S.ActiveTrial?.CurrentRound ?? 1), () =>
        {
            S.ActiveTrial?.NextRound();
            S.ActiveTrial?.StimulusOnset();
        });
        var gapBody = Ds.VStack(Ds.Space("s1"));
        gapBody.Children.Add(Ds.Caption("run.gap.text", C.T("running.gapTitle"), "Ink2"));
        gapBody.Children.Add(gap.Control);
        var gapPanel = Ds.Panel(radius: 4, fillKey: "BrandSoft", lineKey: "BrandLine");
        gapPanel.Child = gapBody;

        var interrupt = Btn("run.interrupt", C.T("running.interrupt"), () =>
        {
            // Ends the subject with whatever has been recorded so far, even if that is fewer than
            // the planned trials.
            var te = S.ActiveTrial;
            if (te == null) return;
            S.FinishSubject(te.BuildOutcome(), te.Results, te.Components);
        });

        return V(
            Reg(Ds.Text("run.stage", stage, "title3", "Ink"), "run.stage"),
            Reg(Ds.Text("run.elapsed", C.T("running.elapsedPrefix") + "0:00.0", "title3", "Ink"), "run.elapsed"),
            Reg(Ds.Caption("run.hint", hint, "Ink3"), "run.hint"),
            Reg(gapPanel, "run.gap"),
            interrupt.Control,
            Reg(body, "run.canvas"));
    }

    /// <summary>
    /// 构建当前试次画布；逐试次录入真实 Record+StimulusOnset。
    /// 已录试次数达到总试次数时判定被试完成。
    /// </summary>
    private FrameworkElement BuildCanvas(SubjectSpec spec, int totalTrials)
    {
        var view = TrialKindRouter.Route(spec);
        view.Answered += (correct, rtMs) =>
        {
            var te = S.ActiveTrial;
            if (te == null) return;
            te.Record(correct, rtMs);
            // The total is captured when the canvas is built; reaching it ends the subject and
            // returns before the cells are reset.
            if (totalTrials > 0 && te.Results.Count >= totalTrials)
            {
                S.FinishSubject(te.BuildOutcome(), te.Results, te.Components);
                return;
            }
            // 换试次：清理上一试次的作答状态并呈现下一试次
            view.ResetCells();
            te.StimulusOnset();
        };
        return view.Control;
    }
}
