using System.IO;
using System.Windows;

namespace Ets2Overlay;

/// <summary>
/// Copies the telemetry plugin that ships beside the program into the game's
/// bin\win_x64\plugins folder, where the game loads it and ScsTelemetrySource then reads it.
/// </summary>
public static class PluginInstaller
{
    private const string Caption = "ETS2/ATS Overlay";

    /// <summary>
    /// Asks for the game folder and installs the plugin. Every failure is shown and logged, never
    /// thrown. <paramref name="owner"/> is null when called from the tray.
    /// </summary>
    public static void Run(Window? owner)
    {
        var dialog = new Microsoft.Win32.OpenFolderDialog
        {
            Title = "Spielordner von ETS2 oder ATS wählen (der Ordner mit bin\\win_x64)",
        };
        bool chosen = owner != null ? dialog.ShowDialog(owner) == true : dialog.ShowDialog() == true;
        if (!chosen) return;

        string game = dialog.FolderName;
        string bin = Path.Combine(game, "bin", "win_x64");
        string source = Path.Combine(AppContext.BaseDirectory, "plugin", "scs-telemetry.dll");

        if (!Directory.Exists(bin))
        {
            Fail(owner, "Plugin nicht installiert: kein bin\\win_x64 in " + game,
                 "Im gewählten Ordner fehlt bin\\win_x64.\nBitte den Hauptordner des Spiels wählen, z. B. …\\steamapps\\common\\Euro Truck Simulator 2.");
            return;
        }
        if (!File.Exists(source))
        {
            Fail(owner, "Plugin nicht installiert: " + source + " fehlt.",
                 "Die Plugin-Datei fehlt neben dem Programm:\n" + source + "\nBitte das Overlay neu entpacken bzw. installieren.");
            return;
        }

        string plugins = Path.Combine(bin, "plugins");
        string target = Path.Combine(plugins, "scs-telemetry.dll");
        try
        {
            Directory.CreateDirectory(plugins);
            File.Copy(source, target, overwrite: true);
        }
        // Meist IOException (Datei gesperrt) oder UnauthorizedAccessException (Programme-Ordner).
        catch (Exception ex)
        {
            Fail(owner, "Plugin-Installation fehlgeschlagen: " + ex.Message,
                 "Das Plugin konnte nicht kopiert werden:\n" + ex.Message +
                 "\n\nLäuft das Spiel noch? Sonst das Overlay einmal als Administrator starten.");
            return;
        }

        Log.Write("Plugin installiert: " + target);
        Show(owner, "Telemetrie-Plugin installiert:\n" + target +
                    "\n\nBitte das Spiel (neu) starten und die Abfrage zu den SDK-Funktionen mit OK bestätigen.",
             MessageBoxImage.Information);
    }

    private static void Fail(Window? owner, string log, string message)
    {
        Log.Write(log);
        Show(owner, message, MessageBoxImage.Warning);
    }

    private static void Show(Window? owner, string text, MessageBoxImage image)
    {
        if (owner != null) MessageBox.Show(owner, text, Caption, MessageBoxButton.OK, image);
        else MessageBox.Show(text, Caption, MessageBoxButton.OK, image);
    }
}
