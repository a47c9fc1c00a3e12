using VeltaRex.Contracts;

namespace VeltaRex.Grading
{
    /// <summary>
    /// Raw score → one of five bands by the subject's four ordinal cuts
    /// (derived subjects reuse the cuts of their source subject, B1 by default).
    /// </summary>
    public static class GradeBandRule
    {
        public static string Marker => SpecLoader.Shared.System.CutSemantics.Marker;

        /// <summary>cuts: the four ordinal boundaries between the five bands.</summary>
        public static GradeBand? GradeBandFor(double? raw, IReadOnlyList<double>? cuts, ScoreDirection direction)
        {
            // Returns null when raw is missing, NaN or infinite, or when there are not exactly
            // four cuts.
            if (raw == null || !double.IsFinite(raw.Value) || cuts == null || cuts.Count != 4) return null;
            var v = raw.Value;
            var c0 = cuts[0]; var c1 = cuts[1]; var c2 = cuts[2]; var c3 = cuts[3];
            // The cuts are checked in order and the first one the value passes wins. A value equal
            // to a cut moves on to the next check. With cuts [40,30,20,10]: 25 gives B, 30 gives
            // B, and 10 gives S.
            if (direction == ScoreDirection.LowerIsBetter)
            {
                if (v > c0) return GradeBand.D;
                if (v > c1) return GradeBand.C;
                if (v > c2) return GradeBand.B;
                if (v > c3) return GradeBand.A;
                return GradeBand.S;
            }
            // The other direction mirrors this with strict less-than.
            if (v < c0) return GradeBand.D;
            if (v < c1) return GradeBand.C;
            if (v < c2) return GradeBand.B;
            if (v < c3) return GradeBand.A;
            return GradeBand.S;
        }

        public static GradeBand? GradeBandFor(double? raw, SubjectSpec spec)
            => GradeBandFor(raw, spec.Cuts, spec.ScoreDirection);

        /// <summary>Human-readable threshold condition for a band
        /// (≤ / ≥ / &gt; / &lt;).</summary>
        public static string Condition(GradeBand band, IReadOnlyList<double>? cuts, ScoreDirection direction, string unit)
        {
            // Invalid cuts fall back to the second entry of the copybook list, so that list needs
            // at least two entries.
            if (cuts == null || cuts.Count != 4) return CopyBook.Shared.L("brief.sourceValues")[1];
            // Values of 100 or more get no decimals and smaller ones get one, using the invariant
            // culture: 125.4 gives "125", 12.34 gives "12.3".
            static string Fmt(double v) => v >= 100 ? v.ToString("0", System.Globalization.CultureInfo.InvariantCulture)
                                                    : v.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
            var ge = direction == ScoreDirection.LowerIsBetter ? "≤" : "≥";
            var lt = direction == ScoreDirection.LowerIsBetter ? ">" : "<";
            // The band is used as an index from 0 to 4. Band 0 uses "&gt;"/"&lt;" against cuts[0].
            // Band n uses "≤"/"≥" against cuts[n-1]. With LowerIsBetter and cuts [40,30,20,10],
            // band 0 is "&gt; 40" and band 2 is "≤ 30".
            var idx = (int)band;
            var anchor = idx == 0 ? cuts[0] : cuts[idx - 1];
            var rel = idx == 0 ? (lt + " " + Fmt(cuts[0])) : (ge + " " + Fmt(anchor));
            // A unit of "-" means unitless, so no unit is appended.
            return unit == "-" ? rel : rel + " " + unit;
        }

        public static string Condition(GradeBand band, SubjectSpec spec)
            => Condition(band, spec.Cuts, spec.ScoreDirection, spec.Unit);

        /// <summary>The full grade sheet view-model: every subject's five
        /// condition cells. Derived subjects without cuts reuse the cuts of
        /// their source subject.</summary>
        public static IReadOnlyList<GradeSheetRow> BuildGradeSheet()
        {
            var spec = SpecLoader.Shared.System;
            var rows = new List<GradeSheetRow>();
            foreach (var s in spec.SubjectCatalog)
            {
                IReadOnlyList<double>? cuts = s.Cuts;
                IReadOnlyList<double>? reused = null;
                if (s.Derived) reused = ReuseCuts(s, spec);
                // A subject's own cuts always take precedence. Reused cuts only fill in when the
                // subject has none.
                if (cuts == null && reused != null) cuts = reused;
                var conditions = new string[5];
                // Cells are indexed by the enum's integer value, so GradeBand values must be 0 to
                // 4.
                foreach (GradeBand b in Enum.GetValues(typeof(GradeBand)))
                    conditions[(int)b] = Condition(b, cuts, s.ScoreDirection, s.Unit);
                rows.Add(new GradeSheetRow(s.Id, s.Name, s.Unit, s.ScoreDirection, s.Derived, conditions));
            }
            return rows;
        }

        private static IReadOnlyList<double>? ReuseCuts(SubjectSpec derived, SystemSpec spec)
        {
            // Defaults to B1 when the parameter is absent. An unknown source id yields null cuts,
            // which gives the fallback text.
            var sourceId = derived.StringParam("sourceSubjectId", "B1");
            return spec.SubjectCatalog.FirstOrDefault(x => x.Id == sourceId)?.Cuts;
        }
    }

    /// <summary>
    /// One row of the grade sheet: a subject and its five condition cells.
    /// </summary>
    public sealed class GradeSheetRow
    {
        public string SubjectId { get; }
        public string Name { get; }
        public string Unit { get; }
        public ScoreDirection Direction { get; }
        public bool IsDerived { get; }
        public string[] Conditions { get; }

        public GradeSheetRow(string id, string name, string unit, ScoreDirection dir, bool derived, string[] conditions)
        { SubjectId = id; Name = name; Unit = unit; Direction = dir; IsDerived = derived; Conditions = conditions; }
    }
}
