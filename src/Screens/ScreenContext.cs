/*
 * Bundles the assessment session with two host callbacks, one saving text under a default file
 * name and one taking a string for the grade sheet, for every screen view's build.
 */
namespace VeltaRex.Screens;

/// <summary>
/// 全部页面视图共用的构建上下文。
/// </summary>
public sealed class ScreenContext
{
    public ScreenContext(
        AssessmentSession session,
        Func<string, string, Task> saveText,
        Func<string, Task> openGradeSheet)
    {
        Session = session;
        SaveText = saveText;
        OpenGradeSheet = openGradeSheet;
    }

    /// <summary>可变会话状态；视图持有引用而非副本。</summary>
    public AssessmentSession Session { get; }

    /// <summary>(defaultFileName, content)：触发系统 save-as 选择。</summary>
    public Func<string, string, Task> SaveText { get; }

    /// <summary>复制被试入场成绩单。</summary>
    public Func<string, Task> OpenGradeSheet { get; }
}
