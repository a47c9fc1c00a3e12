/*
 * Turns one subject's task into rounds. Callers mark each stimulus onset, record each answer and
 * advance rounds. Every answer appends a TaskResult row, updates the CaptureComponents tallies and
 * notifies the shared FeedbackController. BuildOutcome reduces the recorded software reaction
 * times to one score: the mean for most subjects, and for A2 the median of searches of at least
 * 150 ms. It then judges validity against the planned trial count.
 */
using System.Globalization;
using VeltaRex.Capture;
using VeltaRex.Contracts;
using VeltaRex.Feedback;

namespace VeltaRex.Tasks;

/// <summary>
/// 把一条受试者任务变成标准的一轮一轮。
/// 按开始呈现 → 作答 → 下一轮呈现 的节拍推进；每一次作答留一行成绩
/// （成绩取到 0.1 ms）。轮数永远由规约给出，这里不另设轮数。
/// </summary>
public sealed class TrialEngine
{
    readonly SubjectSpec _spec;
    readonly string _candidateId;
    readonly Random _rng;
    int _round;
    int _trialIndex;
    long _onsetTick;
    readonly List<TaskResult> _results = new();
    readonly CaptureComponents _components = new();

    public TrialEngine(SubjectSpec spec, string candidateId, int seed)
    {
        _spec = spec;
        _candidateId = candidateId;
        _rng = new Random(seed);
    }

    /// <summary>轮数：来自规约（默认 1），不另设。</summary>
    public int Rounds => _spec.IntParam("rounds", 1);

    /// <summary>每轮应有的试次数（分母）。</summary>
    public int TrialsPerRound => Math.Max(1, _spec.IntParam("trials", 1));

    /// <summary>
    /// One-based; this is the Round written to each result.
    /// </summary>
    public int CurrentRound => _round + 1;

    public bool IsDerived => _spec.Derived;

    /// <summary>这一项的操作说明：取题型定义里的 interaction，没有则为空。</summary>
    public string Hint => HintFor(_spec.TrialKind);

    /// <summary>
    /// The first trial kind with a matching Kind wins; no match or a null Interaction gives an
    /// empty string.
    /// </summary>
    public static string HintFor(string specKind) =>
        SpecLoader.Shared.System.TrialKinds
            .FirstOrDefault(k => k.Kind == specKind)?.Interaction ?? "";

    // —— 节拍 ——

    /// <summary>一次呈现开始（刺激上屏）。</summary>
    public void StimulusOnset()
    {
        _onsetTick = Environment.TickCount64;
    }

    /// <summary>记录一次作答。轮内反应时优先取调用方给的软件反应时，
    /// 没有时取刺激上屏到此刻的间隔。</summary>
    public void Record(bool correct, double? softwareRtMs = null)
    {
        long ms = Environment.TickCount64 - _onsetTick;
        _components.TrialRTs.Add(softwareRtMs);
        if (correct) _components.Correct++; else _components.Wrong++;
        _components.TotalTrials++;
        _results.Add(new TaskResult
        {
            CandidateId = _candidateId,
            SubjectId = _spec.Id,
            Domain = _spec.Domain,
            Round = CurrentRound,
            TrialIndex = _trialIndex++,
            StimulusOnsetUptime = 0,
            ResponseUptime = 0,
            RtMs = softwareRtMs,
            Correct = correct,
            MetricUnit = _spec.Unit,
            InvalidReason = "",
            FrameDrop = false,
            CaptureState = CaptureState.Unverified,
        });
        // Each answer adds one single-value list, so RoundRTs.Count is the number of Record calls.
        // Unlike TrialRTs, a missing software time falls back here to the interval since
        // StimulusOnset.
        _components.RoundRTs.Add(new List<double> { softwareRtMs ?? ms });
        FeedbackController.Shared.OnTrial(correct);
    }

    public void NextRound()
    {
        _round++;
        _trialIndex = 0;
    }

    /// <summary>已排序序列的中位数。</summary>
    static double Median(List<double> sorted)
    {
        int n = sorted.Count;
        // Needs a sorted, non-empty list: 3 items give sorted[1], and 4 items give (sorted[1] +
        // sorted[2]) / 2.
        return n % 2 == 1 ? sorted[n / 2] : (sorted[n / 2 - 1] + sorted[n / 2]) / 2.0;
    }

    public IReadOnlyList<TaskResult> Results => _results;
    public CaptureComponents Components => _components;

    public void MarkDerived(string sourceSubjectId)
    {
        _components.SourceSubjectId = sourceSubjectId;
    }

    public SubjectOutcome BuildOutcome()
    {
        // Counts every recorded answer, with or without a software time; only A2 replaces it.
        int valid = _components.RoundRTs.Count;
        // The planned count is the rounds (at least 1) times the trials per round, the same count
        // RunningView waits for before it ends the subject.
        int planned = Math.Max(1, Rounds) * TrialsPerRound;

        // 成绩取带软件反应时的试次，主口径是算术平均（保留 0.1 ms）
        var rts = _components.TrialRTs.Where(x => x.HasValue).Select(x => x.Value).ToList();
        // With no software times at all, the score stays null.
        double? avg = rts.Count > 0 ? Math.Round(rts.Average(), 1) : null;
        if (_spec.Id == "A2")
        {
            // A2：主指标是有效搜索的中位数；短于 150 ms 的作答不计入有效
            var keep = rts.Where(x => x >= 150).OrderBy(x => x).ToList();
            valid = keep.Count;
            // A2 plans at least 8 searches whatever the trials per round: 3 rounds give 8, and 10
            // rounds give 10.
            planned = Math.Max(8, Rounds);
            avg = keep.Count > 0 ? Math.Round(Median(keep), 1) : null;
        }
        // 有效性：A2 要求至少 6 次有效搜索；其余按规约的有效性规则判定
        ValidityVerdict validity = _spec.Id == "A2"
            ? new ValidityVerdict { Usable = valid >= 6, ValidRounds = valid,
                TotalRounds = planned, Reasons = valid >= 6 ? new() : [ "too_few_valid_searches" ] }
            : ValidityVerdict.From(valid, planned, SpecLoader.Shared.System.ValidityRule);
        var copy = CopyBook.Shared;
        // Display formats the rounded score with one decimal in invariant culture, for example
        // 312.5 followed by the unit, or shows the first verdict text when there is no score. In
        // Derived the keys are renumbered over the kept trials, so t2 is the third trial that had
        // a software time, not necessarily TrialIndex 2.
        return new SubjectOutcome
        {
            SubjectId = _spec.Id,
            Raw = avg,
            Unit = _spec.Unit,
            Display = avg.HasValue ? $"{avg.Value.ToString("0.0", CultureInfo.InvariantCulture)} {_spec.Unit}" : copy.Verdicts[0],
            Detail = _spec.Formula + " · " + copy.ValidityOk(valid, planned) + " · " + copy.T("result.noBand"),
            Validity = validity,
            Note = validity.Usable ? copy.ValidityOk(valid, planned) : copy.T("result.validityBad"),
            // 逐试次一行（t0…tN-1），只含带软件反应时的试次
            Derived = rts
                .Select((rt, i) => new KeyValuePair<string, double>("t" + i, rt))
                .ToDictionary(k => k.Key, k => k.Value),
        };
    }
}
