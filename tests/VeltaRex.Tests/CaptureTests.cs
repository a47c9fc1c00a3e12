/*
 * Tests what a finished run leaves on disk and in the shared stores: the trials log, the scorecard
 * hash, the archived report, the CSV and JSON exports, the consent file, erasure and retest
 * pairing. Most tests drive a session through a fixed path of two measured subjects and one skip.
 * They then read files back under the capture archive root. The stores are process-wide
 * singletons, so every check reads the state left by the latest run.
 */
using System.Security.Cryptography;
using System.Text.Json;
using VeltaRex.Capture;
using VeltaRex.Compliance;
using VeltaRex.Contracts;
using VeltaRex.RetestCompare;
using VeltaRex.Screens;
using VeltaRex.Subjects;
using Archive = VeltaRex.ReportArchive.ReportArchive;

namespace VeltaRex.Tests;

public class CaptureTests
{
    static string Root => RawCapture.Shared.ArchiveRoot;

    /// <summary>Runs A1, skips A2, runs B1, then builds the report.</summary>
    static AssessmentSession TwoSubjectsAndTheReport()
    {
        var s = Launch.AtFirstBrief();
        // The number feeds into the score; the assertions below expect A1's raw value of 280 and
        // B1's displayed value of 320.0 ms.
        Launch.RunSubject(s, 280);
        s.Next();
        // A skip still records an outcome, which is why the export lists A2, while the trials log
        // gets no summary or trial rows for it.
        s.SkipSubject();
        s.Next();
        Launch.RunSubject(s, 320);
        s.GenerateReport();
        return s;
    }

    [Fact]
    public void ARunWritesTrialsSummariesAndTheHashedScorecard()
    {
        TwoSubjectsAndTheReport();
        var runId = RawCapture.Shared.CurrentRunId;
        var lines = File.ReadAllLines(Path.Combine(Root, "captures", $"trials-{runId}.jsonl"))
            .Select(l => JsonDocument.Parse(l).RootElement).ToList();
        string Kind(JsonElement e) => e.GetProperty("kind").GetString()!;
        string Subject(JsonElement e) => e.GetProperty("subjectId").GetString()!;

        Assert.Equal("runStart", Kind(lines[0]));
        // The eight trial rows are A1's three plus B1's five, as the components check on B1
        // confirms.
        Assert.Equal(8, lines.Count(l => Kind(l) == "trial"));
        Assert.All(lines.Where(l => Kind(l) == "trial"), l => Assert.Equal("unverified", l.GetProperty("captureState").GetString()));
        var summaries = lines.Where(l => Kind(l) == "subjectSummary").ToList();
        // B2 is never run; its summary appears because it is built from B1, as its sourceSubjectId
        // shows.
        Assert.Equal(new[] { "A1", "B1", "B2" }, summaries.Select(Subject));
        var b1 = summaries[1].GetProperty("components");
        Assert.Equal((5, 5), (b1.GetProperty("correct").GetInt32(), b1.GetProperty("roundRTs").GetArrayLength()));
        Assert.Equal("B1", summaries[2].GetProperty("components").GetProperty("sourceSubjectId").GetString());

        // The hash covers the exact bytes of scorecard.json in lowercase hex. Any rewrite of that
        // file after the run ends would stop it matching the runEnd row and the meta.
        var sha = Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(Path.Combine(Root, "scorecard.json")))).ToLowerInvariant();
        Assert.Equal(("runEnd", sha), (Kind(lines[^1]), lines[^1].GetProperty("scorecardSHA256").GetString()));
        var meta = new CaptureWriter(Root).ReadMeta(runId!);
        Assert.Equal((3, 8, sha), (meta.SubjectCount, meta.TrialCount, meta.ScorecardSha256));
        Assert.False(string.IsNullOrEmpty(meta.EndedAt));
    }

    [Fact]
    public void TheReportIsArchivedAndExported()
    {
        var s = TwoSubjectsAndTheReport();
        var status = Archive.Shared.Status;
        Assert.Equal("ARCHIVED", status.State);
        Assert.StartsWith("reports/", status.Path);
        Assert.True(File.Exists(Path.Combine(Root, status.Path)));

        var csv = ScorecardBuilder.Csv(s.Scorecard!).TrimEnd().Split('\n');
        Assert.Equal(string.Join(",", CopyBook.Shared.TableHeader), csv[0].TrimEnd('\r'));
        // One header row plus one row per catalog subject, skipped and derived ones included.
        Assert.Equal(SubjectCatalog.Shared.Count, csv.Length - 1);
        Assert.StartsWith("B1,", csv[3]);
        Assert.EndsWith("320.0 ms,300 ms,—,低于", csv[3].TrimEnd('\r'));

        var export = JsonDocument.Parse(PrivacyStore.Shared.ExportJson(s.Outcomes, s.Candidate)).RootElement;
        Assert.Equal(s.Candidate.Id, export.GetProperty("candidate").GetProperty("id").GetString());
        var outcomes = export.GetProperty("outcomes");
        // Only subjects that were run or skipped appear, in visit order; the derived B2 has no
        // entry of its own.
        Assert.Equal(new[] { "A1", "A2", "B1" }, outcomes.EnumerateObject().Select(p => p.Name));
        Assert.Equal(280, outcomes.GetProperty("A1").GetProperty("raw").GetDouble());
        Assert.Equal(5, outcomes.GetProperty("B1").GetProperty("derived").EnumerateObject().Count());
    }

    [Fact]
    public void ConsentIsStoredOnlyWhenGranted()
    {
        var s = new AssessmentSession();
        var file = Path.Combine(Root, $"consent-{s.Candidate.Id}.json");
        s.Begin();
        // The refusal is checked first, so a file can only appear through the later grant.
        s.GrantConsent(false);
        Assert.False(File.Exists(file));
        s.GrantConsent(true);
        Assert.True(JsonDocument.Parse(File.ReadAllText(file)).RootElement.GetProperty("guardianVerified").GetBoolean());
    }

    [Fact]
    public void EraseAllDeletesEveryStoredFile()
    {
        var s = TwoSubjectsAndTheReport();
        s.OpenPrivacy();
        Assert.True(PrivacyStore.Shared.StoredFileCount() > 0);
        s.SetConfirmErase(true);
        s.EraseAll();
        Assert.Equal(0, PrivacyStore.Shared.StoredFileCount());
        // Erasure sends the session back to check-in in its feedback state and resets the archive
        // status to PENDING.
        Assert.Equal((Phase.CheckIn, PageState.Feedback), (s.Phase, s.PageState));
        Assert.Equal("PENDING", Archive.Shared.Status.State);
    }

    [Fact]
    public void RetestPairingFollowsTheArchive()
    {
        var s = Launch.AtFirstBrief();
        // Erasing first clears runs left by earlier tests, so the retest status starts from
        // NO_DATA.
        s.EraseAll();
        Assert.Equal(RetestState.NO_DATA, RetestStatus.Shared.Current);

        s.Begin();
        s.GrantConsent(true);
        s.CalibrationDone();
        Launch.RunSubject(s);
        s.GenerateReport();
        Assert.Equal(RetestState.NO_VALID_PAIR, RetestStatus.Shared.Current);

        s.OpenRetest();
        // Restarting from the retest page begins a second run for the same candidate at the first
        // brief.
        s.Restart();
        Assert.Equal((Phase.Brief, "A1"), (s.Phase, s.Current!.Id));
        Launch.RunSubject(s);
        s.GenerateReport();
        // Two ended runs of one candidate: pairable, but one candidate is below minCandidatesForIcc.
        Assert.Equal(RetestState.INSUFFICIENT_SAMPLE, RetestStatus.Shared.Current);
        Assert.NotEmpty(RetestStatus.Shared.Description(RetestStatus.Shared.Current));
    }
}
