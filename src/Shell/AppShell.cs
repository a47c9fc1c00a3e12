/*
 * Assembles the window chrome around an AssessmentSession: backdrop, sidebar, header, footer
 * toggles, a HUD overlay and a scrolling content area filled by the phase router. The header is
 * built once from the screens spec; Refresh later rewrites its texts and visibility. Refresh also
 * pushes phase-dependent backdrop, sidebar, HUD, clock, theme and text-scale state and syncs the
 * advance clock. The toggle callbacks store the large-text and appearance flags and then call
 * Refresh, so those preferences take effect on the next rebuild. Diagnostics and AuditAllScreens
 * report router registration, backdrop state and per-phase view audits.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using VeltaRex.Cinematic;
using VeltaRex.Compliance;
using VeltaRex.Contracts;
using VeltaRex.DesignSystem;
using VeltaRex.Screens;
using VeltaRex.Subjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace VeltaRex.Shell;

public sealed class AppShell
{
    private readonly AssessmentSession _session;
    private readonly ScreenContext _ctx;
    private readonly FrameworkElement _themeRoot;
    private readonly PhaseRouter _router = new();
    private readonly StageBackdrop _backdrop = new();
    private readonly DomainSidebar _sidebar = new();
    private readonly SelectionHud _hud = new();
    private readonly Border _headerHost;
    /// <summary>
    /// _headerCells and _headerTags stay index-aligned: entry i of each describes the same header
    /// cell.
    /// </summary>
    private readonly List<FrameworkElement> _headerCells = new();
    private readonly List<string> _headerTags = new();
    /// <summary>
    /// Substrings matched case-insensitively against the cell tags to collapse those cells during
    /// measuring phases.
    /// </summary>
    private readonly List<string> _headerHidden = new();
    private readonly AdvanceClock _advance;
    private readonly SessionClock _clock;
    private readonly ToggleStrip _toggles;
    private readonly ScrollViewer _contentHost;
    private bool _largeText;
    private bool _lightAppearance;

    private static CopyBook C => CopyBook.Shared;
    private static SpecLoader Spec => SpecLoader.Shared;

    public AppShell(
        AssessmentSession session, ScreenContext ctx, FrameworkElement themeRoot,
        Grid backdropLayer, Border headerHost, Border sidebarHost,
        ScrollViewer contentHost, Border footerHost, Grid hudLayer)
    {
        _session = session;
        _ctx = ctx;
        _themeRoot = themeRoot;
        _headerHost = headerHost;
        _contentHost = contentHost;
        _advance = new AdvanceClock(session);
        // Seeded with the status word of the phase at construction time.
        _clock = new SessionClock(C.StatusWord(session.Phase));
        _toggles = new ToggleStrip(applyLargeText: large =>
        {
            _largeText = large;
            Refresh();
        }, applyAppearance: light =>
        {
            _lightAppearance = light;
            DesignTokens.Shared.SetAppearance(light);
            Refresh();
        });
        backdropLayer.Children.Add(_backdrop.Control);
        sidebarHost.Child = _sidebar.Control;
        // The overlay takes no pointer input, so the HUD never blocks the content beneath it.
        hudLayer.IsHitTestVisible = false;
        hudLayer.Children.Add(_hud.Control);
        // The header is built once here; later refreshes only update the text and visibility of
        // these cells.
        BuildHeader();
        BuildFooter(footerHost);
    }

    private int DisplaySubjectCount => Spec.System.ExamineeSubjectCount;

    private void BuildHeader()
    {
        var header = Spec.Screens.RootElement.GetProperty("shell").GetProperty("header");
        // Null entries become empty strings, so every cell keeps its position.
        var elements = header.GetProperty("elements").EnumerateArray()
            .Select(e => e.GetString() ?? "").ToList();
        // Empty entries are dropped because an empty substring would match every tag and hide
        // every cell.
        _headerHidden.AddRange(header.GetProperty("measuringHidden").EnumerateArray()
            .Select(e => e.GetString() ?? "").Where(s => s.Length > 0));
        var panel = Ds.HStack(spacing: Ds.Space("s3"));
        for (var i = 0; i < elements.Count; i++)
        {
            // Cell 0 is always the emblem image, sized from its own tag; the others are text, with
            // cell 1 styled as the title.
            FrameworkElement cell = i == 0
                ? Ds.AssetImage("shell.header.emblem", EmblemFile(),
                    size: HeaderEmblemSize(elements.Count > 0 ? elements[0] : ""))
                : Ds.Text($"shell.header.{i}", HeaderText(i),
                    i == 1 ? "title3" : "caption", i == 1 ? "Ink" : "Ink3");
            cell.Tag = elements[i];
            Ds.Id(cell, $"shell.header.{i}");
            _headerCells.Add(cell);
            _headerTags.Add(elements[i]);
            panel.Children.Add(cell);
        }
        // The clock is not in _headerCells, so UpdateHeader never hides it.
        panel.Children.Add(_clock.Control);
        _headerHost.Child = panel;
    }

    private void BuildFooter(Border footerHost)
    {
        var footer = Ds.HStack(spacing: Ds.Space("s4"));
        footer.Children.Add(Ds.Caption("shell.footer", C.Footer, "Ink3"));
        footer.Children.Add(_toggles.Control);
        footerHost.Child = footer;
    }

    private string HeaderText(int index)
    {
        // The meta labels are positional: label 0 for the candidate, 1 for progress and 2 for the
        // current subject.
        var labels = C.L("shell.meta");
        return index switch
        {
            1 => C.Brand,
            2 => C.VersionBadge,
            3 => Pair(labels, 0, _session.Candidate.Id),
            4 => Pair(labels, 1, $"{_session.Outcomes.Count} / {DisplaySubjectCount}"),
            5 => Pair(labels, 2, _session.Current?.Id ?? ""),
            6 => $"{C.StatusLabel} {C.StatusWord(_session.Phase)}",
            _ => "",
        };
    }

    /// <summary>
    /// A missing label still yields a leading space; with one label, index 2 gives a space followed
    /// by the value.
    /// </summary>
    private static string Pair(IReadOnlyList<string> labels, int index, string value) =>
        (index < labels.Count ? labels[index] : "") + " " + value;

    private static double HeaderEmblemSize(string tag)
    {
        // A tag containing "28pt" gives 28 and "1.5 pt" gives 1.5; with no match the minimum hit
        // size is used. Invariant culture keeps the decimal point independent of locale.
        var m = Regex.Match(tag, @"(\d+(?:\.\d+)?)\s*pt");
        return m.Success && double.TryParse(m.Groups[1].Value,
            System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out var v)
            ? v
            : DesignTokens.Shared.MinHit;
    }

    private static string EmblemFile()
    {
        foreach (var img in Spec.Assets.RootElement.GetProperty("images").EnumerateArray())
        {
            var usage = img.GetProperty("usage").GetString() ?? "";
            // Returns the first header image the resource locator has, or an empty string if none
            // is found.
            if (!usage.StartsWith("header", StringComparison.OrdinalIgnoreCase)) continue;
            var file = img.GetProperty("file").GetString() ?? "";
            if (Resources.ResourceLocator.HasImage(file)) return file;
        }
        return "";
    }

    /// <summary>Brings the whole shell in line with the session's current state.</summary>
    public void Refresh()
    {
        var phase = _session.Phase;
        // This flag gates the sidebar, toggles, HUD and header hiding below, each combined with
        // its own design token.
        var measuring = phase.IsMeasuring();
        var tokens = DesignTokens.Shared;

        _backdrop.Apply(phase);
        _sidebar.SetVisible(!measuring || !tokens.MeasuringSidebarHidden);
        _toggles.SetLocked(measuring && tokens.MeasuringPreferenceLocked);
        _hud.SetProgress(_session.Outcomes.Count, DisplaySubjectCount);
        _hud.SetMeasuring(measuring && tokens.MeasuringHudDataHidden);
        _clock.Update(C.StatusWord(phase));
        UpdateHeader(measuring);

        // The sidebar highlight is not updated while measuring.
        if (!measuring)
        {
            _sidebar.Highlight(_session.Current?.Id, _session.Outcomes);
        }

        // The content is rebuilt on every refresh, and text scaling must follow because it walks
        // the newly built tree.
        _contentHost.Content = _router.Build(phase, _ctx);
        ApplyTextScale();
        _themeRoot.RequestedTheme = _lightAppearance ? ElementTheme.Light : ElementTheme.Dark;

        _advance.Sync(phase);
    }

    private void UpdateHeader(bool measuring)
    {
        for (var i = 0; i < _headerCells.Count; i++)
        {
            // Only text cells get new text; the emblem image keeps its content but can still be
            // collapsed.
            if (_headerCells[i] is TextBlock tb)
            {
                tb.Text = HeaderText(i);
            }

            // For example, a hidden entry "candidate" matches a tag "Candidate ID" regardless of
            // case.
            var hide = measuring && _headerHidden.Any(h => _headerTags[i].Contains(h, StringComparison.OrdinalIgnoreCase));
            _headerCells[i].Visibility = hide ? Visibility.Collapsed : Visibility.Visible;
        }
    }

    private void ApplyTextScale()
    {
        // The scale factor is applied to the tree the router just returned, so it runs once per
        // rebuild.
        if (!_largeText || _contentHost.Content is not FrameworkElement fe) return;
        var scale = DesignTokens.Shared.LargeTextScale;
        Walk(fe, element =>
        {
            // TextBlock is not a Control, so it is checked separately; the else-if scales each
            // element only once.
            if (element is TextBlock tb) tb.FontSize *= scale;
            else if (element is Control c) c.FontSize *= scale;
        });
    }

    /// <summary>
    /// Depth-first walk that visits descendants only, never the node passed in.
    /// </summary>
    private static void Walk(DependencyObject node, Action<FrameworkElement> visit)
    {
        var count = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(node);
        for (var i = 0; i < count; i++)
        {
            var child = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(node, i);
            if (child is FrameworkElement fe) visit(fe);
            Walk(child, visit);
        }
    }

    public string Diagnostics()
    {
        var (backdrop, keyArt, veil) = _backdrop.Snapshot();
        // Key art and veil values are formatted to two decimals.
        return _router.Audit() + $"; measuringTimer={_advance.IsRunning}; backdrop={backdrop}; " +
               $"keyArt={keyArt:0.00}; veil={veil:0.00}; displaySubjects={DisplaySubjectCount}";
    }

    /// <summary>Builds every registered view once, so an audit can read their element
    /// instrumentation without interacting with each one.</summary>
    public string AuditAllScreens()
    {
        // Each view is built only for its audit side effect; the results are discarded and the
        // content host is left unchanged.
        foreach (var phase in _router.OrderedPhases)
        {
            _router.Build(phase, _ctx);
        }
        // Joins the last audit of each phase in the spec's phase order.
        return string.Join(" | ", _router.OrderedPhases.Select(ScreenViewBase.LastAudit));
    }
}
