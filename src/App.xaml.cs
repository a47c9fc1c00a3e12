/*
 * Evaluates each shared catalog and store before any UI exists, activates the capture, feedback
 * and report archive services, and reads an optional starting stage from the command line. It then
 * creates and shows the main window, whose constructor reads the static InitialStage.
 */
using Microsoft.UI.Xaml;
using VeltaRex.Capture;
using VeltaRex.Compliance;
using VeltaRex.Contracts;
using VeltaRex.Feedback;
using VeltaRex.ReportArchive;
using VeltaRex.RetestCompare;
using VeltaRex.Subjects;

namespace VeltaRex;

public partial class App : Application
{
    public static Window? MainWindow { get; private set; }

    public static string? InitialStage { get; private set; }

    public App()
    {
        InitializeComponent();
    }

    protected override void OnLaunched(LaunchActivatedEventArgs args)
    {
        _ = SpecLoader.Shared;
        _ = CopyBook.Shared;
        _ = SubjectCatalog.Shared;
        _ = CueCatalog.Shared;
        RawCapture.Shared.Activate();
        FeedbackController.Shared.Activate();
        ReportArchive.ReportArchive.Shared.Activate();
        _ = PrivacyStore.Shared;
        _ = RetestStatus.Shared;
        // This must run before the window is built, because the MainWindow constructor reads
        // InitialStage.
        InitialStage = ParseStage(Environment.GetCommandLineArgs());
        var window = new MainWindow();
        MainWindow = window;
        window.Activate();
    }

    /// <summary>
    /// Returns the text after the first ordinal, case-sensitive "--stage=" argument that equals
    /// some Phase's Spec(). For example, "--stage=zzz" with no matching Phase is skipped and
    /// scanning continues. If nothing matches, it returns null.
    /// </summary>
    private static string? ParseStage(string[] argv)
    {
        foreach (var arg in argv)
        {
            if (arg.StartsWith("--stage=", StringComparison.Ordinal))
            {
                string v = arg["--stage=".Length..];
                foreach (var p in Enum.GetValues<Phase>())
                {
                    if (p.Spec() == v)
                    {
                        return v;
                    }
                }
            }
        }
        return null;
    }
}
