using Forms = System.Windows.Forms;

namespace Ets2Overlay;

/// <summary>
/// The notification-area icon with the overlay's context menu. It only raises events; App decides
/// what they do and reports the resulting state back through the Set… methods.
/// </summary>
public sealed class TrayIcon : IDisposable
{
    private const string Caption = "ETS2/ATS Overlay";

    public event Action? ToggleOverlayRequested;
    public event Action? EditModeRequested;
    public event Action<bool>? DemoModeChanged;
    public event Action<string>? AreaToggleRequested;
    public event Action? SettingsRequested;
    public event Action? InstallPluginRequested;
    public event Action? ExitRequested;

    private readonly Forms.NotifyIcon _icon;
    private readonly Forms.ToolStripMenuItem _overlay = new("Overlay anzeigen") { Checked = true };
    private readonly Forms.ToolStripMenuItem _edit = new("Panels bearbeiten");
    private readonly Forms.ToolStripMenuItem _demo = new("Demo-Modus");
    private readonly Forms.ToolStripMenuItem _areas = new("Bereiche");
    private readonly Forms.ToolStripMenuItem _license = new("Kostenlose Version") { Enabled = false };

    public TrayIcon(bool demo, OverlaySettings settings)
    {
        _demo.Checked = demo;
        _overlay.Click += (_, _) => ToggleOverlayRequested?.Invoke();
        _edit.Click += (_, _) => EditModeRequested?.Invoke();
        // Der Haken wechselt sofort; App setzt ihn zurück, wenn die Änderung gesperrt ist.
        _demo.Click += (_, _) =>
        {
            _demo.Checked = !_demo.Checked;
            DemoModeChanged?.Invoke(_demo.Checked);
        };

        var menu = new Forms.ContextMenuStrip();
        menu.Items.Add(_overlay);
        menu.Items.Add(_edit);
        menu.Items.Add(_demo);
        menu.Items.Add(_areas);
        menu.Items.Add(new Forms.ToolStripSeparator());
        menu.Items.Add("Einstellungen …", null, (_, _) => SettingsRequested?.Invoke());
        menu.Items.Add("Telemetrie-Plugin installieren …", null, (_, _) => InstallPluginRequested?.Invoke());
        menu.Items.Add(new Forms.ToolStripSeparator());
        menu.Items.Add(_license);
        menu.Items.Add("Beenden", null, (_, _) => ExitRequested?.Invoke());

        _icon = new Forms.NotifyIcon
        {
            Icon = System.Drawing.SystemIcons.Application,
            Text = Caption,
            ContextMenuStrip = menu,
            Visible = true,
        };
        _icon.DoubleClick += (_, _) => SettingsRequested?.Invoke();

        foreach (var area in OverlayItems.Areas)
        {
            string key = area.Key;
            var item = new Forms.ToolStripMenuItem(area.Title) { Tag = key };
            item.Click += (_, _) => AreaToggleRequested?.Invoke(key);
            _areas.DropDownItems.Add(item);
        }
        RefreshAreas(settings);
    }

    /// <summary>Shows a balloon tip for a few seconds.</summary>
    public void ShowInfo(string text) => _icon.ShowBalloonTip(5000, Caption, text, Forms.ToolTipIcon.Info);

    public void SetOverlayChecked(bool on) => _overlay.Checked = on;
    public void SetEditChecked(bool on) => _edit.Checked = on;
    public void SetDemoChecked(bool on) => _demo.Checked = on;

    /// <summary>Sets the checks of the "Bereiche" submenu: checked when the area is shown.</summary>
    public void RefreshAreas(OverlaySettings settings)
    {
        // Die Einträge bleiben bestehen (auch während ihres eigenen Klicks), nur die Haken wechseln.
        foreach (Forms.ToolStripMenuItem item in _areas.DropDownItems)
            item.Checked = settings.IsShown((string)item.Tag!);
    }

    /// <summary>Shows the licence status on the disabled menu item.</summary>
    public void SetLicenseText(string text) => _license.Text = text;

    public void Dispose()
    {
        // Hidden first, so no dead icon stays in the notification area.
        _icon.Visible = false;
        _icon.ContextMenuStrip?.Dispose();
        _icon.Dispose();
    }
}
