/*
 * Loads the static JSON contracts once per process and hands them out through one lazily built
 * instance. The private constructor parses every file eagerly, so the first touch of Shared reads
 * them all and any parse or missing-key error surfaces there. Later members only walk the already
 * parsed documents. The system spec gets a typed view, while the other files stay raw documents
 * queried by path.
 */
using System.Text.Json;
using VeltaRex.Resources;

namespace VeltaRex.Contracts;

/// <summary>
/// 静态契约的唯一入口：每个 spec 文件经 ResourceLocator 只读一次，之后全程共用。
/// </summary>
public sealed class SpecLoader
{
    /// <summary>
    /// Lazy&lt;T&gt; in its default thread-safe mode runs the constructor at most once, even when
    /// several threads first ask for Shared at the same time.
    /// </summary>
    private static readonly Lazy<SpecLoader> Lazy = new(() => new SpecLoader());
    public static SpecLoader Shared => Lazy.Value;

    private SpecLoader()
    {
        System = new SystemSpec(Read("system-spec.json").RootElement);
        CopyRoot = Read("copy-zh.json").RootElement;
        Screens = Read("screens.json");
        Design = Read("design.json");
        Feedback = Read("feedback.json");
        Assets = Read("assets.json");
        RetestContract = JsonDocument.Parse(ResourceLocator.ReadContract("retest-contract.json"));
    }

    private static JsonDocument Read(string name) => JsonDocument.Parse(ResourceLocator.ReadSpec(name));

    public SystemSpec System { get; }
    /// <summary>copy-zh.json 的根（CopyBook.Shared 读它）。</summary>
    public JsonElement CopyRoot { get; }
    public JsonDocument Screens { get; }
    public JsonDocument Design { get; }
    public JsonDocument Feedback { get; }
    public JsonDocument Assets { get; }
    public JsonDocument RetestContract { get; }

    /// <summary>素材清单自己的声音列表，与 feedback.json 的提示音分开读。</summary>
    public JsonElement FeedbackAssets => Assets.RootElement.GetProperty("sounds");

    /// <summary>screens.json 里该阶段的页面定义（elements / states）。</summary>
    public JsonElement ScreenDef(Phase phase) => Screens.RootElement.GetProperty("screens").GetProperty(phase.Spec());

    public IEnumerable<JsonElement> Elements(Phase phase) => ScreenDef(phase).GetProperty("elements").EnumerateArray();

    /// <summary>
    /// A JSON null id becomes an empty string, but an element with no id key at all throws.
    /// </summary>
    public IEnumerable<string> ElementIds(Phase phase) => Elements(phase).Select(e => e.GetProperty("id").GetString() ?? "");

    /// <summary>领域代码的显示名；未知代码原样返回。</summary>
    public string DomainLabel(string code) => System.Domains.FirstOrDefault(d => d.Code == code)?.Label ?? code;
}
