/*
 * Builds the shell's non-interactive overlay, laid out in one Grid. It holds a row of tick marks
 * sized to the subject catalog, a 240-unit vertical progress rail at the left, a data block at the
 * right and four corner marks. The constructor creates every element once. SetProgress then
 * recolours ticks and sets the rail fill height, SetMeasuring toggles the data block, and Control
 * hands the root to the host.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using VeltaRex.Contracts;

namespace VeltaRex.DesignSystem;

/// The shell's HUD: one tick per subject, lit as results come in, plus a
/// progress rail and a data block.
public sealed class SelectionHud
{
    private readonly Grid _root;
    private readonly StackPanel _ticks;
    private readonly Border _dataBlock;
    private readonly Rectangle _progressFill;
    private readonly Rectangle _progressTrack;
    private const double TickBandY = 64;
    private const double CornerLen = 26;
    private static DesignTokens T => DesignTokens.Shared;

    public SelectionHud()
    {
        // With hit testing off, the overlay does not take pointer input from whatever lies beneath
        // it.
        _root = new Grid { IsHitTestVisible = false };
        _ticks = Ds.HStack(2);
        // The tick count is fixed here from the catalog size, and later calls only recolour these
        // ticks.
        int n = SpecLoader.Shared.System.SubjectCatalog.Count;
        for (int i = 0; i < n; i++)
        {
            var mark = new Border { Width = 18, Height = 4, Background = T.Brush("LineSoft"), CornerRadius = new CornerRadius(T.Radius("none")) };
            Ds.Id(mark, "hud.tick." + i);
            _ticks.Children.Add(mark);
        }
        var row = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 2,
            Margin = new Thickness(24, TickBandY, 24, 0),
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Stretch,
        };
        row.Children.Add(_ticks);
        _root.Children.Add(row);

        _progressTrack = new Rectangle { Width = 2, Fill = T.Brush("LineSoft") };
        _progressFill = new Rectangle { Width = 2, Fill = T.Brush("Brand") };
        // The track and fill share one grid cell. Because the fill is bottom-aligned and starts at
        // height 0, raising its height grows it upward from the bottom.
        var rail = new Grid { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Stretch, Margin = new Thickness(4, 0, 0, 0), Height = 240 };
        _progressTrack.Height = 240;
        _progressFill.Height = 0;
        _progressFill.VerticalAlignment = VerticalAlignment.Bottom;
        rail.Children.Add(_progressTrack);
        rail.Children.Add(_progressFill);
        _root.Children.Add(rail);

        var dataStack = Ds.VStack(4);
        // Uses the second ShellMeta entry as the block's label.
        dataStack.Children.Add(Ds.Caption("hud.dataLabel", CopyBook.Shared.ShellMeta[1], "HudInk"));
        _dataBlock = new Border
        {
            Background = T.Brush("Panel"),
            BorderBrush = T.Brush("Line"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(T.Radius("small")),
            Padding = new Thickness(T.Space("s2")),
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Stretch,
            Child = dataStack,
        };
        Ds.Id(_dataBlock, "hud.dataBlock");
        _root.Children.Add(_dataBlock);

        AddCorners();
        Ds.Id(_root, "shell.hud");
    }

    private void AddCorners()
    {
        var corners = new Grid();
        // The index picks the corner: even i is left and odd i is right, while i below 2 is top.
        // So 0 is top-left, 1 top-right, 2 bottom-left and 3 bottom-right.
        for (int i = 0; i < 4; i++)
        {
            // The tall 1.5-wide stroke and the flat one together draw an L in each corner.
            var tall = new Rectangle { Width = 1.5, Height = CornerLen, Fill = T.Brush("BrandLine") };
            var flat = new Rectangle { Height = 1.5, Width = CornerLen, Fill = T.Brush("BrandLine") };
            var g = new Grid
            {
                HorizontalAlignment = i % 2 == 0 ? HorizontalAlignment.Left : HorizontalAlignment.Right,
                VerticalAlignment = i < 2 ? VerticalAlignment.Top : VerticalAlignment.Bottom,
                Margin = new Thickness(10),
            };
            g.Children.Add(tall);
            g.Children.Add(flat);
            Ds.Id(g, "hud.corner." + i);
            corners.Children.Add(g);
        }
        _root.Children.Add(corners);
    }

    public FrameworkElement Control => _root;

    public void SetProgress(int completed, int total)
    {
        // Ticks with index below completed turn Brand and the rest LineSoft. For example, 3 of 10
        // lights ticks 0–2 and sets the fill to 240 × 3 / 10 = 72.
        for (int i = 0; i < _ticks.Children.Count; i++)
        {
            if (_ticks.Children[i] is Border b)
                b.Background = T.Brush(i < completed ? "Brand" : "LineSoft");
        }
        // With a total of zero or less, the fill height is left as it was.
        if (total > 0) _progressFill.Height = 240.0 * completed / total;
    }

    public void SetMeasuring(bool measuring)
    {
        // The data block collapses while measuring and reappears otherwise.
        _dataBlock.Visibility = measuring ? Visibility.Collapsed : Visibility.Visible;
    }
}
