/*
 * Builds the brief screen for the subject in S.Current, with a kicker, title, domain icon,
 * preparation and rationale notes, line and source metadata, and start and skip buttons. When
 * S.Current is null, every subject-derived text falls back to an empty string and no voice clip
 * plays. DomainIconFile picks the icon by scanning the spec's asset image list.
 */
using System;
using Microsoft.UI.Xaml;
using VeltaRex.DesignSystem;
using VeltaRex.Subjects;

namespace VeltaRex.Screens;

public sealed class BriefView : ScreenViewBase
{
    protected override VeltaRex.Contracts.Phase Phase => VeltaRex.Contracts.Phase.Brief;

    protected override Microsoft.UI.Xaml.FrameworkElement Compose()
    {
        var subject = S.Current;
        // info is null whenever subject is null, so each later info?. read yields "" instead of
        // throwing.
        var info = subject is null ? null : SubjectBriefInfo.Build(subject);
        var size = SpecNumber("brief.icon", "size", DesignTokens.Shared.MinHit);
        var icon = Reg(Ds.AssetImage("brief.icon", subject is null ? "" : DomainIconFile(subject.Domain), size), "brief.icon");
        if (subject is not null)
        {
            // The clip name comes from the subject id: id "A3" gives "vo-A3.wav". It plays on
            // every Compose call that has a subject.
            Feedback.SoundEngine.Shared.PlayVoice($"vo-{subject.Id}.wav");
        }
        return V(
            Kicker("brief.kicker", subject is null ? "" : C.BriefKicker(subject.Id, subject.Domain)),
            Title("brief.title", info?.Name ?? "", "title1"),
            icon,
            Note("brief.prep", info?.Prep ?? ""),
            Note("brief.why", info?.Why ?? ""),
            Body("brief.noBand", C.T("brief.noBand"), "callout"),
            Meta("brief.line", C.T("brief.lineLabel"), info?.LineLabel ?? ""),
            Meta("brief.source", C.T("brief.sourceLabel"), info?.SourceLabel ?? ""),
            H(
                Btn("brief.start", C.T("brief.start"), S.StartSubject).Control,
                Btn("brief.skip", C.T("brief.skip"), S.SkipSubject, primary: false).Control));
    }

    private string DomainIconFile(string domain)
    {
        // The first image in array order wins if its usage starts with the domain, ignoring case,
        // and its file resolves as an image. An empty domain matches every usage.
        foreach (var image in Spec.Assets.RootElement.GetProperty("images").EnumerateArray())
        {
            var usage = image.GetProperty("usage").GetString() ?? "";
            if (usage.StartsWith(domain, StringComparison.OrdinalIgnoreCase) &&
                Resources.ResourceLocator.HasImage(image.GetProperty("file").GetString() ?? ""))
            {
                return image.GetProperty("file").GetString()!;
            }
        }
        // If no entry matches, the element's own configured asset is used.
        return AssetForElement("brief.icon");
    }
}
