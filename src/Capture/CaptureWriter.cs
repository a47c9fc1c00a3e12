/*
 * Defines the JSON record shapes of a capture archive and the writer that stores them under one
 * archive root. Trial, subject-summary and run-boundary records are serialized one per line and
 * appended to a per-run trials-<runId>.jsonl file, where their kind field tells them apart.
 * RunMeta is rewritten whole to run-<runId>.json on each save. The writer also stores
 * scorecard.json at the archive root and hashes it with SHA-256. It writes HTML reports into a
 * reports folder and lists runs by scanning for meta files, so a run appears in RunIds once its
 * meta has been written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VeltaRex.Capture
{
    /// <summary>
    /// One line of the trials file per trial; MetricUnit has no default, so it serializes as null
    /// unless set.
    /// </summary>
    public sealed class TrialRow
    {
        [JsonPropertyName("kind")] public string Kind { get; set; } = "trial";
        [JsonPropertyName("runId")] public string RunId { get; set; } = "";
        [JsonPropertyName("candidateId")] public string CandidateId { get; set; } = "";
        [JsonPropertyName("subjectId")] public string SubjectId { get; set; } = "";
        [JsonPropertyName("domain")] public string Domain { get; set; } = "";
        [JsonPropertyName("round")] public int Round { get; set; }
        [JsonPropertyName("trialIndex")] public int TrialIndex { get; set; }
        [JsonPropertyName("stimulusOnsetUptime")] public double StimulusOnsetUptime { get; set; }
        [JsonPropertyName("responseUptime")] public double ResponseUptime { get; set; }
        /// <summary>
        /// Nullable fields are written as JSON null rather than left out, because the serializer
        /// options never ignore values.
        /// </summary>
        [JsonPropertyName("rtMs")] public double? RtMs { get; set; }
        [JsonPropertyName("correct")] public bool? Correct { get; set; }
        [JsonPropertyName("metric")] public double? Metric { get; set; }
        [JsonPropertyName("metricUnit")] public string MetricUnit { get; set; }
        [JsonPropertyName("invalidReason")] public string InvalidReason { get; set; } = "";
        [JsonPropertyName("frameDrop")] public bool FrameDrop { get; set; }
        [JsonPropertyName("recordedAt")] public string RecordedAt { get; set; } = "";
        /// <summary>
        /// Holds the text verified or unverified rather than the CaptureState enum, so it
        /// serializes as that string.
        /// </summary>
        [JsonPropertyName("captureState")] public string CaptureState { get; set; } = "unverified";
        [JsonPropertyName("sequenceSeed")] public int SequenceSeed { get; set; }
        [JsonPropertyName("appVersion")] public string AppVersion { get; set; } = "";
        [JsonPropertyName("cutVersion")] public string CutVersion { get; set; } = "";
    }

    /// <summary>
    /// Per-subject record appended after that subject's trial rows; trialCount can exceed the trial
    /// rows actually written when the subject is derived.
    /// </summary>
    public sealed class SubjectSummaryRow
    {
        [JsonPropertyName("kind")] public string Kind { get; set; } = "subjectSummary";
        [JsonPropertyName("runId")] public string RunId { get; set; } = "";
        [JsonPropertyName("candidateId")] public string CandidateId { get; set; } = "";
        [JsonPropertyName("subjectId")] public string SubjectId { get; set; } = "";
        [JsonPropertyName("domain")] public string Domain { get; set; } = "";
        [JsonPropertyName("metric")] public double? Metric { get; set; }
        [JsonPropertyName("metricUnit")] public string MetricUnit { get; set; } = "";
        [JsonPropertyName("trialCount")] public int TrialCount { get; set; }
        [JsonPropertyName("validityUsable")] public bool ValidityUsable { get; set; }
        [JsonPropertyName("recordedAt")] public string RecordedAt { get; set; } = "";
        /// <summary>
        /// Snapshot of per-subject capture details; an empty instance is written when none was
        /// supplied.
        /// </summary>
        [JsonPropertyName("components")] public CaptureComponents Components { get; set; } = new CaptureComponents();
    }

    /// <summary>
    /// Marks the start or end of a run in the trials file; Kind defaults to runStart and is set to
    /// runEnd for closing rows.
    /// </summary>
    public sealed class RunBoundaryRow
    {
        [JsonPropertyName("kind")] public string Kind { get; set; } = "runStart";
        [JsonPropertyName("runId")] public string RunId { get; set; } = "";
        [JsonPropertyName("candidateId")] public string CandidateId { get; set; } = "";
        [JsonPropertyName("recordedAt")] public string RecordedAt { get; set; } = "";
        [JsonPropertyName("sequenceSeed")] public int SequenceSeed { get; set; }
        [JsonPropertyName("appVersion")] public string AppVersion { get; set; } = "";
        [JsonPropertyName("cutVersion")] public string CutVersion { get; set; } = "";
        /// <summary>
        /// Null on start rows; on end rows it carries the hash of scorecard.json, or null if that
        /// file did not exist.
        /// </summary>
        [JsonPropertyName("scorecardSHA256")] public string ScorecardSha256 { get; set; }
    }

    /// <summary>
    /// Run-level summary kept in its own file and overwritten on every save, so the file reflects
    /// the most recent save.
    /// </summary>
    public sealed class RunMeta
    {
        [JsonPropertyName("runId")] public string RunId { get; set; } = "";
        [JsonPropertyName("candidateId")] public string CandidateId { get; set; } = "";
        [JsonPropertyName("startedAt")] public string StartedAt { get; set; } = "";
        /// <summary>
        /// Stays null until the run is finished.
        /// </summary>
        [JsonPropertyName("endedAt")] public string EndedAt { get; set; }
        [JsonPropertyName("appVersion")] public string AppVersion { get; set; } = "";
        [JsonPropertyName("cutVersion")] public string CutVersion { get; set; } = "";
        [JsonPropertyName("sequenceSeed")] public int SequenceSeed { get; set; }
        [JsonPropertyName("subjectCount")] public int SubjectCount { get; set; }
        /// <summary>
        /// Counts trial rows written, not trials seen, so derived subjects add nothing here.
        /// </summary>
        [JsonPropertyName("trialCount")] public int TrialCount { get; set; }
        [JsonPropertyName("scorecardSHA256")] public string ScorecardSha256 { get; set; }
    }

    // On-disk JSONL + JSON writer; each line is appended to the run's trials file.
    public sealed class CaptureWriter
    {
        public string ArchiveRoot { get; }
        public string CaptureRoot => Path.Combine(ArchiveRoot, "captures");
        /// <summary>
        /// Compact output keeps each record on a single line, as JSONL needs. A null naming policy
        /// leaves names to the JsonPropertyName attributes, and Never keeps null properties in the
        /// output.
        /// </summary>
        private static readonly JsonSerializerOptions Enc = new JsonSerializerOptions { WriteIndented = false, PropertyNamingPolicy = null, DefaultIgnoreCondition = JsonIgnoreCondition.Never };

        public CaptureWriter(string archiveRoot)
        {
            ArchiveRoot = archiveRoot;
            // Creating the captures folder also creates the archive root, so later writes into
            // either folder need no directory check.
            Directory.CreateDirectory(CaptureRoot);
        }

        /// <summary>
        /// The run id goes straight into the file name, so it has to hold only characters that are
        /// valid in a file name.
        /// </summary>
        string TrialsPath(string runId) => Path.Combine(CaptureRoot, $"trials-{runId}.jsonl");
        string MetaPath(string runId) => Path.Combine(CaptureRoot, $"run-{runId}.json");

        /// <summary>
        /// Appends any record type as one line to the run's trials file. The file is created on
        /// first append, and each call opens and closes it.
        /// </summary>
        public void AppendLine<T>(T value, string runId)
        {
            string line = JsonSerializer.Serialize(value, Enc);
            File.AppendAllText(TrialsPath(runId), line + "\n", Encoding.UTF8);
        }

        public void AppendTrials(IEnumerable<TrialRow> rows, string runId)
        {
            foreach (var r in rows) AppendLine(r, runId);
        }

        /// <summary>
        /// Replaces the whole meta file rather than appending, so the latest counts overwrite
        /// earlier ones.
        /// </summary>
        public void WriteMeta(RunMeta meta) =>
            File.WriteAllText(MetaPath(meta.RunId), JsonSerializer.Serialize(meta, Enc) + "\n", Encoding.UTF8);

        public RunMeta ReadMeta(string runId)
        {
            string p = MetaPath(runId);
            // Returns null when the run has no meta file.
            return File.Exists(p) ? JsonSerializer.Deserialize<RunMeta>(File.ReadAllText(p), Enc) : null;
        }

        public void WriteScorecard(string json) =>
            File.WriteAllText(Path.Combine(ArchiveRoot, "scorecard.json"), json, Encoding.UTF8);

        /// <summary>
        /// Hashes the scorecard bytes as stored on disk and returns 64 lowercase hex characters, or
        /// null when no scorecard has been written.
        /// </summary>
        public string ScorecardSha256()
        {
            string p = Path.Combine(ArchiveRoot, "scorecard.json");
            if (!File.Exists(p)) return null;
            byte[] hash = SHA256.HashData(File.ReadAllBytes(p));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        public void WriteReport(string candidateId, string timestamp, string html)
        {
            string dir = Path.Combine(ArchiveRoot, "reports");
            Directory.CreateDirectory(dir);
            // Calling again with the same candidate id and timestamp overwrites the earlier
            // report.
            File.WriteAllText(Path.Combine(dir, $"{candidateId}-{timestamp}.html"), html, Encoding.UTF8);
        }

        /// <summary>
        /// Counts every file below the archive root, including captures, scorecard and reports;
        /// returns 0 if the root is missing.
        /// </summary>
        public int StoredFileCount() => Directory.Exists(ArchiveRoot) ? Directory.GetFiles(ArchiveRoot, "*", SearchOption.AllDirectories).Length : 0;

        public IReadOnlyList<string> RunIds()
        {
            var ids = new List<string>();
            if (!Directory.Exists(CaptureRoot)) return ids;
            // A file named run-X.json yields the id X by dropping the .json extension and the run-
            // prefix.
            foreach (string p in Directory.GetFiles(CaptureRoot, "run-*.json"))
                ids.Add(Path.GetFileNameWithoutExtension(p).Substring("run-".Length));
            // Ordinal sort. Ids minted by RawCapture begin with R-yyMMdd-HHmmss, so this order
            // follows start time to the second within one century.
            ids.Sort(StringComparer.Ordinal);
            return ids;
        }
    }
}
