/*
 * Immutable record of a user-chosen report archive export: written flag, path, timestamp, and a
 * state that defaults to PENDING.
 */
namespace VeltaRex.ReportArchive;

/// <summary>
/// 报告归档导出的状态。报告归档是用户主动选择的另存导出。
/// </summary>
public sealed class ArchiveStatus
{
    /// <summary>是否已写出归档。</summary>
    public bool Written { get; init; }
    public string Path { get; init; } = "";
    public string Timestamp { get; init; } = "";
    public string State { get; init; } = "PENDING";
}
