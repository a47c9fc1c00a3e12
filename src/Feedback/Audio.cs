/*
 * Loads sound cues and their triggers from the feedback spec, turns domain events and phase edges
 * into cue playback, and plays it through Windows MediaPlayer. FeedbackController subscribes to
 * the domain event bus once. For each event or phase edge it finds every catalog trigger whose
 * event and action both match, logs it and hands the cue to SoundEngine. SoundEngine resolves cues
 * to files through CueCatalog and keeps one looping background player plus one player per one-shot
 * cue. It also reads a measuring flag, set by phase edges, to pick volumes. Each class is a
 * process-wide singleton.
 */
using System.Text.Json;
using VeltaRex.Contracts;
using VeltaRex.Resources;
using Windows.Media.Core;
using Windows.Media.Playback;

namespace VeltaRex.Feedback
{
    public sealed class CueDef { public string Cue { get; init; } = ""; public string File { get; init; } = ""; public bool Loop { get; init; } public string Usage { get; init; } = ""; }
    public sealed class TriggerDef { public string Event { get; init; } = ""; public string Cue { get; init; } = ""; public string Action { get; init; } = ""; }

    public sealed class CueCatalog
    {
        public static CueCatalog Shared { get; } = new();
        public IReadOnlyList<CueDef> Cues { get; }
        public IReadOnlyList<TriggerDef> Triggers { get; }

        /// <summary>
        /// Reads the assets and triggers arrays once, when Shared is first touched. A missing
        /// property or a non-boolean loop value throws from System.Text.Json, and that exception
        /// surfaces on first access to Shared.
        /// </summary>
        private CueCatalog()
        {
            var j = SpecLoader.Shared.Feedback.RootElement;
            Cues = j.GetProperty("assets").EnumerateArray().Select(e => new CueDef
            {
                Cue = e.GetProperty("cue").GetString() ?? "",
                File = e.GetProperty("file").GetString() ?? "",
                Loop = e.GetProperty("loop").GetBoolean(),
                Usage = e.GetProperty("usage").GetString() ?? "",
            }).ToList();
            Triggers = j.GetProperty("triggers").EnumerateArray().Select(e => new TriggerDef
            {
                Event = e.GetProperty("event").GetString() ?? "",
                Cue = e.GetProperty("cue").GetString() ?? "",
                Action = e.GetProperty("action").GetString() ?? "",
            }).ToList();
        }

        /// <summary>
        /// Returns the first cue with an exact, case-sensitive name match, so a duplicated cue name
        /// resolves to its earlier entry.
        /// </summary>
        public CueDef? Find(string cue) => Cues.FirstOrDefault(c => c.Cue == cue);
        /// <summary>
        /// Null means either the cue is not declared or its file is absent on disk; callers treat
        /// both the same way.
        /// </summary>
        public string? SoundPath(string cue)
        {
            var f = Find(cue);
            if (f == null) return null;
            var path = ResourceLocator.SoundPath(f.File);
            return File.Exists(path) ? path : null;
        }

        /// <summary>
        /// True for an empty cue list; otherwise each cue name must appear in at least one trigger.
        /// </summary>
        public bool AllCueTriggered() => Cues.All(c => Triggers.Any(t => t.Cue == c.Cue));
        /// <summary>True when every declared cue has its sound file present.</summary>
        public bool AllAssetsPresent() => Cues.All(c => ResourceLocator.HasSound(c.File));
    }

    /// <summary>Maps phase and domain-event edges to sound cues.</summary>
    public sealed class FeedbackController
    {
        public static FeedbackController Shared { get; } = new();
        private readonly SoundEngine _sound = SoundEngine.Shared;
        private Guid? _token;
        private readonly List<string> _triggerLog = new();

        private FeedbackController() { }

        public IReadOnlyList<string> TriggerLog => _triggerLog;

        /// <summary>
        /// The stored subscription token makes repeated calls no-ops, so the handler is registered
        /// only once.
        /// </summary>
        public void Activate()
        {
            if (_token != null) return;
            _token = DomainEventBus.Shared.Subscribe(OnDomainEvent);
            // Preload only checks whether the bgm file exists and logs the result; no player is
            // created.
            _sound.Preload("bgm");
        }

        /// <summary>
        /// Events not listed here fall through the switch and play nothing.
        /// </summary>
        private void OnDomainEvent(DomainEvent e)
        {
            switch (e)
            {
                case AssessmentStarted: Trigger("assessmentStarted", "startLoop"); break;
                case AssessmentCompleted: Trigger("assessmentCompleted", "playOnce"); break;
                case DataErasureRequested: Trigger("dataErasureRequested", "stop"); break;
            }
        }

        /// <summary>brief → running: enter measurement mode and play the edge cue.</summary>
        public void OnEnterRunning()
        {
            _sound.SetMeasuring(true);
            Trigger("phase.brief→running", "playOnce");
        }

        /// <summary>running → result: leave measurement mode and play the edge cue.</summary>
        public void OnLeaveRunning()
        {
            _sound.SetMeasuring(false);
            Trigger("phase.running→result", "playOnce");
        }

        public void OnTrial(bool correct) => Trigger(correct ? "trial.correct" : "trial.wrong", "playOnce");

        /// <summary>
        /// Fires every trigger whose event and action both equal the arguments, so one edge may
        /// play several cues. The action given here, not the cue's loop flag, picks StartLoop, Stop
        /// or PlayOnce.
        /// </summary>
        private void Trigger(string eventName, string action)
        {
            foreach (var t in CueCatalog.Shared.Triggers)
            {
                if (t.Event != eventName || t.Action != action) continue;
                _triggerLog.Add($"{DateTime.UtcNow:o} event={eventName} cue={t.Cue} action={t.Action}");
                switch (action)
                {
                    case "startLoop": _sound.StartLoop(t.Cue); break;
                    case "stop": _sound.Stop(); break;
                    default: _sound.PlayOnce(t.Cue); break;
                }
            }
        }
    }

    /// <summary>Cue playback over MediaPlayer. Each cue keeps its own player;
    /// measurement mode mutes the loop and lowers one-shot cues. Playback
    /// failures and missing assets are logged, never a crash.</summary>
    public sealed class SoundEngine
    {
        public static SoundEngine Shared { get; } = new();
        private readonly Dictionary<string, MediaPlayer> _players = new();
        private MediaPlayer? _bgm;
        private bool _measuring;
        private readonly List<string> _log = new();
        private SoundEngine() { }

        public IReadOnlyList<string> PlaybackLog => _log;
        /// <summary>
        /// The loop is silent while measuring and at 0.25 otherwise; one-shot volume is chosen
        /// separately in PlayOnce.
        /// </summary>
        public void SetMeasuring(bool measuring) { _measuring = measuring; if (_bgm != null) _bgm.Volume = measuring ? 0.0 : 0.25; }

        /// <summary>Voice cue on a dedicated player layered above the loop,
        /// which is ducked outside measurement mode. Missing assets stay silent.</summary>
        public void PlayVoice(string fileName)
        {
            var path = ResourceLocator.SoundPath(fileName);
            if (!File.Exists(path)) return;
            try
            {
                // Ducks the loop to 0.05, where it stays until SetMeasuring assigns a volume
                // again.
                if (_bgm != null && !_measuring) _bgm.Volume = 0.05;
                // Failures such as a path that cannot form a Uri are caught below and logged as
                // error.
                var p = new MediaPlayer { Source = MediaSource.CreateFromUri(new Uri(path)), Volume = 0.8 };
                // The previous voice player is disposed, which stops it, before this one replaces it.
                if (_players.TryGetValue("voice", out var old)) old.Dispose();
                _players["voice"] = p;
                p.Play();
            }
            catch (Exception ex) { Log(fileName, "error", ex.GetType().Name); /* voice is flavor, never a blocker */ }
        }

        public void Preload(string cue)
        {
            var path = CueCatalog.Shared.SoundPath(cue);
            Log(cue, path == null ? "preload-missing" : "preload-ready");
        }

        public void StartLoop(string cue = "bgm")
        {
            // Returns early whenever a loop player exists, even if a different cue is asked for.
            if (_bgm != null) return;
            var path = CueCatalog.Shared.SoundPath(cue);
            if (path == null) { Log(cue, "skip", "asset-missing"); return; }
            try
            {
                _bgm = new MediaPlayer { Source = MediaSource.CreateFromUri(new Uri(path)), IsLoopingEnabled = true, Volume = 0.25 };
                _bgm.Play();
                Log(cue, "startLoop", loop: true);
            }
            catch (Exception ex) { Log(cue, "error", ex.GetType().Name); }
        }

        public void Stop()
        {
            if (_bgm == null) return;
            // Pause failures are ignored. The player is disposed and the reference cleared, so the
            // next StartLoop builds a new player.
            try { _bgm.Pause(); } catch { }
            _bgm.Dispose();
            _bgm = null;
            Log("bgm", "stop");
        }

        public void PlayOnce(string cue)
        {
            var path = CueCatalog.Shared.SoundPath(cue);
            if (path == null) { Log(cue, "skip", "asset-missing"); return; }
            try
            {
                // One-shot cues play at 0.25 during measurement and at 0.45 otherwise.
                var p = new MediaPlayer { Source = MediaSource.CreateFromUri(new Uri(path)), IsLoopingEnabled = false, Volume = _measuring ? 0.25 : 0.45 };
                // Keeps one player per cue: the one from an earlier play of the same cue is disposed.
                if (_players.TryGetValue(cue, out var old)) old.Dispose();
                _players[cue] = p;
                p.Play();
                // neutral is logged as true only for the trialWrong cue.
                Log(cue, "playOnce", neutral: cue == "trialWrong");
            }
            catch (Exception ex) { Log(cue, "error", ex.GetType().Name); }
        }

        public void TrialWrong() => PlayOnce("trialWrong");

        public void TrialCorrect() => PlayOnce("trialCorrect");

        /// <summary>
        /// Trim drops the trailing space left when note is empty.
        /// </summary>
        private void Log(string cue, string action, string note = "", bool loop = false, bool neutral = false)
            => _log.Add($"{DateTime.UtcNow:o} cue={cue} action={action} loop={loop} measuring={_measuring} neutral={neutral} {note}".Trim());
    }
}
