/*
 * Runs the overlay as a single-instance WPF app: it loads settings, creates an overlay window and
 * a tray icon, and feeds telemetry into a view model every 100 ms. Events from both the overlay
 * and the tray lead to the same handlers. Those handlers change `_settings`, save it, and push it
 * to the view model, the window and the tray. While the settings dialog is open, SettingsBusy
 * blocks those changes. The license status starts from the cached or free result. It is then
 * rechecked online at start and on a timer, and a result is applied only if the key is unchanged
 * when it arrives.
 */
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Ets2Overlay.Telemetry;

namespace Ets2Overlay;

public partial class App : Application
{
    /// <summary>
    /// This field is replaced as a whole when the settings dialog saves, so the handlers read the
    /// field at call time rather than keeping an older instance.
    /// </summary>
    private OverlaySettings _settings = new();
    private readonly DemoTelemetrySource _demo = new();
    private readonly ScsTelemetrySource _game = new();
    /// <summary>
    /// The mutex is kept in a field so the named mutex stays owned until OnExit disposes it.
    /// </summary>
    private Mutex? _mutex;
    private OverlayViewModel? _vm;
    private OverlayWindow? _overlay;
    private TrayIcon? _tray;
    private DispatcherTimer? _timer;
    /// <summary>
    /// This is non-null only while the settings dialog is open; SettingsBusy and OpenSettings treat
    /// it as the busy flag.
    /// </summary>
    private SettingsWindow? _settingsWindow;
    private LicenseResult _license = LicenseResult.Free("Kostenlose Version");
    private DispatcherTimer? _licenseTimer;

    protected override void OnStartup(StartupEventArgs e)
    {
        // --render ...: renders promo images and exits early.
        if (e.Args.Length >= 3 && e.Args[0] == "--render")
        {
            base.OnStartup(e);
            try { PromoRenderer.Run(e.Args); }
            finally { Shutdown(); }
            return;
        }

        // createdNew is false when another process already holds this name, so a second start only
        // shows a message and shuts down.
        _mutex = new Mutex(initiallyOwned: true, "Ets2Overlay.SingleInstance", out bool createdNew);
        if (!createdNew)
        {
            MessageBox.Show("ETS2/ATS Overlay läuft bereits (siehe Infobereich der Taskleiste).",
                            "ETS2/ATS Overlay", MessageBoxButton.OK, MessageBoxImage.Information);
            Shutdown();
            return;
        }

        base.OnStartup(e);

        Log.Reset();
        DispatcherUnhandledException += (_, ex) =>
        {
            Log.Write("FEHLER: " + ex.Exception);
            // Setting Handled to true keeps the app running after a UI-thread exception. `_tray`
            // can still be null if the failure happens before the tray is built.
            ex.Handled = true;
            _tray?.ShowInfo("Es ist ein Fehler aufgetreten (Details in overlay.log). Das Overlay läuft weiter.");
        };
        // This handler cannot stop the process from ending; it only records the error.
        AppDomain.CurrentDomain.UnhandledException += (_, ex) => Log.Write("SCHWERER FEHLER: " + ex.ExceptionObject);

        _settings = OverlaySettings.Load();
        // The demo flag changes the in-memory settings, so any later Save also stores DemoMode as
        // true.
        if (Array.Exists(e.Args, a => a.Equals("--demo", StringComparison.OrdinalIgnoreCase)))
            _settings.DemoMode = true;

        _vm = new OverlayViewModel(_settings);
        SetLicense(_settings.LicenseKey.Length == 0
            ? LicenseResult.Free("Kostenlose Version")
            : Ets2Overlay.License.FromCache(_settings.LicenseKey));   // Overlay usable right away
        // The check is not awaited, so startup continues while the online result arrives later on
        // the UI thread.
        _ = RecheckLicenseAsync();
        _licenseTimer = new DispatcherTimer { Interval = Ets2Overlay.License.RecheckInterval };
        _licenseTimer.Tick += async (_, _) => await RecheckLicenseAsync();
        _licenseTimer.Start();

        _overlay = new OverlayWindow(_vm, _settings);
        _overlay.HotkeyPressed += ToggleOverlay;
        _overlay.EditHotkeyPressed += () => { if (!SettingsBusy()) SetEditMode(!_vm.EditMode); };
        _overlay.EditDoneRequested += () => SetEditMode(false);
        _overlay.LayoutChanged += Save;
        _overlay.SettingsRequested += OpenSettings;
        _overlay.AreaToggled += key => { if (!SettingsBusy()) ToggleArea(key); };
        _overlay.Show();
        _overlay.ApplyMonitor(_settings.MonitorIndex);

        _tray = new TrayIcon(_settings.DemoMode, _settings);
        _tray.ToggleOverlayRequested += ToggleOverlay;
        _tray.EditModeRequested += () => { if (!SettingsBusy()) SetEditMode(!_vm.EditMode); };
        _tray.DemoModeChanged += on =>
        {
            // The tray checkbox has already flipped by this point, so it is reset to the stored
            // value and stays in step with the settings.
            if (SettingsBusy()) { _tray!.SetDemoChecked(_settings.DemoMode); return; }
            _settings.DemoMode = on;
            Save();
            Apply(_settings);
        };
        _tray.AreaToggleRequested += key => { if (!SettingsBusy()) ToggleArea(key); };
        _tray.SettingsRequested += OpenSettings;
        _tray.InstallPluginRequested += () => PluginInstaller.Run(_settingsWindow);
        _tray.ExitRequested += Shutdown;

        // At 100 ms per tick the view model gets about ten telemetry updates per second.
        _timer = new DispatcherTimer(DispatcherPriority.Render) { Interval = TimeSpan.FromMilliseconds(100) };
        _timer.Tick += (_, _) => _vm.Update(ReadTelemetry());
        _timer.Start();

        _tray.ShowInfo(_overlay.HotkeyRegistered
            ? "Overlay läuft. Strg+Umschalt+F10 = ein/aus, Strg+Umschalt+F9 = Panels verschieben/skalieren."
            : "Overlay läuft. Ein Tastenkürzel ist schon belegt – Bedienung über das Tray-Symbol.");
    }

    private TelemetryData ReadTelemetry()
    {
        if (_settings.DemoMode) return _demo.Read();
        TelemetryData live = _game.Read();
        // No game running: keep moving the gauges for the setup preview.
        if (!live.Connected && _vm!.EditMode) return _demo.Read();
        return live;
    }

    /// <summary>While the settings window is open, show it instead of changing what it is driving.</summary>
    private bool SettingsBusy()
    {
        // Whenever the dialog is open, it is brought forward and true is returned, so the caller
        // drops its change.
        if (_settingsWindow == null) return false;
        _settingsWindow.Activate();
        _tray?.ShowInfo("Bitte zuerst die Einstellungen speichern oder schließen.");
        return true;
    }

    private void ToggleArea(string key)
    {
        // The area's shown state is flipped, saved, and then pushed to the view model and the tray
        // menu so all three agree.
        _settings.SetShown(key, !_settings.IsShown(key));
        Log.Write("Bereich " + key + (_settings.IsShown(key) ? " eingeblendet" : " ausgeblendet"));
        Save();
        _vm?.ApplySettings(_settings);
        _tray?.RefreshAreas(_settings);
    }

    private void ToggleOverlay()
    {
        if (_vm == null) return;
        _vm.OverlayVisible = !_vm.OverlayVisible;
        _tray?.SetOverlayChecked(_vm.OverlayVisible);
    }

    private void SetEditMode(bool on, bool restoreFocus = true)
    {
        if (_vm == null || _overlay == null) return;
        if (on && !_vm.OverlayVisible) ToggleOverlay();   // shortcut / tray work even when hidden
        _vm.EditMode = on;
        _overlay.SetEditMode(on, restoreFocus);
        _tray?.SetEditChecked(on);
        // Only leaving edit mode saves, which stores a layout changed while panels were being
        // moved or resized.
        if (!on) Save();
    }

    private void OpenSettings()
    {
        if (_settingsWindow != null) { _settingsWindow.Activate(); return; }

        bool wasEditing = _vm?.EditMode ?? false;
        SetEditMode(false, restoreFocus: false);   // never hand focus back while settings is meant to be used

        // The old key is captured so a key change can be detected once the dialog closes.
        string oldKey = _settings.LicenseKey;
        var win = new SettingsWindow(_settings.Clone(), Apply, () => PluginInstaller.Run(_settingsWindow),
                                     _license,
                                     async key =>
                                     {
                                         LicenseResult r = await Ets2Overlay.License.CheckOnlineAsync(key);
                                         // Both sides are trimmed, so a key that differs only by
                                         // surrounding spaces counts as the saved key.
                                         if (key.Trim() == _settings.LicenseKey.Trim() || r.Valid)
                                             SetLicense(r);     // a wrong test key must not change the real status
                                         return r;
                                     });
        _settingsWindow = win;
        try
        {
            // A save is either an accepted dialog or a set SaveRequested. In that case the
            // dialog's whole Result replaces `_settings`.
            if (win.ShowDialog() == true || win.SaveRequested)
            {
                _settings = win.Result;
                Save();
                Log.Write("Einstellungen gespeichert");
            }
            else
            {
                Log.Write("Einstellungen abgebrochen");
            }
        }
        finally
        {
            // The field is cleared in finally, so the busy flag resets even if the dialog throws.
            _settingsWindow = null;
        }

        // Apply runs after both save and cancel. This replaces anything the dialog applied through
        // the Apply callback with the settings actually kept.
        Apply(_settings);
        if (_settings.LicenseKey.Trim() != oldKey.Trim())
            _ = RecheckLicenseAsync();
        // `wasEditing` was read before SetEditMode(false), so it reflects the state from before
        // the dialog opened.
        if (wasEditing) _overlay?.ReturnFocusToGame();   // the user was in edit mode – hand the keyboard back
    }

    private void Apply(OverlaySettings s)
    {
        _vm?.ApplySettings(s);
        _overlay?.ApplyLayout(s);
        _overlay?.ApplyMonitor(s.MonitorIndex);
        _tray?.SetDemoChecked(s.DemoMode);
        _tray?.RefreshAreas(s);
    }

    private void SetLicense(LicenseResult result)
    {
        _license = result;
        _vm?.SetLicensed(result.Valid);
        // The tray shows the license message only for a valid result; every other result is shown
        // as the free version.
        _tray?.SetLicenseText(result.Valid ? result.Message : "Kostenlose Version");
        Log.Write("Lizenz: " + result.Message + (result.Offline ? " (gespeichert)" : ""));
    }

    private async Task RecheckLicenseAsync()
    {
        string key = _settings.LicenseKey;
        if (string.IsNullOrWhiteSpace(key))
        {
            SetLicense(LicenseResult.Free("Kostenlose Version"));
            return;
        }
        LicenseResult r = await Ets2Overlay.License.CheckOnlineAsync(key);
        // This compares the exact key once the await finishes. If the key changed from A to B
        // while A was being checked, A's result is dropped and the change is made only by the
        // recheck for B.
        if (key == _settings.LicenseKey)   // only if it is still the same key
            SetLicense(r);
    }

    private void Save()
    {
        try
        {
            // A failed save is logged and shown in a message box rather than thrown, so callers
            // such as ToggleArea go on to apply the settings anyway.
            _settings.Save();
            Log.Write("Gespeichert");
        }
        catch (Exception ex)
        {
            Log.Write("Speichern fehlgeschlagen: " + ex.Message);
            MessageBox.Show("Einstellungen konnten nicht gespeichert werden:\n" + ex.Message,
                            "ETS2/ATS Overlay", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // The timer stops before `_game` is disposed, so no tick reads from a disposed source.
        _timer?.Stop();
        _game.Dispose();
        _tray?.Dispose();
        _overlay?.Close();
        _mutex?.Dispose();
        base.OnExit(e);
    }
}
