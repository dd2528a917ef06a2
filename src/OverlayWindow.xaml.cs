/*
 * A transparent, always-on-top WPF overlay whose tagged Grid "hosts" can be moved and scaled with
 * the mouse while edit mode is on. Each host's position and scale live in OverlaySettings under
 * its string Tag. They are mirrored into a scale-then-translate transform on the host, and every
 * change is reported through LayoutChanged. Once the window handle exists, the window becomes
 * click-through, hooks WndProc for two global hotkeys and starts a once-a-second topmost timer.
 * SetEditMode switches between click-through and interactive and remembers the previous foreground
 * window so focus can go back to it. The mouse handlers share the _drag and _start* state: press
 * captures the mouse, move applies the change, and losing capture ends the drag.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace Ets2Overlay;

public partial class OverlayWindow : Window
{
    /// <summary>
    /// This class only raises these events; the listeners decide what they do. AreaToggled carries
    /// the tag text after "toggle:".
    /// </summary>
    public event Action? HotkeyPressed;
    public event Action? EditHotkeyPressed;
    public event Action? EditDoneRequested;
    public event Action? LayoutChanged;
    public event Action? SettingsRequested;
    public event Action<string>? AreaToggled;

    /// <summary>
    /// True only if both registrations succeeded; the non-short-circuit &amp; still runs the second
    /// RegisterHotKey when the first one fails.
    /// </summary>
    public bool HotkeyRegistered { get; private set; }

    /// <summary>
    /// Hotkey ids handed to RegisterHotKey and matched against wParam of WM_HOTKEY in WndProc, so
    /// the two must differ.
    /// </summary>
    private const int HotkeyToggle = 20052;
    private const int HotkeyEdit = 20053;
    // Strg + Umschalt, ohne automatische Wiederholung.
    private const uint HotkeyModifiers = 0x4006;
    /// <summary>
    /// Limits for grip resizing and wheel scaling; a double-click reset sets 1.0 directly.
    /// </summary>
    private const double MinScale = 0.4;
    private const double MaxScale = 3.0;

    /// <summary>
    /// Created in the constructor, started in OnSourceInitialized and stopped in OnClosed.
    /// </summary>
    private readonly DispatcherTimer _topmostTimer;

    /// <summary>
    /// Fixed after construction; each host's string Tag is the key passed to _settings.Layout.
    /// </summary>
    private readonly Grid[] _hosts;
    private OverlaySettings _settings;
    private HwndSource? _source;
    private IntPtr _hwnd;
    /// <summary>
    /// Gates mouse down, wheel and key handling, and stops pending focus retries once edit mode is
    /// back on.
    /// </summary>
    private bool _edit;

    /// <summary>
    /// Host under an active drag or resize, or null. The _start* fields snapshot the pointer and
    /// the layout at press, so each move is computed from the press rather than step by step.
    /// </summary>
    private Grid? _drag;
    private bool _resizing;
    private Point _start;
    private double _startX;
    private double _startY;
    private double _startScale;
    /// <summary>
    /// Rendered width at press, at least 40, so the resize ratio never divides by a tiny width.
    /// </summary>
    private double _startWidth;

    public OverlayWindow(OverlayViewModel vm, OverlaySettings settings)
    {
        InitializeComponent();
        DataContext = vm;

        _settings = settings;
        var hosts = new List<Grid>();
        // Hosts exist only after InitializeComponent and are collected once from the logical tree.
        FindHosts(Root, hosts);
        _hosts = [.. hosts];
        foreach (var h in _hosts)
        {
            // SetTransform relies on this order: Children[0] is the scale and Children[1] the
            // translate. Translation is applied after scaling, so X and Y are unscaled Root units.
            var group = new TransformGroup();
            group.Children.Add(new ScaleTransform(1, 1));
            group.Children.Add(new TranslateTransform());
            h.RenderTransform = group;
            h.MouseLeftButtonDown += Host_MouseDown;
            h.MouseMove += Host_MouseMove;
            h.MouseLeftButtonUp += Host_MouseUp;
            // Losing capture, whether from Host_MouseUp or from the system, is the one place a
            // drag ends.
            h.LostMouseCapture += (_, _) => EndDrag();
            h.MouseWheel += Host_MouseWheel;
        }
        DoneButton.Click += (_, _) => EditDoneRequested?.Invoke();
        SettingsButton.Click += (_, _) => SettingsRequested?.Invoke();

        // Runs before the window handle exists; the clamp inside is deferred until after layout.
        ApplyLayout(settings);

        // Only created here; ticking starts once the handle exists.
        _topmostTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        _topmostTimer.Tick += (_, _) => BringToTop();
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        // The handle exists only from this point; earlier SetClickThrough calls return without
        // effect.
        _hwnd = new WindowInteropHelper(this).Handle;
        SetClickThrough(true);

        _source = HwndSource.FromHwnd(_hwnd);
        _source.AddHook(WndProc);
        HotkeyRegistered = Native.RegisterHotKey(_hwnd, HotkeyToggle, HotkeyModifiers, Native.VK_F10)
                         & Native.RegisterHotKey(_hwnd, HotkeyEdit, HotkeyModifiers, Native.VK_F9);
        // Hält das Overlay jede Sekunde über allen anderen Fenstern.
        _topmostTimer.Start();
    }

    // ---- Layout ----

    public void ApplyLayout(OverlaySettings settings)
    {
        _settings = settings;
        foreach (var h in _hosts)
        {
            // The cast is safe because FindHosts only collects Grids whose Tag is a string.
            SetTransform(h, settings.Layout((string)h.Tag));
        }
        // Erst nach dem Layout-Durchlauf messen, sonst steht ActualWidth noch auf 0.
        // Zurückgeschobene Bereiche werden gespeichert.
        Dispatcher.BeginInvoke(() => { if (ClampIntoView()) LayoutChanged?.Invoke(); }, DispatcherPriority.Loaded);
    }

    // Schiebt sichtbare Bereiche, die über den Rand ragen, zurück ins Fenster;
    // Bereiche, die größer als das Fenster sind, bleiben in der Richtung liegen.
    // true → Bereiche bewegt, dann die Positionen speichern.
    private bool ClampIntoView()
    {
        // Before the first layout pass sizes are 0; returning false keeps anything from being
        // saved.
        if (Root.ActualWidth <= 0 || Root.ActualHeight <= 0)
        {
            return false;
        }

        var moved = false;
        foreach (var h in _hosts)
        {
            // Hidden or not yet measured hosts are skipped.
            if (h.Visibility != Visibility.Visible || h.ActualWidth <= 0)
            {
                continue;
            }

            // Bounds include scale and translation, in Root coordinates. Example: Root 1920 wide,
            // bounds Left 1800 and width 300, so Right is 2100 and dx is −180. A host 2000 wide is
            // not moved horizontally.
            var bounds = h.TransformToAncestor(Root).TransformBounds(new Rect(0, 0, h.ActualWidth, h.ActualHeight));
            double dx = 0, dy = 0;

            if (bounds.Width < Root.ActualWidth)
            {
                if (bounds.Left < 0) dx = -bounds.Left;
                else if (bounds.Right > Root.ActualWidth) dx = Root.ActualWidth - bounds.Right;
            }
            if (bounds.Height < Root.ActualHeight)
            {
                if (bounds.Top < 0) dy = -bounds.Top;
                else if (bounds.Bottom > Root.ActualHeight) dy = Root.ActualHeight - bounds.Bottom;
            }

            // Shifts under half a pixel are ignored so rounding noise doesn't count as a move.
            if (Math.Abs(dx) < 0.5 && Math.Abs(dy) < 0.5)
            {
                continue;
            }

            // Because translation follows scaling, adding dx to X moves the bounds by exactly dx.
            var l = _settings.Layout((string)h.Tag);
            l.X += dx;
            l.Y += dy;
            SetTransform(h, l);
            moved = true;
        }
        return moved;
    }

    private static void SetTransform(Grid host, PanelLayout l)
    {
        // The casts assume the transform group built in the constructor.
        var group = (TransformGroup)host.RenderTransform;
        var scale = (ScaleTransform)group.Children[0];
        var translate = (TranslateTransform)group.Children[1];
        scale.ScaleX = scale.ScaleY = l.Scale;
        translate.X = l.X;
        translate.Y = l.Y;
    }

    // Das Vordergrundfenster beim Einschalten des Bearbeitens – dorthin
    // wird der Fokus später zurückgegeben.
    public IntPtr GameWindow { get; private set; }

    public void ReturnFocusToGame()
    {
        // GameWindow is zero until edit mode has been entered with another window in front.
        if (GameWindow != IntPtr.Zero)
        {
            RestoreFocus(GameWindow, 1);
        }
    }

    /// <summary>
    /// Frozen, so the one static brush can be shared.
    /// </summary>
    private static readonly Brush EditDim = CreateDim();

    private static Brush CreateDim()
    {
        var brush = new SolidColorBrush(Color.FromArgb(0x55, 0, 0, 0));
        brush.Freeze();
        return brush;
    }

    public void SetEditMode(bool on, bool restoreFocus = true)
    {
        // Repeated calls do nothing, so _previousForeground is not overwritten by the overlay
        // itself.
        if (_edit == on)
        {
            return;
        }

        _edit = on;
        if (on)
        {
            var foreground = Native.GetForegroundWindow();
            // If the overlay is already in front, there is nothing to return focus to.
            _previousForeground = foreground != _hwnd ? foreground : IntPtr.Zero;
            GameWindow = _previousForeground;
            Background = EditDim;
            Focusable = true;
            // The window becomes clickable and activatable before it is forced to the front.
            SetClickThrough(false);
            // A null rectangle passed to ClipCursor lets the pointer move over the whole screen,
            // so it can reach the hosts.
            Native.ClipCursor(IntPtr.Zero);

            var raised = Native.ForceForeground(_hwnd);
            Activate();
            Focus();
            Log.Write($"Bearbeiten AN – Overlay vorn: {raised}, vorheriges Fenster 0x{_previousForeground.ToInt64():X}");
        }
        else
        {
            // Ends any drag first so its clamp and LayoutChanged still happen.
            EndDrag();
            Background = Brushes.Transparent;
            Focusable = false;
            SetClickThrough(true);
            var foreground = _previousForeground;
            // Cleared so the next edit session records a fresh window.
            _previousForeground = IntPtr.Zero;
            // Ohne Auftrag (Einstellungen) folgt der Fokus dem Anwender.
            if (restoreFocus && foreground != IntPtr.Zero)
            {
                RestoreFocus(foreground, 1);
            }
            else
            {
                Log.Write("Bearbeiten AUS – Fokus bleibt (Einstellungen)");
            }
        }
    }

    // Das Zielfenster kommt nicht immer beim ersten Versuch nach vorne.
    // Deshalb bis zu fünfmal im Abstand von 150 ms nachfassen, solange
    // das Bearbeiten aus bleibt.
    private void RestoreFocus(IntPtr target, int attempt)
    {
        // The first attempt runs at once. Each retry uses a one-shot timer that stops on its first
        // tick and goes on only while edit mode stays off. Attempt 5 is the last, so there are at
        // most four retries.
        var ok = Native.ForceForeground(target);
        Log.Write($"Bearbeiten AUS – Fokus zurück ans Spiel, Versuch {attempt}: {ok}");
        if (ok || attempt >= 5)
        {
            return;
        }
        var retry = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(150) };
        retry.Tick += (_, _) => { retry.Stop(); if (!_edit) RestoreFocus(target, attempt + 1); };
        retry.Start();
    }

    private IntPtr _previousForeground;

    // Enter oder Escape beendet das Bearbeiten. Die Tasten kommen nur an,
    // solange das Overlay im Bearbeiten den Fokus hat.
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        if (_edit && (e.Key == Key.Return || e.Key == Key.Escape))
        {
            EditDoneRequested?.Invoke();
            // Marking the key handled stops it from routing further.
            e.Handled = true;
        }
        base.OnPreviewKeyDown(e);
    }

    private void SetClickThrough(bool on)
    {
        // Before the handle exists nothing can be changed; OnSourceInitialized calls this again.
        if (_hwnd == IntPtr.Zero) return;
        long ex = Native.GetWindowLongPtr(_hwnd, Native.GWL_EXSTYLE).ToInt64();
        // Layered and tool-window styles are kept in both modes; only transparent and no-activate
        // are switched.
        ex |= Native.WS_EX_LAYERED | Native.WS_EX_TOOLWINDOW;
        if (on) ex |= Native.WS_EX_TRANSPARENT | Native.WS_EX_NOACTIVATE;
        else ex &= ~(Native.WS_EX_TRANSPARENT | Native.WS_EX_NOACTIVATE);
        Native.SetWindowLongPtr(_hwnd, Native.GWL_EXSTYLE, new IntPtr(ex));
    }

    // ---- Bearbeiten: verschieben, skalieren ----

    // Sucht vom geklickten Element aufwärts bis zum Bereich das erste Tag.
    private static string? FindTag(object? source, Grid host)
    {
        // The walk stops at the host, so the host's own Tag, which is its layout key, is never
        // returned as a control tag.
        for (var d = source as DependencyObject; d != null && d != host; d = VisualTreeHelper.GetParent(d))
        {
            if (d is FrameworkElement fe && fe.Tag is string tag)
            {
                return tag;
            }
        }
        return null;
    }

    private void Host_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (!_edit)
        {
            return;
        }

        var host = (Grid)sender;
        var l = _settings.Layout((string)host.Tag);
        var source = e.OriginalSource;
        var tag = FindTag(source, host);
        Log.Write($"Klick auf Bereich {host.Tag}, Element {source?.GetType().Name}, Tag {tag ?? "-"}");
        // Schalter mit Tag "toggle:…" klappen einen Teilbereich ein oder aus.
        if (tag != null && tag.StartsWith("toggle:"))
        {
            AreaToggled?.Invoke(tag["toggle:".Length..]);
            e.Handled = true;
            return;
        }
        // Double-click resets position and scale and saves at once.
        if (e.ClickCount == 2)
        {
            l.X = 0;
            l.Y = 0;
            l.Scale = 1.0;
            SetTransform(host, l);
            LayoutChanged?.Invoke();
            e.Handled = true;
            return;
        }
        _drag = host;
        // An element tagged "grip" resizes the host; any other press moves it.
        _resizing = tag == "grip";
        _start = e.GetPosition(Root);
        _startX = l.X;
        _startY = l.Y;
        _startScale = l.Scale;
        // Width in Root units, which is the actual width times the scale.
        _startWidth = Math.Max(40, host.ActualWidth * l.Scale);
        host.CaptureMouse();
        e.Handled = true;
    }

    private void Host_MouseMove(object sender, MouseEventArgs e)
    {
        // Moves on any host other than the captured one are ignored.
        if (_drag == null || sender != _drag)
        {
            return;
        }

        var l = _settings.Layout((string)_drag.Tag);
        var pos = e.GetPosition(Root);
        var dx = pos.X - _start.X;
        var dy = pos.Y - _start.Y;

        if (_resizing)
        {
            // Skaliert wird über die Breite. Liegt der Ursprung links, vergrößert
            // Ziehen nach rechts, sonst Ziehen nach links.
            var direction = _drag.RenderTransformOrigin.X < 0.5 ? 1.0 : -1.0;
            // Example: start scale 1, start width 200, origin on the left, drag right by 100 gives
            // 1·300/200 = 1.5. Dragging left by 200 gives 0, which is clamped to 0.4.
            l.Scale = Math.Clamp(_startScale * (_startWidth + direction * dx) / _startWidth, MinScale, MaxScale);
        }
        else
        {
            // Absolute offset from the press position.
            l.X = _startX + dx;
            l.Y = _startY + dy;
        }
        SetTransform(_drag, l);
    }

    private void Host_MouseUp(object sender, MouseButtonEventArgs e)
    {
        if (_drag == null)
        {
            return;
        }
        // Releasing capture raises LostMouseCapture, whose EndDrag does the clamp and the save.
        _drag.ReleaseMouseCapture();
        e.Handled = true;
    }

    private void EndDrag()
    {
        if (_drag == null)
        {
            return;
        }
        _drag = null;
        // LayoutChanged fires after every drag, whether or not the clamp moved anything.
        ClampIntoView();
        LayoutChanged?.Invoke();
    }

    private void Host_MouseWheel(object sender, MouseWheelEventArgs e)
    {
        if (!_edit)
        {
            return;
        }
        var host = (Grid)sender;
        var l = _settings.Layout((string)host.Tag);
        // Each wheel step multiplies or divides by 1.05, for example 1.0 → 1.05 → 1.1025, and
        // stays within MinScale and MaxScale.
        l.Scale = Math.Clamp(l.Scale * (e.Delta > 0 ? 1.05 : 1 / 1.05), MinScale, MaxScale);
        SetTransform(host, l);
        LayoutChanged?.Invoke();
        e.Handled = true;
    }

    // ---- Monitor / Topmost ----

    public void ApplyMonitor(int index)
    {
        var screens = System.Windows.Forms.Screen.AllScreens;
        // An out-of-range index falls back to the primary screen, or to the first screen if there
        // is none.
        var screen = index >= 0 && index < screens.Length ? screens[index] : System.Windows.Forms.Screen.PrimaryScreen ?? screens[0];
        var b = screen.Bounds;
        Native.SetWindowPos(_hwnd, Native.HWND_TOPMOST, b.X, b.Y, b.Width, b.Height,
            Native.SWP_NOACTIVATE);
    }

    private void BringToTop()
    {
        if (_hwnd != IntPtr.Zero)
        {
            // NOMOVE and NOSIZE keep the geometry; only the topmost z-order is reasserted.
            Native.SetWindowPos(_hwnd, Native.HWND_TOPMOST, 0, 0, 0, 0,
                Native.SWP_NOMOVE | Native.SWP_NOSIZE | Native.SWP_NOACTIVATE);
        }
    }

    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        // Other messages and other hotkey ids stay unhandled; zero is always returned.
        if (msg == Native.WM_HOTKEY)
        {
            int id = wParam.ToInt32();
            if (id == HotkeyToggle)
            {
                HotkeyPressed?.Invoke();
                handled = true;
            }
            else if (id == HotkeyEdit)
            {
                EditHotkeyPressed?.Invoke();
                handled = true;
            }
        }
        return IntPtr.Zero;
    }

    protected override void OnClosed(EventArgs e)
    {
        _topmostTimer.Stop();
        if (_hwnd != IntPtr.Zero)
        {
            // Runs only when a handle was obtained, which is when the hotkeys were registered.
            Native.UnregisterHotKey(_hwnd, HotkeyToggle);
            Native.UnregisterHotKey(_hwnd, HotkeyEdit);
        }
        _source?.RemoveHook(WndProc);
        base.OnClosed(e);
    }

    // Sammelt rekursiv alle Grids im logischen Baum, die ein Tag tragen und
    // deren Name auf "Host" endet.
    private static void FindHosts(DependencyObject parent, List<Grid> hosts)
    {
        // Recursion continues into matched Grids, so nested hosts are collected too. Children that
        // are not DependencyObjects are skipped.
        foreach (var child in LogicalTreeHelper.GetChildren(parent))
        {
            if (child is Grid g && g.Tag is string && g.Name.EndsWith("Host"))
            {
                hosts.Add(g);
            }
            if (child is DependencyObject d)
            {
                FindHosts(d, hosts);
            }
        }
    }
}
