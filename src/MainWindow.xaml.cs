/*
 * Sizes the window from the shell settings in the screen spec and creates an assessment session
 * seeded with the launch stage. It passes that session, plus save and grade-sheet callbacks, to
 * AppShell, which fills the named XAML regions. Each session Changed event triggers a full shell
 * refresh.
 */
using System.Text.Json;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using VeltaRex.Contracts;
using VeltaRex.Screens;
using VeltaRex.Shell;

namespace VeltaRex;

/// <summary>
/// Main window: AppShell owns chrome regions and mounts screens.
/// </summary>
public sealed partial class MainWindow : Window
{
    private readonly AppShell _shell;

    public MainWindow()
    {
        InitializeComponent();
        Title = CopyBook.Shared.ProductName;
        ApplyWindowMetrics();

        var session = new AssessmentSession(App.InitialStage);
        var context = new ScreenContext(session, SaveTextAsync, OpenGradeSheetAsync);
        _shell = new AppShell(
            session,
            context,
            Root,
            BackdropLayer,
            HeaderHost,
            SidebarHost,
            ContentHost,
            FooterHost,
            HudLayer);
        // The handler is attached before the first Refresh, so no later session change misses a
        // redraw.
        session.Changed += () => _shell.Refresh();
        _shell.Refresh();
    }

    private void ApplyWindowMetrics()
    {
        // The JSON lookups throw if shell.window or any of the four size keys is missing or not an
        // integer. The minimum sizes constrain Root, while the default size resizes the native
        // window, which is skipped when no AppWindow is found.
        var window = SpecLoader.Shared.Screens.RootElement.GetProperty("shell").GetProperty("window");
        int width = window.GetProperty("defaultWidth").GetInt32();
        int height = window.GetProperty("defaultHeight").GetInt32();
        Root.MinWidth = window.GetProperty("minWidth").GetInt32();
        Root.MinHeight = window.GetProperty("minHeight").GetInt32();
        IntPtr handle = WinRT.Interop.WindowNative.GetWindowHandle(this);
        var appWindow = AppWindow.GetFromWindowId(Microsoft.UI.Win32Interop.GetWindowIdFromWindow(handle));
        appWindow?.Resize(new Windows.Graphics.SizeInt32(width, height));
    }

    /// <summary>
    /// Offers a single file-type choice taken from the suggested name. For example, "report.csv"
    /// offers only .csv, and a name without an extension falls back to .txt. If the user cancels
    /// the picker, nothing is written.
    /// </summary>
    private async Task SaveTextAsync(string suggestedFileName, string content)
    {
        var picker = new Windows.Storage.Pickers.FileSavePicker
        {
            SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary,
            SuggestedFileName = suggestedFileName
        };
        string ext = Path.GetExtension(suggestedFileName);
        if (string.IsNullOrEmpty(ext))
        {
            ext = ".txt";
        }
        picker.FileTypeChoices.Add(CopyBook.Shared.SavePanelTitle, new List<string> { ext });
        // In a desktop WinUI app, the picker must be tied to the window handle before it is shown.
        IntPtr handle = WinRT.Interop.WindowNative.GetWindowHandle(this);
        WinRT.Interop.InitializeWithWindow.Initialize(picker, handle);
        var file = await picker.PickSaveFileAsync();
        if (file is not null)
        {
            await Windows.Storage.FileIO.WriteTextAsync(file, content);
        }
    }

    private async Task OpenGradeSheetAsync(string viewName)
    {
        // XamlRoot ties the dialog to this window's visual tree; without it, ShowAsync has nowhere
        // to display it.
        var dialog = new ContentDialog
        {
            Title = CopyBook.Shared.T("checkIn.gradeLink"),
            Content = Screens.GradeSheetView.Build(viewName),
            CloseButtonText = CopyBook.Shared.T("privacy.cancel"),
            XamlRoot = Root.XamlRoot
        };
        await dialog.ShowAsync();
    }

    /// <summary>
    /// Joins the shell's diagnostics, its audit of every screen and three feature-slice audits into
    /// one string separated by " | ".
    /// </summary>
    public string Diagnostics() =>
        _shell.Diagnostics() + " | " +
        _shell.AuditAllScreens() + " | feedback{" + Features.Feedback.FeedbackSlice.Audit() + "} | " +
        "capture{" + Features.Capture.CaptureSlice.Audit() + "} | " +
        "grading{" + Features.Grading.GradingSlice.Audit() + "}";
}
