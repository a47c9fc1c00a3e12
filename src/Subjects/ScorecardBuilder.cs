/*
 * Turns per-subject outcomes into a Scorecard and then derives reports from that card. Build makes
 * one raw-score row for every catalog subject and one reference line for each subject that
 * declares a reference value. DomainProfile, VerdictOf and Csv then read only that card, and each
 * of them calls Reached as the shared comparison between a row and its line. Labels come from
 * CopyBook.Shared; expected values and score directions come from the spec through
 * SpecLoader.Shared and SubjectCatalog.Shared.
 */
using VeltaRex.Contracts;

namespace VeltaRex.Subjects;

/// <summary>
/// Builds the headline scorecard. Every expected value comes from the SubjectSpec, every
/// label from the CopyBook.
/// </summary>
public static class ScorecardBuilder
{
    private static CopyBook C => CopyBook.Shared;
    private static SystemSpec Spec => SpecLoader.Shared.System;

    public static Scorecard Build(CandidateRef candidate, IReadOnlyDictionary<string, SubjectOutcome> outcomes)
    {
        var rows = new List<RawScoreRow>();
        var lines = new List<ReferenceLine>();

        foreach (var spec in SubjectCatalog.Shared.All)
        {
            // When a subject has no outcome, o stays null. The row is still added, with a null
            // Raw, empty Rounds, an unusable validity and the first verdict label as its note, so
            // the card always covers the whole catalog.
            outcomes.TryGetValue(spec.Id, out var o);
            rows.Add(new RawScoreRow
            {
                SubjectId = spec.Id, Domain = spec.DomainEnum, Name = spec.Name,
                Raw = o?.Raw,
                Unit = spec.Unit,
                Rounds = o is null ? new List<double>() : new List<double>(o.Derived.Values),
                Validity = o?.Validity ?? new ValidityVerdict { Usable = false, TotalRounds = 1 },
                Note = o?.Note ?? C.Verdicts[0],
            });
            // Subjects without a ReferenceValue get a row but no line, so Reached returns null for
            // them.
            if (spec.ReferenceValue is { } reference)
            {
                // Derived subjects are marked L4 and measured ones L1, which is the same rule
                // Footnotes uses.
                lines.Add(new ReferenceLine
                {
                    SubjectId = spec.Id,
                    Value = reference,
                    Unit = spec.Unit,
                    Source = spec.Derived ? LineSource.L4 : LineSource.L1,
                    IsHypothesis = true,
                });
            }
        }
        return new Scorecard { Candidate = candidate, Rows = rows, Lines = lines };
    }

    /// <summary>
    /// Returns null when the row has no raw score or its subject has no line. Require throws if the
    /// row's id is not in the catalog.
    /// </summary>
    public static bool? Reached(RawScoreRow row, Scorecard card)
    {
        if (row.Raw is not { } raw) return null;
        var line = card.Lines.FirstOrDefault(l => l.SubjectId == row.SubjectId);
        if (line is null) return null;
        var dir = SubjectCatalog.Shared.Require(row.SubjectId).ScoreDirection;
        // Equality counts as reached either way: with LowerIsBetter and a line of 300, raw 280 and
        // raw 300 both reach it.
        return dir == ScoreDirection.LowerIsBetter ? raw <= line.Value : raw >= line.Value;
    }

    /// <summary>
    /// Builds one entry for every Domain enum value. A domain with no scorable rows gets a null
    /// Ratio and a null Reached.
    /// </summary>
    public static IReadOnlyList<DomainProfileEntry> DomainProfile(Scorecard card)
    {
        var entries = new List<DomainProfileEntry>();
        foreach (Domain d in Enum.GetValues<Domain>())
        {
            var rows = card.Rows.Where(r => r.Domain == d).ToList();
            var ratios = new List<double>();
            bool? reached = null;
            foreach (var r in rows)
            {
                var line = card.Lines.FirstOrDefault(l => l.SubjectId == r.SubjectId);
                // Skipping a zero line value keeps the higher-is-better ratio from dividing by
                // zero.
                if (line is null || r.Raw is not { } raw || line.Value == 0) continue;
                var dir = SubjectCatalog.Shared.Require(r.SubjectId).ScoreDirection;
                ratios.Add(dir == ScoreDirection.LowerIsBetter
                    ? line.Value / Math.Max(1e-6, raw)
                    : raw / Math.Max(1e-6, line.Value));
                // Reached starts as null and becomes true only if every scored row in the domain
                // reached its line. A single miss makes it false.
                if (Reached(r, card) is { } hit) reached = (reached ?? true) && hit;
            }
            entries.Add(new DomainProfileEntry
            {
                Domain = d, Ratio = ratios.Count > 0 ? ratios.Average() : null, Reached = reached,
            });
        }
        return entries;
    }

    /// <summary>
    /// Rows whose Reached is null go into neither list. The summary uses the CopyBook honesty
    /// statement, while the HonestyStatement field takes the spec's statement.
    /// </summary>
    public static Verdict VerdictOf(Scorecard card)
    {
        var reached = new List<string>();
        var below = new List<string>();
        foreach (var row in card.Rows)
        {
            if (Reached(row, card) is not { } hit) continue;
            (hit ? reached : below).Add(row.SubjectId);
        }
        var summary = $"{C.Verdicts[1]} {reached.Count} · {C.Verdicts[2]} {below.Count} · {C.HonestyStatement}";
        return new Verdict
        {
            Reached = reached,
            Below = below,
            Summary = summary,
            HonestyStatement = Spec.Honesty.Statement,
        };
    }

    /// <summary>One footnote per subject: the interaction it is scored through and where its expected line comes from.</summary>
    public static IReadOnlyList<EvidenceFootnote> Footnotes()
    {
        var system = SpecLoader.Shared.System;
        var items = new List<EvidenceFootnote>();
        foreach (var spec in system.SubjectCatalog)
        {
            // If no trial kind matches, kind is null and Why ends in " · " followed by nothing,
            // because concatenating a null string adds nothing.
            var kind = system.TrialKinds.FirstOrDefault(k => k.Kind == spec.TrialKind);
            items.Add(new EvidenceFootnote
            {
                SubjectId = spec.Id,
                Why = spec.Name + " · " + kind?.Interaction,
                LineSource = spec.Derived ? LineSource.L4 : LineSource.L1,
            });
        }
        return items;
    }

    /// <summary>Score sheet with a header row.</summary>
    public static string Csv(Scorecard card)
    {
        var header = string.Join(",", C.TableHeader);
        var sb = new System.Text.StringBuilder();
        sb.AppendLine(header);
        foreach (var row in card.Rows)
        {
            var line = card.Lines.FirstOrDefault(l => l.SubjectId == row.SubjectId);
            // The first verdict label marks "no verdict", the second marks "reached" and the third
            // marks "below", matching VerdictOf's summary labels.
            var reached = Reached(row, card) is { } hit ? (hit ? C.Verdicts[1] : C.Verdicts[2]) : C.Verdicts[0];
            // Only the name/domain field is quoted. The fifth column is always a dash.
            sb.AppendLine(string.Join(",",
                row.SubjectId,
                Q(row.Name + " / " + row.Domain),
                row.Raw is { } raw ? raw.ToString("0.0") + " " + row.Unit : "—",
                line is null ? "—" : line.Value.ToString("0.##") + " " + line.Unit,
                "—",
                reached));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Wraps the text in double quotes and doubles any embedded quotes, so He said "x" becomes "He
    /// said ""x""".
    /// </summary>
    private static string Q(string s) => "\"" + s.Replace("\"", "\"\"") + "\"";
}
