/*
 * Reads UI design tokens from the loaded design specification and turns them into colors, brushes,
 * sizes, durations and flags. One shared instance keeps the spec's JSON root and its dark and
 * light palettes. Most getters look up their value again in that JSON on each call. A single
 * appearance flag decides which palette the color lookups use, so callers set it before building
 * brushes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using VeltaRex.Contracts;
using Windows.UI;

namespace VeltaRex.DesignSystem;

/// <summary>Tokens UI lus depuis la spécification de design (palettes, grille, rayons, typographie,
/// mouvement, accessibilité).</summary>
public sealed class DesignTokens
{
    /// <summary>
    /// Created on first access through Lazy, whose default mode runs the constructor once even when
    /// several threads ask at the same time.
    /// </summary>
    public static DesignTokens Shared => Lazy.Value;
    private static readonly Lazy<DesignTokens> Lazy = new(() => new DesignTokens());
    private readonly JsonElement _root;
    private JsonElement _dark;
    private JsonElement _light;

    private DesignTokens()
    {
        // Only the root and the two palettes are captured here. Any missing property makes
        // GetProperty throw, both here and in the getters below.
        _root = SpecLoader.Shared.Design.RootElement;
        _dark = _root.GetProperty("palettes").GetProperty("dark");
        _light = _root.GetProperty("palettes").GetProperty("light");
    }

    // Thème de référence = sombre (§4.3). Ce flag choisit la palette claire ou sombre.
    public bool IsLightAppearance { get; private set; }

    /// <summary>
    /// Only the flag changes. Brushes made earlier keep their old color, so callers must fetch them
    /// again to follow the new palette.
    /// </summary>
    public void SetAppearance(bool light) => IsLightAppearance = light;

    private JsonElement Palette => IsLightAppearance ? _light : _dark;

    public Color Color(string key)
    {
        // Token keys are PascalCase and palette names are camelCase, so "Panel" becomes "panel".
        // An empty key fails on key[0].
        string name = char.ToLowerInvariant(key[0]) + key[1..];
        if (name == "hudInk")
        {
            // "HudInk" has no plain entry and always reads "hudInkDark", in the light palette as
            // well.
            name = "hudInkDark";
        }
        JsonElement e = Palette.GetProperty(name);
        string hex = e.GetString() ?? "#000000";
        // This value is a word rather than a hex string, so a fixed opaque color is returned
        // without parsing.
        if (hex.StartsWith("near-black", StringComparison.OrdinalIgnoreCase))
        {
            return Windows.UI.Color.FromArgb(255, 5, 9, 14);
        }
        // "#1A2B3C" becomes "1A2B3C" and then "FF1A2B3C", which is fully opaque. Eight digits are
        // read as AARRGGBB. Shorter strings make Substring throw.
        string h = hex.TrimStart('#');
        if (h.Length == 6)
        {
            h = "FF" + h;
        }
        return Windows.UI.Color.FromArgb(
            byte.Parse(h.Substring(0, 2), NumberStyles.HexNumber),
            byte.Parse(h.Substring(2, 2), NumberStyles.HexNumber),
            byte.Parse(h.Substring(4, 2), NumberStyles.HexNumber),
            byte.Parse(h.Substring(6, 2), NumberStyles.HexNumber));
    }

    /// <summary>
    /// Each call builds a new brush from the palette that is current at that moment.
    /// </summary>
    public Brush Brush(string key) => new SolidColorBrush(Color(key));

    /// <summary>Couleur sensible au thème du contrôle : la clé de couleur est mappée sur une clé de
    /// pinceau déclarée dans les dictionnaires de thème de l'application (Light/Dark). À défaut,
    /// retombe sur le pinceau de la palette courante.</summary>
    public Brush XamlBrush(string key, ElementTheme theme)
    {
        // Any theme other than Light, including Default, reads the Dark dictionary.
        string tag = theme == ElementTheme.Light ? "Light" : "Dark";
        // "ok" maps to "Brush.Ok".
        string brushKey = "Brush." + char.ToUpperInvariant(key[0]) + key[1..];
        // If there is no current Application, no theme dictionary, or no Brush under that key, the
        // method falls back to the palette brush.
        if (Application.Current?.Resources is { } root && root.ThemeDictionaries.TryGetValue(tag, out object? d) && d is ResourceDictionary red)
        {
            if (red.TryGetValue(brushKey, out object? v) && v is Brush b)
            {
                return b;
            }
        }
        return Brush(key);
    }

    /// <summary>
    /// Scans typeScale in order and uses the first entry whose name matches. An unknown name gives
    /// 14, unlike Space and Radius, which throw.
    /// </summary>
    public double FontSize(string name)
    {
        foreach (JsonElement t in RootArray("typeScale"))
        {
            if (t.GetProperty("name").GetString() == name) return t.GetProperty("size").GetDouble();
        }
        return 14;
    }
    public string FontWeight(string name)
    {
        foreach (JsonElement t in RootArray("typeScale"))
        {
            if (t.GetProperty("name").GetString() == name) return t.GetProperty("weight").GetString() ?? "regular";
        }
        return "regular";
    }
    public double LineHeight(string name)
    {
        foreach (JsonElement t in RootArray("typeScale"))
        {
            if (t.GetProperty("name").GetString() == name) return t.GetProperty("lineHeight").GetDouble();
        }
        return 21;
    }
    public double Space(string key) => _root.GetProperty("grid").GetProperty("space").GetProperty(key).GetDouble();
    public double Radius(string key) => _root.GetProperty("radius").GetProperty(key).GetDouble();

    public double MinHit => _root.GetProperty("a11y").GetProperty("minHit").GetDouble();
    public double LargeTextScale => _root.GetProperty("a11y").GetProperty("largeTextScale").GetDouble();
    public string DefaultAppearance => _root.GetProperty("a11y").GetProperty("defaultAppearance").GetString() ?? "dark";

    public double MicroMs => _root.GetProperty("motion").GetProperty("microMs").GetDouble();
    public double TransitionMs => _root.GetProperty("motion").GetProperty("transitionMs").GetDouble();
    public IReadOnlyList<string> ControlStates => StringArray("controlStates");
    public IReadOnlyList<string> PageStates => StringArray("pageStates");

    /// <summary>
    /// The enum member's name is used as the property name under gradeTone. A null value gives
    /// "ink3", which Color still resolves because it lowercases the first letter anyway.
    /// </summary>
    public string GradeColorKey(GradeBand band) => _root.GetProperty("gradeTone").GetProperty(band.ToString()).GetString() ?? "ink3";

    /// <summary>Pinceau de tonalité d'une bande, résolu via la palette courante des tokens.</summary>
    public Brush GradeBrush(GradeBand band) => Brush(GradeColorKey(band));

    public double KeyArtOpacity(bool measuring)
    {
        JsonElement c = _root.GetProperty("cinematic");
        JsonElement m = measuring ? c.GetProperty("measuring") : c.GetProperty("nonMeasuring");
        // While measuring, the dark opacity is always used, whatever the appearance. Otherwise the
        // key follows IsLightAppearance.
        string key = measuring ? "keyArtOpacity-dark" : (IsLightAppearance ? "keyArtOpacity-light" : "keyArtOpacity-dark");
        return m.GetProperty(key).GetDouble();
    }

    public double VeilOpacity(bool measuring)
    {
        JsonElement c = _root.GetProperty("cinematic");
        // Veil opacity ignores the appearance. Measuring reads veil-dark and non-measuring reads
        // veil-light.
        return measuring ? c.GetProperty("measuring").GetProperty("veil-dark").GetDouble() : c.GetProperty("nonMeasuring").GetProperty("veil-light").GetDouble();
    }

    public bool MeasuringSidebarHidden => SpecLoader.Shared.System.MeasurementMode.SidebarHidden;
    public bool MeasuringHudDataHidden => SpecLoader.Shared.System.MeasurementMode.HudDataBlockHidden;
    /// <summary>
    /// These flags are exact, case-sensitive string comparisons against the measurement-mode
    /// settings.
    /// </summary>
    public bool MeasuringPreferenceLocked => SpecLoader.Shared.System.MeasurementMode.PreferenceToggle == "locked";
    public bool MeasuringZeroAnimation => SpecLoader.Shared.System.MeasurementMode.Animation == "none";
    public bool MeasuringNoExtraTimer => SpecLoader.Shared.System.MeasurementMode.ExtraTimer == "none";

    private JsonElement.ArrayEnumerator RootArray(string name) => _root.GetProperty(name).EnumerateArray();
    private IReadOnlyList<string> StringArray(string name)
    {
        List<string> list = new();
        // Null entries become empty strings. Each call returns a new list.
        foreach (JsonElement e in RootArray(name)) list.Add(e.GetString() ?? "");
        return list;
    }
}
