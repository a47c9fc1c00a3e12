/*
 * Converts spec strings to enums for flow phases, line sources and page states. Each Parse is an
 * exact, case-sensitive match that falls back to one default member, so an unknown or null string
 * never throws. PhaseX.Spec turns a Phase back into its spec spelling.
 */
using System.Text.Json;

namespace VeltaRex.Contracts
{
    /// <summary>
    /// system.json flow.phases[*].id 是密封字符串枚举:契约只映射已知取值,未知按首项兜底。
    /// </summary>
    public enum Phase
    {
        /// <summary>
        /// CopyBook.StatusWord indexes the shell.status copy array by this ordinal, so reordering
        /// or inserting members shifts which word each phase shows.
        /// </summary>
        CheckIn, Consent, Calibration, Brief, Running, Result, Report,
        Guardian, Retest, Privacy,
    }

    public static class PhaseX
    {
        public static Phase Parse(string name) => name switch
        {
            "checkIn" => Phase.CheckIn,
            "consent" => Phase.Consent,
            "calibration" => Phase.Calibration,
            "brief" => Phase.Brief,
            "running" => Phase.Running,
            "result" => Phase.Result,
            "report" => Phase.Report,
            "guardian" => Phase.Guardian,
            "retest" => Phase.Retest,
            "privacy" => Phase.Privacy,
            _ => Phase.CheckIn,
        };

        /// <summary>
        /// Round-trips Parse for every declared member. The default arm is reached only by
        /// out-of-range casts such as (Phase)42.
        /// </summary>
        public static string Spec(this Phase p) => p switch
        {
            Phase.CheckIn => "checkIn",
            Phase.Consent => "consent",
            Phase.Calibration => "calibration",
            Phase.Brief => "brief",
            Phase.Running => "running",
            Phase.Result => "result",
            Phase.Report => "report",
            Phase.Guardian => "guardian",
            Phase.Retest => "retest",
            Phase.Privacy => "privacy",
            _ => "checkIn",
        };

        /// <summary>
        /// Running is the only phase counted as measuring.
        /// </summary>
        public static bool IsMeasuring(this Phase p) => p == Phase.Running;
    }

    /// <summary>
    /// 线路来源 L1–L4;未知取值按 L1 兜底。
    /// </summary>
    public enum LineSource { L1, L2, L3, L4 }

    public static class LineSourceX
    {
        /// <summary>
        /// Lowercase "l2" or an empty string also falls back to L1.
        /// </summary>
        public static LineSource Parse(string s) => s switch
        {
            "L2" => LineSource.L2,
            "L3" => LineSource.L3,
            "L4" => LineSource.L4,
            _ => LineSource.L1,
        };
    }

    /// <summary>
    /// 页面状态。empty/loading/offline/error/permission/end/zero/feedback 是规约化词表;
    /// 未知取值按 Normal 处理。
    /// </summary>
    public enum PageState { Normal, Empty, Loading, Offline, Error, Permission, End, Zero, Feedback, PartialData }

    public static class PageStateX
    {
        /// <summary>
        /// No string maps to PartialData, so this Parse never returns it, and "normal" reaches
        /// Normal through the fallback.
        /// </summary>
        public static PageState Parse(string s) => s switch
        {
            "empty" => PageState.Empty,
            "loading" => PageState.Loading,
            "offline" => PageState.Offline,
            "error" => PageState.Error,
            "permission" => PageState.Permission,
            "end" => PageState.End,
            "zero" => PageState.Zero,
            "feedback" => PageState.Feedback,
            _ => PageState.Normal,
        };
    }
}
