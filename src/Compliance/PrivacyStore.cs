using System.Text.Json;
using System.Text.Json.Serialization;
using VeltaRex.Capture;
using VeltaRex.Contracts;

namespace VeltaRex.Compliance;

/// <summary>
/// 本地数据的存取与擦除：同意记录、成绩单与原始导出都落在采集归档根下；
/// 收到 DataErasureRequested 时删除归档根下的全部文件（同意、采集、报告、成绩单）。
/// </summary>
public sealed class PrivacyStore
{
    /// <summary>
    /// Created on first access, which also subscribes the erasure handler, so App.OnLaunched only
    /// needs to touch Shared.
    /// </summary>
    public static PrivacyStore Shared { get; } = new();

    private static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() },
    };

    private PrivacyStore()
    {
        DomainEventBus.Shared.Subscribe(e =>
        {
            if (e is DataErasureRequested) Erase();
        });
    }

    private static string Root => RawCapture.Shared.ArchiveRoot;

    public void SaveConsent(ConsentRecord record) =>
        File.WriteAllText(Path.Combine(Root, $"consent-{record.CandidateId}.json"), JsonSerializer.Serialize(record, Json));

    /// <summary>
    /// Written before AssessmentCompleted is emitted, so RawCapture.Finish hashes this file into
    /// runEnd and the run meta.
    /// </summary>
    public void SaveScorecard(Scorecard card) =>
        new CaptureWriter(Root).WriteScorecard(JsonSerializer.Serialize(card, Json));

    /// <summary>原始导出：候选人与每个被试的结局（原始值、单位、显示、有效性、逐试次值）。</summary>
    public string ExportJson(IReadOnlyDictionary<string, SubjectOutcome> outcomes, CandidateRef candidate) =>
        JsonSerializer.Serialize(new { candidate, outcomes }, Json);

    public int StoredFileCount() => RawCapture.Shared.StoredFileCount();

    /// <summary>
    /// Deletes files only; the folders stay, so the capture writer can keep appending afterwards.
    /// </summary>
    private static void Erase()
    {
        if (!Directory.Exists(Root)) return;
        foreach (var file in Directory.GetFiles(Root, "*", SearchOption.AllDirectories)) File.Delete(file);
    }
}
