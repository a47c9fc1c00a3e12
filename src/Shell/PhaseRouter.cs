using Microsoft.UI.Xaml;
using VeltaRex.Contracts;
using VeltaRex.DesignSystem;
using VeltaRex.Screens;
using System;
using System.Collections.Generic;

namespace VeltaRex.Shell;

/// <summary>
/// One registry, not a switch: every phase the spec declares should have an
/// implementation registered here, and <see cref="Audit"/> reports any that do not.
/// A phase without a registration renders a visible warning instead of nothing.
/// </summary>
public sealed class PhaseRouter
{
    private readonly Dictionary<Phase, Func<ScreenContext, FrameworkElement>> _views = new();

    public PhaseRouter()
    {
        // Order follows the spec's phase list.
        var ordered = new List<Phase>();
        // Order and audit coverage come only from the spec. A registration for a phase the spec
        // does not list is never audited, and a phase listed twice appears twice.
        foreach (var def in SpecLoader.Shared.System.Phases)
        {
            ordered.Add(PhaseX.Parse(def.Phase));
        }
        OrderedPhases = ordered;

        // Each Build creates a new view instance, so no view state survives between builds.
        _views[Phase.CheckIn] = c => new CheckInView().Build(c);
        _views[Phase.Consent] = c => new ConsentView().Build(c);
        _views[Phase.Calibration] = c => new CalibrationView().Build(c);
        _views[Phase.Brief] = c => new BriefView().Build(c);
        _views[Phase.Running] = c => new RunningView().Build(c);
        _views[Phase.Result] = c => new ResultView().Build(c);
        _views[Phase.Report] = c => new ReportView().Build(c);
        _views[Phase.Guardian] = c => new GuardianView().Build(c);
        _views[Phase.Retest] = c => new RetestView().Build(c);
        _views[Phase.Privacy] = c => new PrivacyView().Build(c);
    }

    public IReadOnlyList<Phase> OrderedPhases { get; }

    /// <summary>
    /// Never returns null. A missing phase renders the warning panel.
    /// </summary>
    public FrameworkElement Build(Phase phase, ScreenContext ctx) =>
        _views.TryGetValue(phase, out var build) ? build(ctx) : NotRegistered(phase);

    /// <summary>
    /// Checks that every spec phase has a registered implementation. Returns a
    /// diagnostic string listing the missing ones.
    /// </summary>
    public string Audit()
    {
        var missing = new List<string>();
        foreach (var phase in OrderedPhases)
        {
            if (!_views.ContainsKey(phase)) missing.Add(phase.Spec());
        }
        // registered counts every registration, including those the spec does not list, so it need
        // not equal phases minus missing.
        return $"phases={OrderedPhases.Count}; registered={_views.Count}; " +
               $"missing=[{string.Join(",", missing)}]";
    }

    private static FrameworkElement NotRegistered(Phase phase)
    {
        var panel = Ds.VStack(spacing: Ds.Space("s2"));
        // Shows the phase's spec name, so the missing phase can be identified on screen.
        panel.Children.Add(Ds.Caption("phase.unregistered", phase.Spec(), "Warn"));
        var border = Ds.Panel(radius: 8, fillKey: "WarnSoft", lineKey: "Warn");
        border.Child = panel;
        return border;
    }
}
