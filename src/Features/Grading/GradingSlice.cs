/*
 * Builds a one-line audit of grading: band and cut counts from the system spec, the cut marker,
 * subject counts, and the number of rows BuildGradeSheet produces, which is one per catalog
 * subject.
 */
using VeltaRex.Contracts;
using VeltaRex.Grading;

namespace VeltaRex.Features.Grading
{
    /// <summary>Audit summary of the grading slice: bands, cuts and
    /// grade sheet rows over the subject catalog.</summary>
    public static class GradingSlice
    {
        public static string Audit()
        {
            var spec = SpecLoader.Shared.System;
            var rows = GradeBandRule.BuildGradeSheet();
            var cutCount = 0;
            // Counts subjects flagged HasCuts, regardless of the source-cut reuse that the grade
            // sheet applies.
            foreach (var s in spec.SubjectCatalog)
                if (s.HasCuts) cutCount++;
            return $"bands={spec.GradeBands.Count}; cutsCount={spec.CutSemantics.CutsCount}; "
                 + $"marker={GradeBandRule.Marker}; "
                 + $"subjects={spec.SubjectCatalog.Count}; cutRows={cutCount}; "
                 + $"gradeSheetRows={rows.Count}; examinee={spec.ExamineeSubjectCount}; "
                 + $"derived={spec.DerivedSubjectCount}";
        }
    }
}
