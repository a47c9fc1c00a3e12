using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using VeltaRex.Contracts;
using VeltaRex.DesignSystem;
using VeltaRex.Resources;

namespace VeltaRex.Cinematic;

/// <summary>
/// The stage behind the shell: the key art the assets spec names for the stage, under a veil.
/// Both opacities come from the design tokens and drop while measuring.
/// </summary>
public sealed class StageBackdrop
{
    private static DesignTokens T => DesignTokens.Shared;
    private readonly string _file = StageFile();
    private readonly Image _art = new() { Stretch = Stretch.UniformToFill };
    private readonly Border _veil = new();
    private double _keyArt;
    private double _veilOpacity;

    public StageBackdrop()
    {
        // Absent art leaves the image without a source.
        _art.Source = ResourceLocator.Image(_file);
        var root = new Grid { IsHitTestVisible = false };
        root.Children.Add(_art);
        root.Children.Add(_veil);
        Control = root.Id("shell.backdrop");
    }

    public FrameworkElement Control { get; }

    public void Apply(Phase phase)
    {
        var measuring = phase.IsMeasuring();
        _art.Opacity = _keyArt = T.KeyArtOpacity(measuring);
        _veil.Opacity = _veilOpacity = T.VeilOpacity(measuring);
        // Re-read on every phase so an appearance switch repaints the veil.
        _veil.Background = T.Brush("Bg");
    }

    /// <summary>The key art's file name and the two opacities last applied.</summary>
    public (string Backdrop, double KeyArt, double Veil) Snapshot() => (_file, _keyArt, _veilOpacity);

    private static string StageFile()
    {
        foreach (var img in SpecLoader.Shared.Assets.RootElement.GetProperty("images").EnumerateArray())
        {
            if ((img.GetProperty("usage").GetString() ?? "").StartsWith("stage", StringComparison.OrdinalIgnoreCase))
                return img.GetProperty("file").GetString() ?? "";
        }
        return "";
    }
}
