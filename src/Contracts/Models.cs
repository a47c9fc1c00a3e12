/*
 * Data contracts for a candidate's session: identity, device profile, consent, per-trial task
 * results, per-subject outcomes, raw score rows, reference lines and the scorecard that gathers
 * rows and lines. Most types are init-only with defaults, so an unset string is empty and an unset
 * list is a new empty list rather than null. ValidityVerdict.From holds the one usability rule
 * built from valid and total round counts. SubjectOutcome.Skipped builds an unusable outcome whose
 * text comes from CopyBook.Shared. A Scorecard never reports a total score.
 */
using System;
using System.Collections.Generic;

namespace VeltaRex.Contracts;

public sealed class CandidateRef
{
    public string Id { get; }
    public DateTime CreatedAt { get; }

    public CandidateRef(string id, DateTime? createdAt = null)
    {
        Id = id;
        // A null createdAt is replaced by the current UTC time at construction.
        CreatedAt = createdAt ?? DateTime.UtcNow;
    }

    public static CandidateRef Generate()
    {
        // Random.Shared.Next(1000, 10000) excludes the upper bound, so the suffix is always four
        // digits (1000–9999) and the id reads "C-yyMMdd-NNNN". The date part uses local time,
        // while CreatedAt defaults to UTC.
        int n = Random.Shared.Next(1000, 10000);
        return new($"C-{DateTime.Now:yyMMdd}-{n}");
    }
}

public sealed class DeviceProfile
{
    public int ScreenHz { get; init; } = 60;
    public double PixelRatio { get; init; } = 2;
    public string InputKind { get; init; } = "mouse / touch / keyboard";
    /// <summary>
    /// Read from the running process's environment each time a profile is created without an
    /// explicit value.
    /// </summary>
    public string OsVersion { get; init; } = Environment.OSVersion.VersionString;
}

public sealed class ConsentRecord
{
    public string CandidateId { get; init; } = "";
    public string Scope { get; init; } = "";
    public DateTime GrantedAt { get; init; } = DateTime.UtcNow;
    public DateTime? RevokedAt { get; init; }
    public bool GuardianVerified { get; init; }
}

public sealed class ValidityVerdict
{
    public bool Usable { get; init; }
    public List<string> Reasons { get; init; } = new();
    public int ValidRounds { get; init; }
    public int TotalRounds { get; init; }

    /// <summary>
    /// Usable needs at least 90% valid rounds. For example, 9 of 10 gives 0.9 and passes, and 17 of
    /// 19 gives about 0.895 and fails. A zero total or zero valid count fails before any division.
    /// Reasons is empty when usable and holds the single entry "insufficient" otherwise.
    /// </summary>
    public static ValidityVerdict From(int valid, int total, string specRule = "")
    {
        // The double cast avoids integer division, which would turn 9 of 10 into 0.
        bool ok = valid > 0 && total > 0 && (double)valid / total >= 0.9;
        return new ValidityVerdict { Usable = ok, Reasons = ok ? new() : new() { "insufficient" }, ValidRounds = valid, TotalRounds = total };
    }
}

public sealed class SubjectOutcome
{
    public string SubjectId { get; init; } = "";
    public double? Raw { get; init; }
    public string Unit { get; init; } = "";
    public string Display { get; init; } = "";
    public string Detail { get; init; } = "";
    public ValidityVerdict Validity { get; init; } = new();
    public string Note { get; init; } = "";
    public Dictionary<string, double> Derived { get; init; } = new();

    /// <summary>
    /// A skipped subject has no raw value and counts as 0 valid of 1 round, so it stays unusable.
    /// Its Note joins the first verdict string and the validityBad text with " / ".
    /// </summary>
    public static SubjectOutcome Skipped(string id, string unit)
    {
        var c = CopyBook.Shared;
        return new SubjectOutcome
        {
            SubjectId = id, Raw = null, Unit = unit,
            Display = c.Verdicts[0],
            Detail = c.T("result.validityBad"),
            Note = c.Verdicts[0] + " / " + c.T("result.validityBad"),
            Validity = new ValidityVerdict { Usable = false, Reasons = new() { "skipped" }, ValidRounds = 0, TotalRounds = 1 },
        };
    }
}

public sealed class TaskResult
{
    public string CandidateId { get; init; } = "";
    public string SubjectId { get; init; } = "";
    public string Domain { get; init; } = "";
    public int TrialIndex { get; init; }
    public int Round { get; init; } = 1;
    public double StimulusOnsetUptime { get; init; }
    public double ResponseUptime { get; init; }
    public double? RtMs { get; init; }
    public bool? Correct { get; init; }
    public string MetricUnit { get; init; } = "";
    /// <summary>
    /// Results start as Unverified unless the creator sets another capture state.
    /// </summary>
    public CaptureState CaptureState { get; init; } = CaptureState.Unverified;
    public string InvalidReason { get; init; } = "";
    public bool FrameDrop { get; init; }
    public DateTime RecordedAt { get; init; } = DateTime.UtcNow;
}

public sealed class RawScoreRow
{
    public string SubjectId { get; init; } = "";
    public string Name { get; init; } = "";
    public Domain Domain { get; init; }
    public double? Raw { get; init; }
    public string Unit { get; init; } = "";
    public List<double> Rounds { get; init; } = new();
    public double? Variance { get; init; }
    public ValidityVerdict Validity { get; init; } = new();
    public string Note { get; init; } = "";
}

public sealed class ReferenceLine
{
    public string SubjectId { get; init; } = "";
    public double Value { get; init; }
    public string Unit { get; init; } = "";
    public LineSource Source { get; init; }
    /// <summary>
    /// Reference lines count as hypotheses unless the creator sets false.
    /// </summary>
    public bool IsHypothesis { get; init; } = true;
}

public sealed class Scorecard
{
    /// <summary>
    /// The placeholder candidate has an empty id and gets its CreatedAt stamp when the scorecard is
    /// constructed.
    /// </summary>
    public CandidateRef Candidate { get; init; } = new("");
    public List<RawScoreRow> Rows { get; init; } = new();
    public List<ReferenceLine> Lines { get; init; } = new();
    public DateTime GeneratedAt { get; init; } = DateTime.UtcNow;
    /// <summary>
    /// Fixed at false for every scorecard.
    /// </summary>
    public bool HasTotalScore => false;
}

public sealed class DomainProfileEntry
{
    public Domain Domain { get; init; }
    public double? Ratio { get; init; }
    public bool? Reached { get; init; }
}

public sealed class EvidenceFootnote
{
    public string SubjectId { get; init; } = "";
    public LineSource LineSource { get; init; }
    public string Why { get; init; } = "";
}
