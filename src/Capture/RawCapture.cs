/*
 * Keeps one process-wide capture session in memory and turns assessment events and subject results
 * into records through CaptureWriter. Activate has to run before events reach it. A start event
 * opens a run by writing its meta file and a runStart line. A completed event writes a runEnd line
 * carrying the scorecard hash and rewrites the meta. Callers store a component snapshot with
 * SetComponents before calling Append for that subject, which consumes it, and
 * AppendDerivedSummaries adds summaries for subjects computed from that source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VeltaRex.Contracts;
using VeltaRex.Subjects;

namespace VeltaRex.Capture
{
    // Owns the run lifecycle: subscribes to the domain event bus, mints a RunID and a sequence seed at assessment
    // start, then appends each subject's trial rows and summary. Summaries of derived subjects carry no trial rows of
    // their own and are appended after their source subject's.
    public sealed class RawCapture
    {
        /// <summary>
        /// Created on first access to Shared; Lazy's default mode makes that creation thread-safe.
        /// </summary>
        static readonly Lazy<RawCapture> Lazy = new Lazy<RawCapture>(() => new RawCapture());
        public static RawCapture Shared => Lazy.Value;

        readonly CaptureWriter _writer;
        public string ArchiveRoot => _writer.ArchiveRoot;
        RunMeta _meta;
        /// <summary>
        /// Bus subscription token; it is non-null once Activate has subscribed, which makes repeat
        /// calls do nothing.
        /// </summary>
        Guid? _token;
        /// <summary>
        /// Component snapshots keyed by subject id, waiting for that subject's Append; a second
        /// SetComponents for the same id replaces the first.
        /// </summary>
        readonly Dictionary<string, CaptureComponents> _components = new Dictionary<string, CaptureComponents>();
        public string CurrentRunId => _meta?.RunId;
        /// <summary>
        /// In-memory log of lifecycle steps; Reset does not clear it.
        /// </summary>
        readonly List<string> _diagnostics = new List<string>();
        public IReadOnlyList<string> Diagnostics => _diagnostics;

        RawCapture()
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // The archive lives in a VeltaRex subfolder of the user's local application data
            // folder.
            _writer = new CaptureWriter(Path.Combine(appData, "VeltaRex"));
            _diagnostics.Add("RawCapture.init root=" + _writer.ArchiveRoot);
        }

        public void Activate()
        {
            if (_token != null) return;
            _token = DomainEventBus.Shared.Subscribe(OnEvent);
        }

        void OnEvent(DomainEvent e)
        {
            switch (e)
            {
                case AssessmentStarted started:
                    // A second start event begins a new run without writing an end row for the
                    // current one.
                    Begin(started.Candidate.Id);
                    break;
                case AssessmentCompleted completed:
                    Finish(completed.Card);
                    break;
                case DataErasureRequested:
                    Reset();
                    break;
            }
        }

        public void SetComponents(string subjectId, CaptureComponents snap) => _components[subjectId] = snap;

        void Begin(string candidateId)
        {
            var sys = SpecLoader.Shared.System;
            DateTime now = DateTime.Now;
            // The id is R-, the local date as yyMMdd, the time as HHmmss and a random number from
            // 1000 to 9999, since Next excludes its upper bound.
            string runId = $"R-{now:yyMMdd-HHmmss}-{Random.Shared.Next(1000, 10000)}";
            // The seed lies in 1 to int.MaxValue - 1, so it is never 0.
            int seed = Random.Shared.Next(1, int.MaxValue);
            _meta = new RunMeta
            {
                RunId = runId, CandidateId = candidateId, StartedAt = now.ToString("o"),
                AppVersion = sys.AppVersion, CutVersion = sys.CutVersion, SequenceSeed = seed,
            };
            // Drops snapshots left from an earlier run so they cannot attach to this run's
            // subjects.
            _components.Clear();
            // Meta is written before the runStart line, so RunIds lists the run as soon as it
            // starts.
            _writer.WriteMeta(_meta);
            _writer.AppendLine(new RunBoundaryRow
            {
                Kind = "runStart", RunId = runId, CandidateId = candidateId, RecordedAt = now.ToString("o"),
                SequenceSeed = seed, AppVersion = sys.AppVersion, CutVersion = sys.CutVersion,
            }, runId);
            _diagnostics.Add($"runStart {runId} candidate={candidateId}");
        }

        void EnsureRun(string candidateId)
        {
            // Lets Append open a run on its own when no start event arrived, using the first
            // trial's candidate id.
            if (_meta != null) return;
            Begin(candidateId);
        }

        public void Append(IReadOnlyList<TaskResult> trials, SubjectOutcome outcome)
        {
            // With no trials, nothing is written, no run is opened and any stored snapshot stays
            // in place.
            if (trials.Count == 0) return;
            EnsureRun(trials[0].CandidateId);
            RunMeta meta = _meta ?? throw new InvalidOperationException("run meta not established");
            CaptureComponents snap = _components.TryGetValue(outcome.SubjectId, out var c) ? c : new CaptureComponents();
            // A snapshot naming a source subject marks this subject as derived, which suppresses
            // its trial rows.
            bool derivedSource = !string.IsNullOrEmpty(snap.SourceSubjectId);

            // Trial rows carry a null metric; the subject's value goes only on the summary row.
            var rows = derivedSource ? new List<TrialRow>()
                : trials.Select(t => new TrialRow
                {
                    RunId = meta.RunId, CandidateId = t.CandidateId, SubjectId = t.SubjectId, Domain = t.Domain,
                    Round = t.Round, TrialIndex = t.TrialIndex, StimulusOnsetUptime = t.StimulusOnsetUptime,
                    ResponseUptime = t.ResponseUptime, RtMs = t.RtMs, Correct = t.Correct, Metric = null,
                    MetricUnit = t.MetricUnit, InvalidReason = t.InvalidReason, FrameDrop = t.FrameDrop,
                    RecordedAt = t.RecordedAt.ToString("o"), CaptureState = Verified(t) ? "verified" : "unverified",
                    SequenceSeed = meta.SequenceSeed, AppVersion = meta.AppVersion, CutVersion = meta.CutVersion,
                    Kind = "trial",
                }).ToList();
            if (rows.Count > 0) _writer.AppendTrials(rows, meta.RunId);

            // The summary counts every trial passed in, even when no trial rows were written. For
            // example, 12 trials for a derived subject give trialCount 12 but add 0 to the meta
            // trial count. The candidate id comes from the run, not the trials.
            _writer.AppendLine(new SubjectSummaryRow
            {
                RunId = meta.RunId, CandidateId = meta.CandidateId, SubjectId = outcome.SubjectId, Domain = trials[0].Domain,
                Metric = outcome.Raw, MetricUnit = outcome.Unit, TrialCount = trials.Count,
                ValidityUsable = outcome.Validity.Usable, RecordedAt = DateTime.UtcNow.ToString("o"),
                Components = snap,
            }, meta.RunId);
            meta.SubjectCount += 1;
            meta.TrialCount += rows.Count;
            // Rewriting meta after each subject keeps the counts on disk current even if no end
            // event follows.
            _writer.WriteMeta(meta);
            // Consuming the snapshot keeps it from attaching to a later Append for the same
            // subject.
            _components.Remove(outcome.SubjectId);
            _diagnostics.Add($"subjectSummary {outcome.SubjectId} derived={derivedSource} trialRows={rows.Count}");
        }

        public void AppendDerivedSummaries(string sourceSubjectId, IReadOnlyList<TaskResult> trials, SubjectOutcome source)
        {
            // Without an open run or with no trials, no summaries are written and no run is
            // started.
            if (_meta == null || trials.Count == 0) return;
            var meta = _meta;
            foreach (var d in SubjectCatalog.Shared.Derived)
            {
                // Only derived subjects whose catalog source matches the given subject get a
                // summary; when none match, the meta is still rewritten unchanged.
                if (SubjectCatalog.Shared.SourceOf(d) != sourceSubjectId) continue;
                // Setting the source on the snapshot identifies the summary as derived.
                var snap = new CaptureComponents { SourceSubjectId = sourceSubjectId };
                _writer.AppendLine(new SubjectSummaryRow
                {
                    RunId = meta.RunId, CandidateId = meta.CandidateId, SubjectId = d.Id, Domain = d.Domain,
                    Metric = null, MetricUnit = d.Unit, TrialCount = trials.Count,
                    ValidityUsable = source.Validity.Usable, RecordedAt = DateTime.UtcNow.ToString("o"),
                    Components = snap,
                }, meta.RunId);
                // Adds to the subject count only; TrialCount is untouched because no trial rows
                // are written.
                meta.SubjectCount += 1;
                _diagnostics.Add($"subjectSummary {d.Id} derived=true trialRows=0 source={sourceSubjectId}");
            }
            _writer.WriteMeta(meta);
        }

        /// <summary>
        /// A trial is verified only when both uptimes are above zero and correctness was recorded;
        /// an onset of 0 or a null Correct yields unverified.
        /// </summary>
        static bool Verified(TaskResult t) => t.StimulusOnsetUptime > 0 && t.ResponseUptime > 0 && t.Correct != null;

        void Finish(Scorecard card)
        {
            // Without an open run, a completion event writes nothing.
            if (_meta == null) return;
            // The hash reflects scorecard.json as it exists when the completion event arrives, or
            // null if the file is absent.
            string sha = _writer.ScorecardSha256();
            _writer.AppendLine(new RunBoundaryRow
            {
                Kind = "runEnd", RunId = _meta.RunId, CandidateId = _meta.CandidateId, RecordedAt = DateTime.UtcNow.ToString("o"),
                SequenceSeed = _meta.SequenceSeed, AppVersion = _meta.AppVersion, CutVersion = _meta.CutVersion, ScorecardSha256 = sha,
            }, _meta.RunId);
            _meta.EndedAt = DateTime.UtcNow.ToString("o");
            _meta.ScorecardSha256 = sha;
            // The meta stays in memory after this, so later Append calls still add to this run
            // until a new start or erasure event.
            _writer.WriteMeta(_meta);
            _diagnostics.Add($"runEnd {_meta.RunId} sha256={sha ?? "null"}");
        }

        void Reset()
        {
            // Only in-memory state is dropped; the next Append or start event opens a new run.
            _meta = null;
            _components.Clear();
        }

        public int StoredFileCount() => _writer.StoredFileCount();
        public IReadOnlyList<string> RunIds() => _writer.RunIds();
    }
}
