/*
 * Draws a subject's answer board as a grid of tappable cells sized from the spec, or only a hint
 * note for non-interactive kinds. Each finished response is reported through Answered as
 * correctness plus an optional number. Taps go to one of three modes: a visual-search probe for
 * unordered Grid subjects, a multi-bout memory task for D1, or a default one-tap answer. The probe
 * times its reveal and timeout with Task.Delay and posts back through the UI thread's
 * DispatcherQueue. The _searchGen counter lets such a callback see that the board has moved on and
 * drop itself.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using VeltaRex.Contracts;
using VeltaRex.DesignSystem;
using VeltaRex.Feedback;
using static VeltaRex.DesignSystem.Ds;

namespace VeltaRex.Tasks;

/// <summary>
/// 受试者任务的呈现面——客户区里的画面。方块网格本身就是一条受试者任务的
/// 形状；标准的一轮一轮由 TrialEngine 统一推进（开始呈现 → 作答 → 下一轮呈现）。
/// 格子数等参数来自规约；本面板只把它们画出来。
/// </summary>
public sealed class TrialView
{
    static DesignTokens T => DesignTokens.Shared;

    public event Action<bool, double?> Answered;   // (正确?, 时间ms?)
    private readonly SubjectSpec _spec;

    public TrialView(SubjectSpec spec)
    {
        _spec = spec;
        Control = Build(spec);
    }

    public FrameworkElement Control { get; }

    readonly List<Border> _cells = new();
    readonly List<TextBlock> _labels = new();
    readonly Random _rng = new();
    /// <summary>
    /// In _phase, 0 waits for a solid square to be tapped, 1 waits for the reveal, and 2 is the
    /// search for the target. _searchGen is bumped on every deal, arm, hit and timeout, so delayed
    /// callbacks can tell they are stale.
    /// </summary>
    int _phase, _searchGen;
    long _searchTick;
    int[] _kinds = Array.Empty<int>();   // 0 实心方块 1 圆 2 空心方块
    /// <summary>
    /// -1 means no cell is armed or targeted yet.
    /// </summary>
    int _target = -1, _armed = -1;
    bool _probe, _motHidden;

    // 运动记忆（D1）：点亮若干目标色块，遮住后重现，连续多组
    readonly HashSet<int> _motTargets = new(), _motSelected = new();
    /// <summary>
    /// Running totals across bouts, cleared after each reported set.
    /// </summary>
    int _motBout, _motHits, _motFa;
    Button _motButton;

    FrameworkElement Build(SubjectSpec spec)
    {
        var panel = VStack(Space("s3"));
        // 题型标签
        panel.Children.Add(Caption("run.kind", spec.TrialKind, "Ink3"));

        panel.Children.Add(BuildBoard(spec));
        if (spec.Id == "D1")   // 遮住并作答 = 同一确认键，换标签
        {
            _motButton = new Button { Content = "遮住并作答",
                Margin = new Thickness(0, 12, 0, 0) };
            _motButton.Click += (_, _) => MotConfirm();
            panel.Children.Add(_motButton);
            // Deals the first bout at once, so targets are lit when the board appears.
            DealMot();
        }
        return panel.Id("run.canvas");
    }

    UIElement BuildBoard(SubjectSpec spec)
    {
        var kind = spec.Kind;
        if (!kind.IsInteractive())
            // 派生项没有自己的作答区，只显示操作说明
            return NoteBox("run.derived", TrialEngine.HintFor(spec.TrialKind));
        int n = CellCount(spec, kind);
        var grid = new Grid { HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Center };
        // At most 5 columns, roughly square: 25 cells give 5×5. 8 cells give ceil(√8)=3 columns
        // and ceil(8/3)=3 rows, and 40 cells give 5 columns and 8 rows.
        int columns = Math.Min(5, Math.Max(1, (int)Math.Ceiling(Math.Sqrt(n))));
        int rows = Math.Max(1, (int)Math.Ceiling(n / (double)columns));
        for (int c = 0; c < columns; c++) grid.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        for (int r = 0; r < rows; r++) grid.RowDefinitions.Add(new() { Height = GridLength.Auto });
        // 无序的网格项走探测脚本（位置随机发牌）
        _probe = spec.Kind == TrialKind.Grid && !spec.BoolParam("ordered", true);
        for (int i = 0; i < n; i++)
        {
            var cell = new Border
            {
                Width = 56, Height = 56, MinWidth = T.MinHit, MinHeight = T.MinHit,
                Margin = new Thickness(Space("s1")),
                Background = T.Brush("Field"),
                BorderBrush = T.Brush("Line"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(T.Radius("small")),
            };
            var label = Caption("run.cell." + i, CellCaption(spec, i), "Ink");
            cell.Child = label;
            _labels.Add(label);
            // Copied per iteration so each handler captures its own cell index rather than the
            // shared loop variable.
            int index = i;
            cell.PointerPressed += (_, _) => OnCell(index);
            Grid.SetRow(cell, i / columns);
            Grid.SetColumn(cell, i % columns);
            cell.Id("run.cell." + i);
            _cells.Add(cell);
            grid.Children.Add(cell);
        }
        if (_probe) DealProbe();
        // Scales the grid down to fit but never up, and caps it at 480 units tall.
        var board = new Viewbox { Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform,
            StretchDirection = StretchDirection.DownOnly,
            HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Stretch,
            MaxHeight = 480 };
        board.Child = grid;
        return board;
    }

    /// <summary>
    /// 格子数来自规约的 count / length 等参数；没给时回退到该题型的默认值。
    /// </summary>
    static int CellCount(SubjectSpec s, TrialKind kind) => kind switch
    {
        TrialKind.Grid => Math.Max(1, s.IntParam("count", 25)),
        TrialKind.Reaction => Math.Max(1, s.IntParam("options", 1)),
        TrialKind.DotSelect => Math.Max(1, s.IntParam("count", 8)),
        TrialKind.Board => Math.Max(1, s.IntParam("cells", 16)),
        TrialKind.Sequence => Math.Max(1, s.IntParam("length", 5)),
        TrialKind.DualTask => Math.Max(1, s.IntParam("trials", 16)),
        TrialKind.Interference => Math.Max(1, s.IntParam("trials", 20)),
        TrialKind.Sat => Math.Max(1, s.IntParam("trials", 16)),
        TrialKind.Rotation => Math.Max(1, s.IntParam("trials", 12)),
        TrialKind.Rhythm => Math.Max(1, s.IntParam("beats", 12)),
        TrialKind.Bimanual => Math.Max(1, s.IntParam("trials", 20)),
        TrialKind.AudioPan => Math.Max(1, s.IntParam("trials", 20)),
        TrialKind.Pattern => Math.Max(1, s.IntParam("trials", 8)),
        TrialKind.Tracking => 1,
        _ => 1,
    };

    public void ResetCells()
    {
        // A probe board is re-dealt with a new layout; other boards only get their colours
        // restored, and labels stay as they are.
        if (_probe) { DealProbe(); return; }
        foreach (var c in _cells)
        {
            c.Background = T.Brush("Field");
            c.BorderBrush = T.Brush("Line");
        }
    }

    /// <summary>格子上显示的内容：D1 是它自己的，其余按题型取。</summary>
    string CellCaption(SubjectSpec spec, int i)
    {
        // Checked first, so unordered grids start as solid squares until PaintProbe writes the
        // dealt shapes.
        if (_probe) return "■";                                     // 探测脚本
        if (spec.Id == "D1") return "●";                            // 运动记忆色块
        return spec.Kind switch
        {
            TrialKind.Grid when spec.BoolParam("ordered", true) => (i + 1).ToString(),
            TrialKind.Rotation => "R/M",
            TrialKind.AudioPan => i % 2 == 0 ? "L" : "R",   // 左右耳标记
            TrialKind.Bimanual => i % 2 == 0 ? "L" : "R",   // 左右手标记
            TrialKind.Rhythm => "·",
            _ => (i + 1).ToString(),
        };
    }

    void OnCell(int index)
    {
        // Probe mode is checked before D1. Only other boards reach the default answer, which
        // reports no time of its own.
        if (_probe) { ProbeTap(index); return; }
        if (_spec.Id == "D1") { MotTap(index); return; }
        bool hit = index == 0;     // 自测用的占位判据：一键 = 命中第一格
        var c = _cells[index];
        c.Background = T.Brush(hit ? "OkSoft" : "LineSoft");
        c.BorderBrush = T.Brush(hit ? "Ok" : "Line");
        Answered?.Invoke(hit, null);
    }

    // —— 探测脚本：每轮随机发牌（圆与实心方块各约一半）；
    // 受试者先点一个实心方块就绪，短暂停顿后另一格换成空心方块，
    // 限时内点中它即为一次作答。

    void DealProbe()
    {
        int n = _cells.Count;
        _kinds = new int[n];
        // The lower half become solid squares (0) and the rest circles (1) before shuffling: 25
        // cells give 12 squares and 13 circles.
        int squares = n / 2;
        for (int i = 0; i < n; i++) _kinds[i] = i >= squares ? 1 : 0;
        for (int i = n - 1; i > 0; i--)   // Fisher–Yates
        {
            int j = _rng.Next(i + 1);
            (_kinds[i], _kinds[j]) = (_kinds[j], _kinds[i]);
        }
        // Clears any armed cell and target, returns to the arming phase, and makes any pending
        // reveal or timeout callback stale.
        _target = _armed = -1;
        _phase = 0;
        _searchGen++;
        for (int i = 0; i < n; i++) PaintProbe(i);
    }

    void PaintProbe(int i)
    {
        // Cells beyond _kinds, as with the initial empty array, paint as solid squares.
        int k = i < _kinds.Length ? _kinds[i] : 0;
        _labels[i].Text = k switch { 1 => "○", 2 => "□", _ => "■" };
        bool armed = i == _armed;      // 已就绪的格子用就绪底色
        _cells[i].Background = T.Brush(armed ? "OkSoft" : "Field");
        _cells[i].BorderBrush = T.Brush(armed ? "Ok" : "Line");
    }

    void ProbeTap(int i)
    {
        if (_phase == 0)            // 就绪：点实心方块，短暂停顿后揭示目标
        {
            // Tapping a circle or an out-of-range cell only gives negative feedback; no answer is
            // raised and the phase stays 0. Taps during phase 1 match neither branch and are
            // ignored.
            if (i >= _kinds.Length || _kinds[i] != 0) { FeedbackController.Shared.OnTrial(false); return; }
            _armed = i;
            _phase = 1;
            int gen = ++_searchGen;
            // Captured here on the UI thread so the delayed continuation can post its UI changes
            // back to it.
            var queue = DispatcherQueue.GetForCurrentThread();
            FeedbackController.Shared.OnTrial(true);
            RevealProbe(queue, gen);
        }
        else if (_phase == 2)       // 搜索阶段：点中目标才过
        {
            if (i == _target)
            {
                long ms = Environment.TickCount64 - _searchTick;
                // Bumping the generation makes the pending 4 s timeout drop itself.
                _searchGen++;
                // Searches under 150 ms count as wrong and carry no time: 120 ms sends (false,
                // null), while 640 ms sends (true, 640). _phase stays 2 until DealProbe resets it.
                Answered?.Invoke(ms >= 150, ms >= 150 ? ms : null);
            }
            else FeedbackController.Shared.OnTrial(false);
        }
    }

    async Task RevealProbe(DispatcherQueue queue, int gen)
    {
        await Task.Delay(280);     // 揭示前的停顿
        queue?.TryEnqueue(() =>
        {
            // Drops the reveal if the board was re-dealt or re-armed during the 280 ms wait.
            if (_phase != 1 || gen != _searchGen) return;
            var others = Enumerable.Range(0, _cells.Count).Where(x => x != _armed).ToList();
            // A single-cell board has no other cell to turn into the target, so it stays in phase
            // 1.
            if (others.Count == 0) return;
            _target = others[_rng.Next(others.Count)];
            // Kind 2 makes PaintProbe draw the target as a hollow square.
            _kinds[_target] = 2;
            _phase = 2;
            _searchTick = Environment.TickCount64;
            for (int i = 0; i < _cells.Count; i++) PaintProbe(i);
            // The timeout shares this generation, so a later hit or re-deal cancels it.
            ExpireProbe(queue, gen);
        });
    }

    async Task ExpireProbe(DispatcherQueue queue, int gen)
    {
        await Task.Delay(4000);    // 限时 4 s：未点中目标 = 搜索超时
        queue?.TryEnqueue(() =>
        {
            if (_phase != 2 || gen != _searchGen) return;   // 已过关 / 已重新发牌
            _searchGen++;
            Answered?.Invoke(false, null);
        });
    }

    // —— 运动记忆（D1）：每组点亮若干目标色块 → 遮住 → 重现；连续多组 ——

    void DealMot()
    {
        _motHidden = false;
        _motSelected.Clear();
        _motTargets.Clear();
        int n = _cells.Count;
        // The target count is capped at the cell count, so 3 targets on 2 cells lights both.
        int targets = Math.Min(_spec.IntParam("targets", 3), n);
        // Ordering by random keys shuffles the indices, and the first ones taken become targets.
        foreach (int i in Enumerable.Range(0, n).OrderBy(_ => _rng.Next()).Take(targets))
            _motTargets.Add(i);
        for (int i = 0; i < n; i++)
        {
            bool hot = _motTargets.Contains(i);
            _cells[i].Background = T.Brush(hot ? "BrandSoft" : "Field");
            _cells[i].BorderBrush = T.Brush(hot ? "Brand" : "Line");
            _labels[i].Text = hot ? "●" : "○";
        }
        if (_motButton != null) _motButton.Content = "遮住并作答";
    }

    void MotTap(int i)
    {
        if (!_motHidden) return;     // 只在遮住后响应
        // Add returns false for an already selected cell, so a second tap deselects it.
        if (!_motSelected.Add(i)) _motSelected.Remove(i);
        bool on = _motSelected.Contains(i);
        _cells[i].Background = T.Brush(on ? "OkSoft" : "Field");
        _cells[i].BorderBrush = T.Brush(on ? "Ok" : "Line");
    }

    void MotConfirm()
    {
        if (!_motHidden)             // 第一次点：遮住目标
        {
            _motHidden = true;
            for (int i = 0; i < _cells.Count; i++)
            {
                _cells[i].Background = T.Brush("Field");
                _cells[i].BorderBrush = T.Brush("Line");
                // Once hidden, all cells show the same dot and colours, so targets can no longer
                // be told apart.
                _labels[i].Text = "●";
            }
            if (_motButton != null) _motButton.Content = "确认这一组";
            return;
        }
        // Selected targets count as hits, and other selections as false alarms.
        int hit = 0, fa = 0;
        foreach (int i in _motSelected)
            if (_motTargets.Contains(i)) hit++; else fa++;
        _motHits += hit;
        _motFa += fa;
        int bouts = _spec.IntParam("bouts", 4);
        _motBout++;
        // Each confirm before the last bout deals a fresh bout and reports nothing.
        if (_motBout < bouts) { DealMot(); return; }
        // Net hits are floored at 0 and sent as a percentage, not a time. With 3 targets and 4
        // bouts, need is 12, and 10 hits with 2 false alarms give net 8 and about 66.7.
        int net = Math.Max(0, _motHits - _motFa);
        int need = Math.Max(1, _spec.IntParam("targets", 3) * bouts);
        Answered?.Invoke(true, 100.0 * net / need);
        // A reported set starts over, so a further confirm deals new bouts instead of resending it.
        _motBout = _motHits = _motFa = 0;
        DealMot();
    }
}
