/*
 * Builds the retest-pairing page by mirroring RetestStatus.Shared. The state name, its contract
 * description and the honesty line go into one registered panel, followed by a note and buttons
 * that call the session's Restart and BackToReport.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using VeltaRex.Contracts;
using VeltaRex.DesignSystem;
using VeltaRex.RetestCompare;

namespace VeltaRex.Screens;

/// <summary>
/// 重测配对页（kicker.retest）。镜像 RetestStatus.Shared 真实读数 + 重复测量一致性说明。
///
/// 行为：状态读 RetestStatus.Shared，状态名/说明/诚实性行原样镜像，不在端侧做任何计算。
/// 动作：重新开始 = S.Restart()；返回报告 = S.BackToReport()。
/// 状态：本页自身无时序状态；状态行来自 RetestStatus.Shared（NO_DATA/NO_VALID_PAIR/
///       INSUFFICIENT_SAMPLE/OK）。
/// </summary>
public sealed class RetestView : ScreenViewBase
{
    protected override Phase Phase => Phase.Retest;

    protected override FrameworkElement Compose()
    {
        var rs = RetestStatus.Shared;
        // Reading Current re-evaluates the archive, so each page build reflects the runs on disk
        // at that moment.
        var state = rs.Current;

        // Only the outer panel goes through Reg, so the audit sees retest.status but not the three
        // inner ids.
        var statusBody = Ds.VStack(Ds.Space("s1"));
        statusBody.Children.Add(Ds.Caption("retest.status.state", state.ToString(), "Brand"));
        statusBody.Children.Add(Ds.Text("retest.status.desc", rs.Description(state), "body", "Ink2"));
        statusBody.Children.Add(Ds.Caption("retest.status.honesty", rs.Honesty(), "Ink3"));
        var statusPanel = Ds.Panel(radius: 4, fillKey: "Panel", lineKey: "Line");
        statusPanel.Child = statusBody;

        return V(
            Kicker("retest.kicker", C.T("retest.kicker")),
            Title("retest.title", C.T("retest.title"), "title2"),
            Reg(statusPanel, "retest.status"),
            Note("retest.note", C.T("retest.note")),
            H(Btn("retest.start", C.T("retest.start"), S.Restart, primary: true).Control,
              Btn("retest.back", C.T("retest.back"), S.BackToReport).Control));
    }
}
