using System.IO;
using System.Text.Json;

namespace Ets2Overlay;

/// <summary>Die Einstellungen des Overlays, als JSON unter <c>%APPDATA%</c> gespeichert.</summary>
public sealed class OverlaySettings
{
    internal static readonly string Dir = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ETS2Overlay");
    private static readonly string FilePath = Path.Combine(Dir, "settings.json");
    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };

    public bool DemoMode { get; set; }

    public string DriverName   { get; set; } = "Fahrer";
    public string ChannelName  { get; set; } = "";
    public string PlatformName { get; set; } = "TWITCH";
    public string Accent       { get; set; } = "#FF6600";

    public string Background { get; set; } = "Holz";

    public string PanelColor   { get; set; } = "#171717";
    public string TextColor    { get; set; } = "#FFFFFF";
    public string LabelColor   { get; set; } = "#9C9C9C";
    public string MoneyColor   { get; set; } = "#E8B547";
    public string WarnColor    { get; set; } = "#E0453A";

    public string Style { get; set; } = "standard";

    public bool InstrumentFrame { get; set; } = true;

    public string Units { get; set; } = "auto";

    public string LicenseKey { get; set; } = "";

    public double PanelOpacity { get; set; } = 0.82;
    public double Scale        { get; set; } = 1.0;

    public int MonitorIndex { get; set; } = -1;

    public bool ShowStatusHint { get; set; } = true;

    /// <summary>Standardmäßig angezeigte Abschnitte und Felder, die ausgeblendet sind.</summary>
    public HashSet<string> Hidden { get; set; } = [];

    /// <summary>Standardmäßig ausgeblendete Abschnitte und Felder, die angezeigt werden.</summary>
    public HashSet<string> Enabled { get; set; } = [];

    /// <summary>Position und Skalierung je Anzeige.</summary>
    public Dictionary<string, PanelLayout> Panels { get; set; } = [];

    public static OverlaySettings Load()
    {
        try
        {
            // A missing file, unreadable JSON or a file holding only null all yield the defaults.
            if (File.Exists(FilePath))
                return JsonSerializer.Deserialize<OverlaySettings>(File.ReadAllText(FilePath)) ?? new();
        }
        catch { /* Absturz durch kaputte Datei ist so schlimm wie kein Overlay */ }
        return new OverlaySettings();
    }

    /// <summary>
    /// Unlike Load, Save does not catch I/O errors; they reach the caller.
    /// </summary>
    public void Save()
    {
        Directory.CreateDirectory(Dir);
        var tmp = FilePath + ".tmp";
        File.WriteAllText(tmp, JsonSerializer.Serialize(this, Json));
        // Writing to a temporary file first and then moving it over the old one means a crash
        // mid-write leaves the previous settings file intact.
        File.Move(tmp, FilePath, overwrite: true);
    }

    /// <summary>
    /// The JSON round trip gives a deep copy, so editing the sets or panel layouts of the copy
    /// leaves this instance unchanged.
    /// </summary>
    public OverlaySettings Clone() => JsonSerializer.Deserialize<OverlaySettings>(JsonSerializer.Serialize(this))!;

    /// <summary>Ob ein Abschnitt oder Feld angezeigt wird.</summary>
    public bool IsShown(string key)
        => OverlayItems.IsDefaultOff(key) ? Enabled.Contains(key) : !Hidden.Contains(key);

    /// <summary>Zeigt einen Abschnitt oder ein Feld an oder blendet es aus.</summary>
    public void SetShown(string key, bool shown)
    {
        // A default-off key lives only in Enabled and every other key only in Hidden, matching how
        // IsShown reads them. Unknown keys count as on by default.
        if (OverlayItems.IsDefaultOff(key))
        {
            if (shown) Enabled.Add(key); else Enabled.Remove(key);
        }
        else if (shown)
            Hidden.Remove(key);
        else
            Hidden.Add(key);
    }

    /// <summary>Der Platz einer Anzeige, angelegt beim ersten Gebrauch.</summary>
    public PanelLayout Layout(string key) => Panels.TryGetValue(key, out PanelLayout? l) ? l : Panels[key] = new();
}

/// <summary>Position und Skalierung einer Anzeige.</summary>
public sealed class PanelLayout
{
    public double X     { get; set; }
    public double Y     { get; set; }
    public double Scale { get; set; } = 1.0;
}
