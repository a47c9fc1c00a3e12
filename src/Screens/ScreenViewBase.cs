/*
 * Provides the shared build cycle and helpers for screen views. Build stores the context, clears
 * the page's registered ids and lets the subclass compose its control tree. It then checks the ids
 * registered through Reg against the spec via ScreenElementAudit and records the result per phase
 * in a static table that every view shares. The helpers wrap design-system controls so that each
 * one is registered under its spec element id. The spec readers look up the current phase's
 * elements, screen definition and shell settings from SpecLoader.Shared.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using VeltaRex.Contracts;
using VeltaRex.DesignSystem;
using VeltaRex.Resources;
using VeltaRex.Shell;
using System.Text.Json;

namespace VeltaRex.Screens;

/// <summary>
/// 页面视图的公共基类：只建数据侧（不建 XAML）。
///
/// 每个派生类对应一个 kicker.* 页面 id，在 Compose() 里用自有控件树建出该页，
/// 通过 <see cref="Reg{T}"/> 把"spec 元素 id → 实际构建的控件"登记在 _registered，
/// 再以 ScreenElementAudit.Verify 校验 spec 声明的元素 id 与实际构件 id。
///
/// 行为接线：派生类的状态来自 Ctx.Session；动作一律落到 Ctx.Session 方法上
/// （AssessmentSession.Next / .Redo 等）。
/// </summary>
public abstract class ScreenViewBase
{
    protected static CopyBook C => CopyBook.Shared;

    // 静态契约已物化到 SpecLoader.Shared；视图只读元素与文案，绝不重新解析 spec .json。
    protected static SpecLoader Spec => SpecLoader.Shared;

    /// <summary>
    /// 某页最近一次的元素断言结果；该页尚未构建时返回 NOT_BUILT。
    /// </summary>
    public static string LastAudit(Phase phase) =>
        Audits.TryGetValue(phase, out var r) ? r : $"phase={phase.Spec()}; NOT_BUILT";

    /// <summary>
    /// Keyed by phase and shared by all view instances; a later build of the same phase overwrites
    /// the earlier result.
    /// </summary>
    private static readonly Dictionary<Phase, string> Audits = new();

    /// <summary>本页已登记的元素 id（Reg 写入）。</summary>
    private readonly HashSet<string> _registered = new(StringComparer.Ordinal);

    /// <summary>本页最近一次构建的元素断言结果。</summary>
    public string Audit { get; private set; } = "";

    /// <summary>
    /// 构建本页页面容器，登记元素 id 后做校验。
    /// </summary>
    public FrameworkElement Build(ScreenContext ctx)
    {
        // Ctx must be set before Compose, because S and every session action read it. Clearing the
        // set keeps ids from a previous build of the same instance out of this audit.
        Ctx = ctx;
        _registered.Clear();
        var content = Compose();
        Audits[Phase] = Audit = ScreenElementAudit.Verify(Phase, _registered);
        return content;
    }

    protected abstract Phase Phase { get; }

    /// <summary>构建本页内容区。</summary>
    protected abstract FrameworkElement Compose();

    /// <summary>可变会话状态；视图持有引用，只调 Next / Redo 等方法，绝不维护副本。</summary>
    protected AssessmentSession S => Ctx.Session;

    /// <summary>注入上下文（Build 开始时设置）。</summary>
    protected ScreenContext Ctx = null!;

    /// <summary>
    /// 被试数量（system.examinee_subject_count）。
    /// </summary>
    protected int DisplaySubjectCount => Spec.System.ExamineeSubjectCount;

    // --- 构建片：注册 + 元素化 helper（spec 元素 id 为 key，控件由 Ds.Id 注入）---

    /// <summary>
    /// 把控件以元素 id 标记并登记。
    /// </summary>
    protected T Reg<T>(T element, string id) where T : FrameworkElement
    {
        Ds.Id(element, id);
        // A HashSet, so registering the same id twice is recorded once.
        _registered.Add(id);
        return element;
    }

    protected DsButton Btn(string id, string text, Action onClick, bool primary = false, double minWidth = 0)
    {
        var d = primary ? DsButton.Primary(id, text, onClick, minWidth)
                        : new DsButton(id, text, onClick, minWidth: minWidth);
        Reg(d.Control, id); // DsButton 记录持 Button
        return d;
    }

    protected TextBlock Kicker(string id, string text) =>
        Reg(Ds.Kicker(id, text), id);

    protected TextBlock Title(string id, string text, string token = "title1") =>
        Reg(Ds.Text(id, text, token, "Ink"), id);

    protected TextBlock Body(string id, string text, string token = "body") =>
        Reg(Ds.Text(id, text, token, "Ink2"), id);

    protected TextBlock Caption(string id, string text, string colorKey = "Ink3") =>
        Reg(Ds.Caption(id, text, colorKey), id);

    protected Border Meta(string id, string label, string value) =>
        Reg(Ds.MetaCard(id, label, value), id);

    protected Border Note(string id, string text) =>
        Reg(Ds.NoteBox(id, text), id);

    protected Border Banner(string id, string text, bool accent = false) =>
        Reg(Ds.HonestBanner(id, text, accent), id);

    /// <summary>纵向栈（间距 s3）。</summary>
    protected StackPanel V(params UIElement[] children)
    {
        var s = Ds.VStack(Ds.Space("s3"));
        foreach (var c in children) s.Children.Add(c);
        return s;
    }

    protected StackPanel H(params UIElement[] children)
    {
        var s = Ds.HStack(Ds.Space("s2"));
        foreach (var c in children) s.Children.Add(c);
        return s;
    }

    /// <summary>面板 + 柔描边。</summary>
    protected Border Card(UIElement child)
    {
        var b = Ds.Panel(8, "Panel", "LineSoft");
        b.Child = child;
        return b;
    }

    protected static string Pair(string label, string value) => $"{label} {value}";

    /// <summary>
    /// An out-of-range index gives an empty string instead of throwing.
    /// </summary>
    protected static string At(IReadOnlyList<string> list, int index) =>
        index >= 0 && index < list.Count ? list[index] : "";

    /// <summary>给当前页元素解析其素材文件名（spec element.asset，可用 | 分隔多个槽名）；
    /// 按槽名补全 <c>.png</c>，返回第一个存在的图片；无素材返回 ""。</summary>
    protected string AssetForElement(string elementId)
    {
        // Example: asset "hero|hero_alt.png" tries hero.png, then hero_alt.png, and returns the
        // first that exists in the images folder. An element with the id but no asset key ends the
        // search with an empty string. If none of its files exist, the loop goes on to any later
        // element with the same id.
        foreach (var e in Spec.Elements(Phase))
            if (e.GetProperty("id").GetString() == elementId)
            {
                if (!e.TryGetProperty("asset", out var a)) return "";
                foreach (var slotName in (a.GetString() ?? "").Split('|'))
                {
                    var file = slotName.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? slotName : $"{slotName}.png";
                    if (ResourceLocator.HasImage(file))
                        return file;
                }
            }
        return "";
    }

    /// <summary>读当前页元素的数值字段（如 size/gap/margin/pad），缺省回 <paramref name="fallback"/>。
    /// 本方法不缓存，每次按当前 spec 读出。</summary>
    protected double SpecNumber(string elementId, string key, double fallback)
    {
        // The first element with this id and a JSON number under the key wins; a string such as
        // "12" is not a number and gives the fallback.
        foreach (var e in Spec.Elements(Phase))
            if (e.GetProperty("id").GetString() == elementId &&
                e.TryGetProperty(key, out var p) && p.ValueKind == JsonValueKind.Number)
                return p.GetDouble();
        return fallback;
    }

    /// <summary>壳体内容区玻璃密度（页面 spec 的 shell/contentGlass）。无此键回 1.0（不透明）。</summary>
    protected double GlassOpacity(string key)
    {
        // Only a missing or non-numeric key falls back to 1.0; a screens spec without shell or
        // contentGlass makes GetProperty throw.
        var shell = Spec.Screens.RootElement.GetProperty("shell");
        var cg = shell.GetProperty("contentGlass");
        return cg.TryGetProperty(key, out var o) && o.ValueKind == JsonValueKind.Number
            ? o.GetDouble()
            : 1.0;
    }

    /// <summary>页面 def.states 声明的状态名列表。</summary>
    protected IReadOnlyList<string> DeclaredStates()
    {
        var def = Spec.ScreenDef(Phase);
        // Each entry is read with GetString, so a JSON null entry becomes an empty string; a
        // screen without states gives an empty list.
        return def.TryGetProperty("states", out var st)
            ? st.EnumerateArray().Select(s => s.GetString() ?? "").ToArray()
            : Array.Empty<string>();
    }
}
