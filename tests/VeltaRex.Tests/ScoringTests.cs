/*
 * Unit tests for scoring and grading without a session. A helper feeds a TrialEngine one answer
 * per stimulus, and the tests check raw scores, validity counts, grade bands and condition text.
 * Cuts are four numbers ordered from the D boundary to the S boundary. They descend when lower is
 * better and ascend when higher is better.
 */
using VeltaRex.Contracts;
using VeltaRex.Grading;
using VeltaRex.Subjects;
using VeltaRex.Tasks;

namespace VeltaRex.Tests;

public class ScoringTests
{
    /// <summary>
    /// Every Record follows its own StimulusOnset, so each answer gets one onset.
    /// </summary>
    static TrialEngine Engine(string id, params (bool Correct, double? Rt)[] answers)
    {
        var te = new TrialEngine(SubjectCatalog.Shared.Require(id), "C-test", 1);
        foreach (var (correct, rt) in answers)
        {
            te.StimulusOnset();
            te.Record(correct, rt);
        }
        return te;
    }

    [Fact]
    public void APlainSubjectScoresTheMeanOfItsSoftwareTimes()
    {
        var te = Engine("B1", (true, 200), (false, 301), (true, null));
        var o = te.BuildOutcome();
        // Raw is the mean of the timed answers, right or wrong: (200 + 301) / 2 = 250.5. The
        // untimed answer is counted but adds no time.
        Assert.Equal(250.5, o.Raw);
        Assert.Equal("250.5 ms", o.Display);
        Assert.Equal(new[] { "t0", "t1" }, o.Derived.Keys);
        Assert.False(o.Validity.Usable);
        Assert.Equal((3, 5), (o.Validity.ValidRounds, o.Validity.TotalRounds));
        Assert.Equal((2, 1, 3), (te.Components.Correct, te.Components.Wrong, te.Components.TotalTrials));
        Assert.Equal(3, te.Components.TrialRTs.Count);
        Assert.Equal(new bool?[] { true, false, true }, te.Results.Select(r => r.Correct));
    }

    [Fact]
    public void VisualSearchTakesTheMedianOfSearchesFrom150MsAndNeedsSix()
    {
        var few = Engine("A2", (true, 120), (true, 180), (true, 210)).BuildOutcome();
        // Searches under 150 ms are dropped: 120 goes, leaving 180 and 210 with median 195. Two
        // valid searches are too few.
        Assert.Equal(195, few.Raw);
        Assert.False(few.Validity.Usable);
        Assert.Equal((2, 8), (few.Validity.ValidRounds, few.Validity.TotalRounds));
        Assert.Equal(new[] { "too_few_valid_searches" }, few.Validity.Reasons);

        var six = Engine("A2", (true, 149), (true, 150), (true, 400), (true, 300), (true, 500), (true, 700), (true, 600)).BuildOutcome();
        // 149 is dropped, and the remaining 150, 300, 400, 500, 600 and 700 give the median (400 +
        // 500) / 2 = 450. Six valid searches make the outcome usable.
        Assert.Equal(450, six.Raw);
        Assert.True(six.Validity.Usable);
    }

    [Theory]
    [InlineData(ScoreDirection.LowerIsBetter, 450, GradeBand.D)]
    [InlineData(ScoreDirection.LowerIsBetter, 400, GradeBand.C)]
    [InlineData(ScoreDirection.LowerIsBetter, 250, GradeBand.B)]
    [InlineData(ScoreDirection.LowerIsBetter, 150, GradeBand.A)]
    [InlineData(ScoreDirection.LowerIsBetter, 100, GradeBand.S)]
    [InlineData(ScoreDirection.HigherIsBetter, 30, GradeBand.D)]
    [InlineData(ScoreDirection.HigherIsBetter, 40, GradeBand.C)]
    [InlineData(ScoreDirection.HigherIsBetter, 69.9, GradeBand.B)]
    [InlineData(ScoreDirection.HigherIsBetter, 84, GradeBand.A)]
    [InlineData(ScoreDirection.HigherIsBetter, 90, GradeBand.S)]
    public void BandsImproveInTheSubjectsDirection(ScoreDirection direction, double raw, GradeBand band)
    {
        // When lower is better, 450 is above 400 for D, 400 on the cut is still C, 250 lies
        // between 300 and 200 for B, and 100 reaches S. When higher is better, 69.9 just misses 70
        // and stays B.
        var cuts = direction == ScoreDirection.LowerIsBetter ? new double[] { 400, 300, 200, 100 } : new double[] { 40, 55, 70, 85 };
        Assert.Equal(band, GradeBandRule.GradeBandFor(raw, cuts, direction));
    }

    [Fact]
    public void ConditionsFollowTheDirectionAndBadCutsGiveNoBand()
    {
        double[] lower = { 400, 300, 200, 100 }, higher = { 40, 55, 70, 85 };
        Assert.Equal("> 400 ms", GradeBandRule.Condition(GradeBand.D, lower, ScoreDirection.LowerIsBetter, "ms"));
        Assert.Equal("≤ 100 ms", GradeBandRule.Condition(GradeBand.S, lower, ScoreDirection.LowerIsBetter, "ms"));
        Assert.Equal("< 40.0", GradeBandRule.Condition(GradeBand.D, higher, ScoreDirection.HigherIsBetter, "-"));
        Assert.Equal("≥ 70.0 %", GradeBandRule.Condition(GradeBand.A, higher, ScoreDirection.HigherIsBetter, "%"));

        // A cut list that is not four long gives the copy book fallback text and no band; NaN and
        // null raw values also give no band.
        var fallback = CopyBook.Shared.L("brief.sourceValues")[1];
        Assert.Equal(fallback, GradeBandRule.Condition(GradeBand.B, new double[] { 1, 2, 3 }, ScoreDirection.LowerIsBetter, "ms"));
        Assert.Null(GradeBandRule.GradeBandFor(100, new double[] { 1, 2, 3 }, ScoreDirection.LowerIsBetter));
        Assert.Null(GradeBandRule.GradeBandFor(double.NaN, lower, ScoreDirection.LowerIsBetter));
        Assert.Null(GradeBandRule.GradeBandFor(null, lower, ScoreDirection.LowerIsBetter));
    }

    [Fact]
    public void TheGradeSheetGivesTheDerivedSubjectItsSourcesCuts()
    {
        var sheet = GradeBandRule.BuildGradeSheet().ToDictionary(r => r.SubjectId);
        Assert.Equal(SubjectCatalog.Shared.Count, sheet.Count);
        Assert.True(sheet["B2"].IsDerived);
        // The derived B2 reuses B1's conditions, and B1's D condition reads above 450 ms.
        Assert.Equal(sheet["B1"].Conditions, sheet["B2"].Conditions);
        Assert.Equal("> 450 ms", sheet["B1"].Conditions[0]);
        Assert.All(sheet["A1"].Conditions, c => Assert.Equal(CopyBook.Shared.L("brief.sourceValues")[1], c));
    }
}
