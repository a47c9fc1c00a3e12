/*
 * Resolves read-only resource files (spec JSON, images, sounds and contracts) under one root
 * directory and reads them. The root is chosen once, on first access to Root, as the first of four
 * candidate directories that contain spec/system-spec.json, and every path helper builds on it.
 * Missing files yield an empty string, null, false or zero instead of an exception.
 */
using Microsoft.UI.Xaml.Media.Imaging;

namespace VeltaRex.Resources;

/// <summary>
/// 只读资源定位（spec、图片、声音）。资源根为含 <c>spec/system-spec.json</c> 的首个候选目录。
/// </summary>
public static class ResourceLocator
{
    private static string? _root;

    /// <summary>资源根：真实落盘位置（缺省为 AppContext.BaseDirectory 下 Resources）。</summary>
    public static string Root
    {
        get
        {
            // The result is cached for the process, including the fallback, so a spec file that
            // appears later is not picked up.
            if (_root != null) return _root;
            foreach (var c in new[]
            {
                Path.Combine(AppContext.BaseDirectory, "Resources"),
                Path.Combine(AppContext.BaseDirectory, "VeltaRex", "Resources"),
                // 从当前工作目录运行时的兜底命中点
                Path.Combine(Directory.GetCurrentDirectory(), "Resources"),
                Path.Combine(Directory.GetCurrentDirectory(), "VeltaRex", "Resources"),
            })
                if (File.Exists(Path.Combine(c, "spec", "system-spec.json"))) { _root = c; break; }
            // When no candidate holds the spec file, the root falls back to
            // BaseDirectory/Resources even though that directory lacks the file.
            _root ??= Path.Combine(AppContext.BaseDirectory, "Resources");
            return _root;
        }
    }

    public static string SpecPath(string name) => Path.Combine(Root, "spec", name);

    public static string ImagePath(string name) => Path.Combine(Root, "images", name);

    public static string SoundPath(string name) => Path.Combine(Root, "sounds", name);

    public static string ContractPath(string name) => Path.Combine(Root, name);

    public static string ReadSpec(string name) => File.Exists(SpecPath(name)) ? File.ReadAllText(SpecPath(name)) : "";

    public static string ReadContract(string name) =>
        File.Exists(ContractPath(name)) ? File.ReadAllText(ContractPath(name)) : "";

    /// <summary>按名取 BitmapImage；缺失返回 null。</summary>
    public static BitmapImage? Image(string name) =>
        File.Exists(ImagePath(name)) ? new BitmapImage(new Uri(ImagePath(name), UriKind.Absolute)) : null;

    public static bool HasImage(string name) => File.Exists(ImagePath(name));
    public static bool HasSound(string name) => File.Exists(SoundPath(name));

    /// <summary>
    /// Counts only the files directly in the subfolder, not those in nested folders; a missing
    /// subfolder gives 0.
    /// </summary>
    public static int CountFiles(string subdir) =>
        Directory.Exists(Path.Combine(Root, subdir)) ? Directory.GetFiles(Path.Combine(Root, subdir)).Length : 0;
}
