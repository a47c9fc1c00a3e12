/*
 * Derives the retest-pairing state from archived capture runs and the retest contract held by
 * SpecLoader.Shared, and exposes the contract's state descriptions and honesty line. A single
 * lazily created instance reads the contract once in its constructor, while Current re-runs the
 * evaluation on every read. Each evaluation lists run ids, loads each run's metadata and applies
 * the pairing and threshold limits. Nothing here writes to the archive.
 */
using VeltaRex.Capture;
using VeltaRex.Contracts;
using System.Text.Json;

namespace VeltaRex.RetestCompare;

/// <summary>
/// 重测配对状态的**延迟单例**门面 <see cref="RetestStatus.Shared"/>：调用方直接读
/// <c>RetestStatus.Shared.Current / Description()</c> / <c>Honesty()</c>。
/// </summary>
public sealed class RetestStatus
{
    /// <summary>延迟单例句柄。</summary>
    public static RetestStatus Shared => Lazy.Value;

    /// <summary>
    /// Lazy's default thread-safe mode caches a constructor exception, so if the contract lacks
    /// states, every later Shared access rethrows it.
    /// </summary>
    private static readonly Lazy<RetestStatus> Lazy = new(() => new RetestStatus());

    private readonly Dictionary<string, string> _stateDescriptions;
    private readonly JsonDocument _contract;

    /// <summary>当前状态（NO_DATA / NO_VALID_PAIR / INSUFFICIENT_SAMPLE / OK）。</summary>
    public RetestState Current => Evaluate();

    /// <summary>状态的说明文本（重测契约 states[<paramref name="s"/>]）。缺失则为空，绝不回填猜测文本。</summary>
    public string Description(RetestState s) =>
        _stateDescriptions.TryGetValue(s.ToString(), out var d) ? d : "";

    /// <summary>诚实性行（重测契约 honesty）。</summary>
    public string Honesty() =>
        _contract.RootElement.GetProperty("honesty").GetString() ?? "";

    private RetestStatus()
    {
        _contract = SpecLoader.Shared.RetestContract;
        _stateDescriptions = new Dictionary<string, string>();
        foreach (var sp in _contract.RootElement.GetProperty("states").EnumerateObject())
            _stateDescriptions[sp.Name] = sp.Value.GetString() ?? "";
    }

    /// <summary>确定性判定状态（只读落盘元数据，不写档）：
    /// NO_DATA 归档为空 · NO_VALID_PAIR 不同运行少于 2 个或超过 maxRunsPerCandidate / 元数据不可读 /
    /// ended_at 为空 / 版本不可比 / 候选不是同一人 ·
    /// INSUFFICIENT_SAMPLE 候选数低于 minCandidatesForIcc · OK 全部满足。</summary>
    private RetestState Evaluate()
    {
        var ids = RawCapture.Shared.RunIds();
        if (ids.Count == 0) return RetestState.NO_DATA;                  // 从未做过测评

        // Duplicate ids are collapsed first. With maxRunsPerCandidate 5, ids [a, b, a] give 2
        // distinct runs and pass this check, while [a, a] give 1 and fail.
        var distinct = ids.Distinct(StringComparer.Ordinal).ToList();
        var max = _contract.RootElement.GetProperty("pairing").GetProperty("maxRunsPerCandidate").GetInt32();
        if (distinct.Count < 2 || distinct.Count > max)
            return RetestState.NO_VALID_PAIR;                            // 归档不足 2 次 / 超出上限

        // Runs whose metadata read throws or returns null are dropped, so two archived runs with
        // one unreadable still fall below two.
        var metas = distinct.Select(ReadMeta).Where(m => m != null).Cast<RunMeta>().ToList();
        if (metas.Count < 2 || metas.Any(m => string.IsNullOrEmpty(m.EndedAt)))
            return RetestState.NO_VALID_PAIR;                            // 元数据不可得 / ended_at 为空
        // The first readable run is the reference; since both checks are equalities, matching it
        // means all runs match each other.
        var first = metas[0];
        if (!metas.All(m => Comparable(m, first)) || !metas.All(m => m.CandidateId == first.CandidateId))
            return RetestState.NO_VALID_PAIR;                            // 版本不可比 / 非同人

        var minIcc = _contract.RootElement.GetProperty("thresholds")
                              .GetProperty("minCandidatesForIcc").GetInt32();
        return metas.Select(m => m.CandidateId).Distinct(StringComparer.Ordinal).Count() < minIcc
            ? RetestState.INSUFFICIENT_SAMPLE                            // 候选数低于门槛
            : RetestState.OK;                                            // 条件满足
    }

    private static RunMeta? ReadMeta(string runId)
    {
        try { return new CaptureWriter(RawCapture.Shared.ArchiveRoot).ReadMeta(runId); }
        catch { return null; }                                           // 元数据不可读 = 不可比
    }

    // 两份运行元数据是否可比（应用版本与常模版本一致）
    internal static bool Comparable(RunMeta a, RunMeta b) => a.AppVersion == b.AppVersion && a.CutVersion == b.CutVersion;
}
