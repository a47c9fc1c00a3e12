/*
 * Builds the report screen from S.Scorecard, or from a scorecard built from the candidate and
 * outcomes when that is null. Five section titles split it into the results table, domain profile,
 * verdict summary, footnotes, and the honesty and grade statements, followed by export and
 * navigation buttons. The row, profile and footnote builders number child ids by position, so each
 * caption gets a distinct id. Reached values map to text and color by one rule: null gives
 * Verdicts[0] in Ink3, true gives Verdicts[1] in Ok, and false gives Verdicts[2] in Warn.
 */
using System.Globalization;
using System.Linq;
using Microsoft.UI.Xaml;
using VeltaRex.Compliance;
using VeltaRex.Contracts;
using VeltaRex.DesignSystem;
using VeltaRex.ReportArchive;
using VeltaRex.Subjects;

namespace VeltaRex.Screens;

public sealed class ReportView : ScreenViewBase
{
    protected override VeltaRex.Contracts.Phase Phase => VeltaRex.Contracts.Phase.Report;

    protected override Microsoft.UI.Xaml.FrameworkElement Compose()
    {
        // The same card feeds the rows, profile, verdict and CSV export, so all of them agree even
        // when it was built here.
        var card = S.Scorecard ?? ScorecardBuilder.Build(S.Candidate, S.Outcomes);
        var sections = C.ReportSections;
        return V(
            Kicker("report.kicker", C.ReportKicker(S.Candidate.Id)),
            Title("report.title", C.T("report.title"), "title1"),
            Body("report.lead", C.T("report.lead"), "body"),
            Note("report.archive", ArchiveText()),
            Section("report.sec1", At(sections, 0)),
            Reg(Header(), "report.header"),
            Reg(Rows(card), "report.rows"),
            Section("report.sec2", At(sections, 1)),
            Reg(Profile(card), "report.profile"),
            Section("report.sec3", At(sections, 2)),
            Note("report.verdict", ScorecardBuilder.VerdictOf(card).Summary),
            Section("report.sec4", At(sections, 3)),
            Reg(Footnotes(), "report.footnotes"),
            Section("report.sec5", At(sections, 4)),
            Banner("report.honest", C.HonestyStatement, accent: false),
            Caption("report.gradeNote", C.GradeStatement, "Ink3"),
            H(Btn("report.exportJson", At(C.Exports, 0), () => Ctx.SaveText("veltarex-raw.json", PrivacyStore.Shared.ExportJson(S.Outcomes, S.Candidate)), primary: false).Control,
              Btn("report.exportCsv", At(C.Exports, 1), () => Ctx.SaveText("veltarex-scorecard.csv", ScorecardBuilder.Csv(card)), primary: false).Control),
            H(Btn("report.guardian", At(C.Exports, 2), S.OpenGuardian, primary: false).Control,
              Btn("report.retest", At(C.Exports, 3), S.OpenRetest, primary: false).Control,
              Btn("report.privacy", At(C.Exports, 4), S.OpenPrivacy, primary: false).Control));
    }

    private Microsoft.UI.Xaml.Controls.TextBlock Section(string id, string text)
        => Reg(Ds.SectionTitle(id, text), id);

    /// <summary>
    /// An unwritten archive shows only its state. A written one reads "state · timestamp · path".
    /// </summary>
    private string ArchiveText()
    {
        var status = ReportArchive.ReportArchive.Shared.Status;
        if (!status.Written)
        {
            return status.State;
        }
        return $"{status.State} · {status.Timestamp} · {status.Path}";
    }

    /// <summary>
    /// Adds one caption per table header entry, with ids c0, c1 and so on, matching the column
    /// order used in Rows.
    /// </summary>
    private Microsoft.UI.Xaml.FrameworkElement Header()
    {
        var stack = Ds.HStack(Ds.Space("s2"));
        for (var i = 0; i < C.TableHeader.Count; i += 1)
        {
            stack.Children.Add(Ds.Caption($"report.header.c{i}", C.TableHeader[i], "Ink3"));
        }
        return stack;
    }

    private Microsoft.UI.Xaml.FrameworkElement Rows(VeltaRex.Contracts.Scorecard card)
    {
        var stack = Ds.VStack(Ds.Space("s1"));
        for (var i = 0; i < card.Rows.Count; i += 1)
        {
            var row = card.Rows[i];
            // The first line with a matching subject id is used. A row without one shows
            // Verdicts[0] in place of a value.
            var line = card.Lines.FirstOrDefault(l => l.SubjectId == row.SubjectId);
            var reached = ScorecardBuilder.Reached(row, card);
            var verdict = reached is null ? C.Verdicts[0] : (reached == true ? C.Verdicts[1] : C.Verdicts[2]);
            // Raw values keep one decimal, while line values drop trailing zeros, so 5.0 shows as
            // "5" and 2.456 as "2.46".
            var raw = row.Raw is null ? C.Verdicts[0] : row.Raw.Value.ToString("0.0", CultureInfo.InvariantCulture) + " " + row.Unit;
            var lineValue = line is null ? C.Verdicts[0] : line.Value.ToString("0.##", CultureInfo.InvariantCulture) + " " + line.Unit;
            var rowStack = Ds.HStack(Ds.Space("s2"));
            rowStack.Children.Add(Ds.Caption($"report.rows.r{i}.id", row.SubjectId, "Ink"));
            rowStack.Children.Add(Ds.Caption($"report.rows.r{i}.name", row.Name, "Ink2"));
            rowStack.Children.Add(Ds.Caption($"report.rows.r{i}.raw", raw, "Ink"));
            rowStack.Children.Add(Ds.Caption($"report.rows.r{i}.line", lineValue, "Ink2"));
            // The rank chip takes its identity from the subject id, not the row index.
            rowStack.Children.Add(Ds.GradeRankChip(row.SubjectId));
            rowStack.Children.Add(Ds.Caption($"report.rows.r{i}.verdict", verdict, reached is null ? "Ink3" : (reached == true ? "Ok" : "Warn")));
            stack.Children.Add(rowStack);
        }
        return stack;
    }

    private Microsoft.UI.Xaml.FrameworkElement Profile(VeltaRex.Contracts.Scorecard card)
    {
        var stack = Ds.VStack(Ds.Space("s1"));
        var i = 0;
        foreach (var entry in ScorecardBuilder.DomainProfile(card))
        {
            // The domain's enum name is the key for its display label.
            var label = Spec.DomainLabel(entry.Domain.ToString());
            // The ratio is shown as a whole percentage, so 0.82 reads "82%". A null ratio shows
            // Verdicts[0].
            var ratio = entry.Ratio is null ? C.Verdicts[0] : (entry.Ratio.Value * 100).ToString("0", CultureInfo.InvariantCulture) + "%";
            var verdict = entry.Reached is null ? C.Verdicts[0] : (entry.Reached == true ? C.Verdicts[1] : C.Verdicts[2]);
            var line = Ds.HStack(Ds.Space("s2"));
            line.Children.Add(Ds.Caption($"report.profile.d{i}.code", label, "Ink2"));
            line.Children.Add(Ds.Caption($"report.profile.d{i}.ratio", ratio, "Ink"));
            line.Children.Add(Ds.Caption($"report.profile.d{i}.verdict", verdict, entry.Reached is null ? "Ink3" : (entry.Reached == true ? "Ok" : "Warn")));
            stack.Children.Add(line);
            i += 1;
        }
        return stack;
    }

    private Microsoft.UI.Xaml.FrameworkElement Footnotes()
    {
        var stack = Ds.VStack(Ds.Space("s1"));
        var i = 0;
        foreach (var footnote in ScorecardBuilder.Footnotes())
        {
            // Each footnote reads "subject · reason · source label", with ids f0, f1 and so on in
            // enumeration order.
            stack.Children.Add(Ds.Caption($"report.footnotes.f{i}", footnote.SubjectId + " · " + footnote.Why + " · " + C.LineSourceLabel(footnote.LineSource), "Ink3"));
            i += 1;
        }
        return stack;
    }
}
