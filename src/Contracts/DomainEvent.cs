/*
 * Domain event records stamp OccurredAt with DateTime.UtcNow when constructed and each reports a
 * fixed DomainEventName. DomainEventBus is a lazily created process-wide instance. Subscribe
 * stores a handler under a fresh Guid token, Emit appends to an in-memory journal and then calls a
 * snapshot of the handlers, and Journal hands out a copy. The file also maps spec strings to
 * score-direction and trial-kind enums, falling back to a default on unknown input.
 */
using System.Collections.Concurrent;

namespace VeltaRex.Contracts;

/// <summary>
/// 领域事件母类。所有流程/生命周期节点都走它。
/// 订阅者是扩展点;事件都"规约过",壳不持有任何判定逻辑。
/// </summary>
public abstract record DomainEvent(DateTime OccurredAt)
{
    public abstract DomainEventName Name { get; }
}

/// <summary>一次测试开始。</summary>
public sealed record AssessmentStarted(CandidateRef Candidate) : DomainEvent(DateTime.UtcNow)
{
    public override DomainEventName Name => DomainEventName.AssessmentStarted;
}

/// <summary>一个任务以某种终态结束。</summary>
public sealed record SubjectCompleted(string SubjectId, SubjectOutcome Outcome) : DomainEvent(DateTime.UtcNow)
{
    public override DomainEventName Name => DomainEventName.SubjectCompleted;
}

/// <summary>整次测试完成,带计算好的 Scorecard。</summary>
public sealed record AssessmentCompleted(Scorecard Card) : DomainEvent(DateTime.UtcNow)
{
    public override DomainEventName Name => DomainEventName.AssessmentCompleted;
}

/// <summary>合规需求: 结项擦除请求。</summary>
public sealed record DataErasureRequested(string CandidateId) : DomainEvent(DateTime.UtcNow)
{
    public override DomainEventName Name => DomainEventName.DataErasureRequested;
}

/// <summary>事件总线。纯领域层,无平台依赖;订阅返回注销用的 token。</summary>
public sealed class DomainEventBus
{
    public static DomainEventBus Shared => Lazy.Value;
    /// <summary>
    /// Lazy's default mode builds exactly one bus even if several threads touch Shared first at the
    /// same moment.
    /// </summary>
    static readonly Lazy<DomainEventBus> Lazy = new(() => new DomainEventBus());

    readonly object _gate = new();
    readonly Dictionary<Guid, Action<DomainEvent>> _handlers = new();
    /// <summary>
    /// Keeps every emitted event for the life of the process; no method in the bus removes entries.
    /// </summary>
    readonly List<DomainEvent> _journal = new();

    DomainEventBus() { }

    public Guid Subscribe(Action<DomainEvent> handler)
    {
        var id = Guid.NewGuid();
        lock (_gate) _handlers[id] = handler;
        return id;
    }

    public void Unsubscribe(Guid id)
    {
        // Removing an unknown or already-removed token does nothing.
        lock (_gate) _handlers.Remove(id);
    }

    public void Emit(DomainEvent e)
    {
        Action<DomainEvent>[] snapshot;
        lock (_gate)
        {
            // The event is journaled before any handler runs, so a handler reading Journal already
            // sees it. If a handler throws, the remaining handlers in the snapshot are skipped and
            // the exception reaches Emit's caller, but the journal entry stays.
            _journal.Add(e);
            // Copying under the lock means subscriptions added or removed during dispatch only
            // affect later emits.
            snapshot = _handlers.Values.ToArray();
        }
        // 锁外调用: 避免持锁调用订阅者导致的死锁
        foreach (var h in snapshot) h(e);
    }

    public IReadOnlyList<DomainEvent> Journal { get { lock (_gate) return _journal.ToArray(); } }
}

/// <summary>
/// 基线方向在契约里不是裸字符串: system.json 校验通过后只有这两个合法取值,上层按类型分派,
/// 不再各自比较/硬编码 "higherIsBetter"/"≥"/"<"。
/// </summary>
public enum ScoreDirection { LowerIsBetter, HigherIsBetter }

public static class DirectionX
{
    /// <summary>
    /// Only "higherIsBetter", in any letter case, gives HigherIsBetter; every other value,
    /// including null or a typo, becomes LowerIsBetter.
    /// </summary>
    public static ScoreDirection Parse(string spec) =>
        string.Equals(spec, "higherIsBetter", StringComparison.OrdinalIgnoreCase)
            ? ScoreDirection.HigherIsBetter
            : ScoreDirection.LowerIsBetter;

    /// <summary>写回 JSON 文本用,保留 spec 原拼写。</summary>
    public static string Spec(this ScoreDirection d) =>
        d == ScoreDirection.HigherIsBetter ? "higherIsBetter" : "lowerIsBetter";

    /// <summary>"value ≥ high" 的 ≥ 那个符号。</summary>
    public static string Symbol(this ScoreDirection d) =>
        d == ScoreDirection.HigherIsBetter ? "≥" : "≤";

    /// <summary>"fail if value > low" 的 > 那个符号。</summary>
    public static string FailSymbol(this ScoreDirection d) =>
        d == ScoreDirection.HigherIsBetter ? "<" : ">";
}

/// <summary>
/// 试次 kind 是 system.json verification.protocol 里密封的字符串枚举:契约只映射已知取值,未知按 grid 兜底。
/// derived 是纯计算,不给 UI:IsInteractive 为假。
/// </summary>
public enum TrialKind
{
    Grid, Reaction, Tracking, DotSelect, AudioPan, Sequence,
    Board, Pattern, Rotation, Rhythm, Bimanual,
    DualTask, Interference, Sat, Derived,
}

public static class TrialKindX
{
    /// <summary>
    /// Matching is case-sensitive, so "Derived" or "GRID" fall to Grid. Derived comes only from the
    /// exact string "derived".
    /// </summary>
    public static TrialKind Parse(string kind) => kind switch
    {
        "grid" => TrialKind.Grid, "reaction" => TrialKind.Reaction, "tracking" => TrialKind.Tracking,
        "dotSelect" => TrialKind.DotSelect, "audioPan" => TrialKind.AudioPan, "sequence" => TrialKind.Sequence,
        "board" => TrialKind.Board, "pattern" => TrialKind.Pattern, "rotation" => TrialKind.Rotation,
        "rhythm" => TrialKind.Rhythm, "bimanual" => TrialKind.Bimanual,
        "dualTask" => TrialKind.DualTask, "interference" => TrialKind.Interference, "sat" => TrialKind.Sat,
        "derived" => TrialKind.Derived,
        _ => TrialKind.Grid,
    };

    /// <summary>derived 是纯计算,不给 UI;其余都是交互域。</summary>
    public static bool IsInteractive(this TrialKind k) => k != TrialKind.Derived;
}
