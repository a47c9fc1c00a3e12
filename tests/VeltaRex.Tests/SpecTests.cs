/*
 * Consistency tests between the loaded specs and the code built on them. They cover catalog
 * counts, enum coverage of phases and trial kinds, copy book lookups, design tokens and screen
 * element audits. Expected values mostly come from the spec files themselves, so a spec change and
 * its consumer must move together.
 */
using VeltaRex.Contracts;
using VeltaRex.DesignSystem;
using VeltaRex.Shell;
using VeltaRex.Subjects;
using VeltaRex.Tasks;

namespace VeltaRex.Tests;

public class SpecTests
{
    static SystemSpec Spec => SpecLoader.Shared.System;

    [Fact]
    public void TheCatalogAgreesWithTheSpecsCounts()
    {
        Assert.Equal(Spec.ExamineeSubjectCount, SubjectCatalog.Shared.Examinee.Count);
        Assert.Equal(Spec.DerivedSubjectCount, SubjectCatalog.Shared.Derived.Count);
        // The enum values must match flow.phases one to one and in the same order, so adding a
        // phase on only one side fails here.
        Assert.Equal(Enum.GetValues<Phase>(), Spec.Phases.Select(p => PhaseX.Parse(p.Phase)));
        Assert.Equal(Enum.GetValues<TrialKind>(), Spec.TrialKinds.Select(k => TrialKindX.Parse(k.Kind)));
        Assert.True(TrialKindRouter.AllDeclared());
        Assert.All(Spec.SubjectCatalog, s => Assert.True(s.Cuts is null || s.HasCuts));
    }

    [Fact]
    public void TheCopyMatchesTheSpecAndThrowsOnAMissingPath()
    {
        var c = CopyBook.Shared;
        Assert.True(c.HonestyMatchesSpec());
        Assert.All(Enum.GetValues<Phase>(), p => Assert.NotEmpty(c.StatusWord(p)));
        Assert.Equal("有效 6 / 8", c.ValidityOk(6, 8));
        // Unknown paths throw instead of yielding empty text.
        Assert.Throws<InvalidOperationException>(() => c.T("report.missing"));
        Assert.Throws<InvalidOperationException>(() => c.L("shell.status.missing"));
        Assert.Throws<InvalidOperationException>(() => c.T("shell.status.0"));
    }

    [Fact]
    public void TheBackdropVeilComesFromTheMeasuringOrNonMeasuringSection()
    {
        var cinematic = SpecLoader.Shared.Design.RootElement.GetProperty("cinematic");
        Assert.Equal(cinematic.GetProperty("measuring").GetProperty("veil-dark").GetDouble(), DesignTokens.Shared.VeilOpacity(true));
        Assert.Equal(cinematic.GetProperty("nonMeasuring").GetProperty("veil-light").GetDouble(), DesignTokens.Shared.VeilOpacity(false));
    }

    [Fact]
    public void EveryScreensElementsAreAuditedAgainstItsSpec()
    {
        var ids = SpecLoader.Shared.ElementIds(Phase.Privacy).ToList();
        Assert.EndsWith("missing=[]; extra=[]", ScreenElementAudit.Verify(Phase.Privacy, ids));
        // Dropping the first id and adding an unknown one is reported as priv.kicker missing and
        // priv.other extra.
        Assert.EndsWith("missing=[priv.kicker]; extra=[priv.other]",
            ScreenElementAudit.Verify(Phase.Privacy, ids.Skip(1).Append("priv.other")));
        Assert.DoesNotContain("NOT_REGISTERED",
            ScreenElementAudit.VerifyAll(Enum.GetValues<Phase>().ToDictionary(p => p, p => SpecLoader.Shared.ElementIds(p))));
    }
}
