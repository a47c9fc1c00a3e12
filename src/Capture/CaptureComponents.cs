using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace VeltaRex.Capture
{
    /// <summary>
    /// The parts a subject's metric is computed from, written into its subjectSummary line.
    /// SourceSubjectId stays empty unless the subject is derived from another one.
    /// </summary>
    public sealed class CaptureComponents
    {
        [JsonPropertyName("sourceSubjectId")] public string SourceSubjectId { get; set; } = "";
        [JsonPropertyName("trialRTs")] public List<double?> TrialRTs { get; } = new List<double?>();
        [JsonPropertyName("correct")] public int Correct { get; set; }
        [JsonPropertyName("wrong")] public int Wrong { get; set; }
        [JsonPropertyName("totalTrials")] public int TotalTrials { get; set; }
        [JsonPropertyName("roundRTs")] public List<List<double>> RoundRTs { get; } = new List<List<double>>();
    }
}
