/*
 * Builds a fixed-width, scrollable side panel that lists every catalog subject under a header for
 * its domain. The constructor creates all cells once and keeps them in a map by subject id.
 * Highlight then recolors those cells from the current subject and the recorded outcomes, and
 * scrolls toward the current subject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using VeltaRex.Contracts;

namespace VeltaRex.DesignSystem;

/// <summary>Barre latérale des domaines : les sujets du catalogue, groupés par domaine dans l'ordre
/// des domaines de la spécification.</summary>
public sealed class DomainSidebar
{
    /// <summary>
    /// This outer Border is the element callers place in the layout.
    /// </summary>
    public FrameworkElement Control => _root;
    private readonly ScrollViewer _scroll = new() { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
    private readonly StackPanel _list = Ds.VStack(4);
    private readonly Border _root;
    private readonly Dictionary<string, Border> _cells = new();

    public DomainSidebar()
    {
        SystemSpec sys = SpecLoader.Shared.System;
        TextBlock title = Ds.Text("sidebar.title", CopyBook.Shared.SidebarTitle, "title3", "Ink");
        TextBlock groupHead = Ds.Caption("sidebar.groupBy", CopyBook.Shared.SidebarGroupBy, "Ink3");
        StackPanel content = Ds.VStack(Ds.Space("s2"));
        content.Children.Add(title);
        content.Children.Add(groupHead);
        content.Children.Add(_list);

        // Groups follow the position of their code in the spec's domain list. A code that is not
        // in that list gets index -1 and sorts first. OrderBy is stable, so ties keep catalog
        // order.
        foreach (IGrouping<string, SubjectSpec> g in sys.SubjectCatalog.GroupBy(s => s.Domain).OrderBy(g => Array.IndexOf(sys.Domains.Select(d => d.Code).ToArray(), g.Key)))
        {
            // Domain headers sit in the same panel as the cells, which affects the scroll estimate
            // in Highlight.
            _list.Children.Add(Ds.Caption("sidebar.domain." + g.Key, g.Key + " · " + SpecLoader.Shared.DomainLabel(g.Key), "Brand"));
            foreach (SubjectSpec s in g)
            {
                // MinHeight keeps each cell at least the minimum hit size from the tokens.
                var cell = new Border
                {
                    Background = T.Brush("Panel"),
                    BorderBrush = T.Brush("LineSoft"),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(T.Radius("small")),
                    Padding = new Thickness(T.Space("s2")),
                    MinHeight = T.MinHit,
                };
                StackPanel row = Ds.HStack(Ds.Space("s2"));
                row.Children.Add(Ds.Caption("sidebar.id." + s.Id, s.Id, "Brand"));
                row.Children.Add(Ds.Caption("sidebar.name." + s.Id, s.Name, "Ink2"));
                cell.Child = row;
                Ds.Id(cell, "sidebar.subject." + s.Id);
                // A repeated id overwrites the map entry. Both cells are still shown, but only the
                // last one is ever highlighted.
                _cells[s.Id] = cell;
                _list.Children.Add(cell);
            }
        }

        _scroll.Content = content;
        // The width is fixed, and only the right edge draws a border, separating the sidebar from
        // the content.
        _root = new Border
        {
            Width = 236,
            Background = T.Brush("Panel"),
            BorderBrush = T.Brush("LineSoft"),
            BorderThickness = new Thickness(0, 0, 1, 0),
            Padding = new Thickness(T.Space("s3")),
            Child = _scroll,
        };
        Ds.Id(_root, "shell.sidebar");
    }

    private static DesignTokens T => DesignTokens.Shared;

    /// <summary>
    /// Collapsed also removes the sidebar from layout, so the width it used is freed.
    /// </summary>
    public void SetVisible(bool visible) => _root.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>Met en évidence le sujet courant et les sujets déjà traités (couleur d'état, §9.11).</summary>
    public void Highlight(string? currentId, IReadOnlyDictionary<string, SubjectOutcome> outcomes)
    {
        foreach (KeyValuePair<string, Border> kv in _cells)
        {
            string id = kv.Key;
            Border cell = kv.Value;
            bool current = id == currentId;
            // Any recorded outcome counts as done, whatever its value.
            bool done = outcomes.ContainsKey(id);
            cell.Background = T.Brush(current ? "BrandSoft" : "Panel");
            cell.BorderBrush = T.Brush(current ? "BrandLine" : "LineSoft");
            // The name caption is the row's second child. Its color changes only when that child
            // is a TextBlock.
            if (cell.Child is StackPanel row && row.Children.Count > 1 && row.Children[1] is TextBlock tb)
            {
                tb.Foreground = T.Brush(done ? "Ok" : "Ink2");
            }
        }
        if (currentId is not null && _cells.TryGetValue(currentId, out Border? cur))
        {
            // This index counts the domain headers too, because they are children of the same
            // panel.
            int idx = _list.Children.IndexOf(cur);
            if (idx >= 0)
            {
                // Each child is estimated at 28 pixels, so index 5 scrolls to 140. The jump is
                // immediate because animation is disabled.
                _scroll.ChangeView(null, Math.Max(0, idx * 28), null, true);
            }
        }
    }
}
