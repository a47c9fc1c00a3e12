/*
 * Builds a scrollable grade sheet. It shows a header of all grade band ranks, then one line per
 * grade sheet row with the subject id, name and each condition, then the grade statement banner.
 * Being static, it reads the shared copy and spec directly and tags the scroll viewer with the
 * given view name.
 */
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using VeltaRex.Contracts;
using VeltaRex.DesignSystem;
using VeltaRex.Grading;

namespace VeltaRex.Screens;

public static class GradeSheetView
{
    public static FrameworkElement Build(string viewName)
    {
        var copy = CopyBook.Shared;
        var system = SpecLoader.Shared.System;

        var stack = Ds.VStack(Ds.Space("s2"));
        // Ranks are joined with three spaces, so bands A, B and C read "A   B   C".
        var ranks = string.Join("   ", system.GradeBands.Select(b => b.Rank));
        stack.Children.Add(Ds.Caption("gradeSheet.header", ranks, "Ink3"));
        foreach (var row in GradeBandRule.BuildGradeSheet())
        {
            var line = Ds.HStack(Ds.Space("s2"));
            line.Children.Add(Ds.Caption($"gradeSheet.{row.SubjectId}.id", row.SubjectId, "Ink"));
            line.Children.Add(Ds.Caption($"gradeSheet.{row.SubjectId}.name", row.Name, "Ink2"));
            for (var c = 0; c < row.Conditions.Length; c += 1)
            {
                // Condition captions get ids such as "gradeSheet.A3.b0" and "gradeSheet.A3.b1",
                // which stay unique within a subject.
                line.Children.Add(Ds.Caption($"gradeSheet.{row.SubjectId}.b{c}", row.Conditions[c], "Ink"));
            }
            stack.Children.Add(line);
        }
        stack.Children.Add(Ds.HonestBanner("gradeSheet.honest", copy.GradeStatement, accent: false));
        // Height is capped at 520, with scroll bars in either direction shown only when content
        // overflows.
        var scroll = new ScrollViewer
        {
            Content = stack,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            MaxHeight = 520
        };
        return Ds.Id(scroll, viewName);
    }
}
