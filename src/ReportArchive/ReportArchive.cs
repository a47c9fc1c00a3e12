/*
 * Archives a rendered HTML report whenever the domain event bus publishes an assessment
 * completion, and exposes the outcome as Status. Activate subscribes once. A completion event runs
 * Archive, which stamps the UTC time, renders the scorecard and writes it through a CaptureWriter
 * rooted at the raw capture archive. A data erasure request resets Status to a fresh
 * ArchiveStatus. Render builds the page from the scorecard rows, CopyBook text and the system
 * spec, HTML-encoding each inserted text value.
 */
using System.Net;
using System.Text;
using VeltaRex.Contracts;
using VeltaRex.Subjects;

namespace VeltaRex.ReportArchive
{
    /// <summary>
    /// On AssessmentCompleted, render the static report and archive it to
    /// reports/{candidate}-{timestamp}.html. The renderer lists every row with
    /// its reference line and verdict, so the archived report matches the screen.
    /// </summary>
    public sealed class ReportArchive
    {
        public static ReportArchive Shared { get; } = new();
        private Guid? _token;
        public ArchiveStatus Status { get; private set; } = new();

        private ReportArchive() { }

        public void Activate()
        {
            // The token guard keeps repeated Activate calls from subscribing twice.
            if (_token != null) return;
            _token = DomainEventBus.Shared.Subscribe(e =>
            {
                if (e is AssessmentCompleted a) Archive(a.Card);
                else if (e is DataErasureRequested) Status = new ArchiveStatus();
            });
        }

        private void Archive(Scorecard card)
        {
            // Status becomes ARCHIVED only after the write returns. Any exception from rendering
            // or writing lands in the catch and records FAILED with no path or timestamp.
            try
            {
                // The UTC stamp has second resolution in yyyyMMdd-HHmmss form, so two completions
                // within the same second get the same file path.
                var stamp = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss");
                var html = Render(card);
                RawCaptureShim.WriteReport(card.Candidate.Id, stamp, html);
                Status = new ArchiveStatus
                {
                    Written = true,
                    Timestamp = stamp,
                    Path = $"reports/{card.Candidate.Id}-{stamp}.html",
                    State = "ARCHIVED",
                };
            }
            catch
            {
                Status = new ArchiveStatus { Written = false, State = "FAILED" };
            }
        }

        private static string Render(Scorecard card)
        {
            var c = CopyBook.Shared;
            var spec = SpecLoader.Shared.System;
            var sb = new StringBuilder();
            // The page is a self-contained document with inline styles, so the archived file needs
            // no other resources.
            sb.AppendLine("<!doctype html><html lang=\"zh-CN\"><head><meta charset=\"utf-8\">");
            sb.AppendLine("<title>" + H(c.T("report.title")) + "</title>");
            sb.AppendLine("<style>body{font-family:system-ui,sans-serif;margin:32px;max-width:960px;line-height:1.6}table{border-collapse:collapse;width:100%}td,th{border-bottom:1px solid #ccc;padding:6px;text-align:left}h2{margin-top:28px}.honest{border-left:3px solid #888;padding:8px 12px;background:#f4f6f8}</style>");
            sb.AppendLine("</head><body>");
            sb.AppendLine("<h1>" + H(c.ProductName) + "</h1>");
            sb.AppendLine("<p>" + H(c.ReportKicker(card.Candidate.Id)) + " · " + H(spec.AppVersion) + " · " + H(spec.CutVersion) + "</p>");
            sb.AppendLine("<p>" + H(c.T("report.lead")) + "</p>");

            // ---- Full table: one row per subject with its reference line and verdict.
            sb.AppendLine("<h2>" + H(c.ReportSections[0]) + "</h2><table><tr>");
            foreach (var h in c.TableHeader) sb.AppendLine("<th>" + H(h) + "</th>");
            sb.AppendLine("</tr>");
            foreach (var row in card.Rows)
            {
                // The reference line is the first line for the row's subject; when there is none,
                // that cell shows a dash.
                var line = card.Lines.FirstOrDefault(l => l.SubjectId == row.SubjectId);
                var reached = ScorecardBuilder.Reached(row, card);
                // A null result from Reached picks Verdicts[0], true picks Verdicts[1] and false
                // picks Verdicts[2].
                var verdict = reached is null ? c.Verdicts[0] : reached == true ? c.Verdicts[1] : c.Verdicts[2];
                // Numbers are formatted with the current culture. The [H] marker is appended after
                // encoding, and the fifth cell is always a dash.
                sb.AppendLine("<tr><td>" + H(row.SubjectId) + "</td><td>" + H(row.Name + " / " + row.Domain) + "</td>"
                          + "<td>" + H(row.Raw is null ? "—" : row.Raw.Value.ToString("0.0") + " " + row.Unit) + "</td>"
                          + "<td>" + H(line is null ? "—" : line.Value.ToString("0.##") + " " + line.Unit) + " [H]</td>"
                          + "<td>—</td><td>" + H(verdict) + "</td></tr>");
            }
            sb.AppendLine("</table>");

            // ---- A: domain profile
            sb.AppendLine("<h2>" + H(c.ReportSections[1]) + "</h2><ul>");
            // A ratio of 0.756 prints as 76%; a null ratio prints Verdicts[0] instead.
            foreach (var e in ScorecardBuilder.DomainProfile(card))
                sb.AppendLine("<li>" + H(e.Domain.ToString()) + " · " + (e.Ratio is null ? H(c.Verdicts[0]) :
                    H((e.Ratio.Value * 100).ToString("0")) + "% / " + H(c.TableHeader[3])) + "</li>");
            sb.AppendLine("</ul>");

            // ---- B: verdict
            sb.AppendLine("<h2>" + H(c.ReportSections[2]) + "</h2>");
            sb.AppendLine("<p>" + H(ScorecardBuilder.VerdictOf(card).Summary) + "</p>");

            // ---- C: evidence footnotes
            sb.AppendLine("<h2>" + H(c.ReportSections[3]) + "</h2><ul>");
            foreach (var f in ScorecardBuilder.Footnotes())
                sb.AppendLine("<li>" + H(f.SubjectId) + " · " + H(f.Why) + " · " + H(c.LineSourceLabel(f.LineSource)) + "</li>");
            sb.AppendLine("</ul>");

            // ---- D: closing statement with the honesty sentence
            sb.AppendLine("<h2>" + H(c.ReportSections[4]) + "</h2>");
            sb.AppendLine("<p class=\"honest\">" + H(spec.Honesty.Statement) + "</p>");
            sb.AppendLine("<p>" + H(spec.Honesty.GradeStatement) + "</p>");
            sb.AppendLine("<p>" + H(c.T("checkIn.metaNormLabel") + " " + c.T("checkIn.metaNorm")) + "</p>");
            sb.AppendLine("</body></html>");
            return sb.ToString();
        }

        /// <summary>
        /// WebUtility.HtmlEncode escapes characters such as &lt;, &gt; and &amp;, so spec and copy
        /// text cannot break the markup.
        /// </summary>
        private static string H(string s) => WebUtility.HtmlEncode(s);

        /// <summary>
        /// Indirection to the CaptureWriter under the raw capture archive root.
        /// </summary>
        private static class RawCaptureShim
        {
            /// <summary>
            /// A new CaptureWriter is built for each report from the archive root at call time.
            /// </summary>
            public static void WriteReport(string candidateId, string stamp, string html)
            {
                new VeltaRex.Capture.CaptureWriter(VeltaRex.Capture.RawCapture.Shared.ArchiveRoot)
                    .WriteReport(candidateId, stamp, html);
            }
        }
    }
}
