using System.IO;

namespace Ets2Overlay;

/// <summary>overlay.log beside settings.json: one timestamped line per entry.</summary>
public static class Log
{
    private static readonly string FilePath = Path.Combine(OverlaySettings.Dir, "overlay.log");
    private static readonly object Gate = new();

    /// <summary>Starts a fresh log for this run.</summary>
    public static void Reset()
    {
        lock (Gate)
        {
            try
            {
                Directory.CreateDirectory(OverlaySettings.Dir);
                File.WriteAllText(FilePath, "");
            }
            catch { /* Ein fehlendes Protokoll darf das Overlay nicht aufhalten. */ }
        }
        Write("ETS2/ATS Overlay gestartet");
    }

    /// <summary>
    /// Appends one line. Never throws, because the exception handlers call it too; the lock keeps
    /// lines from several threads whole.
    /// </summary>
    public static void Write(string text)
    {
        lock (Gate)
        {
            try
            {
                Directory.CreateDirectory(OverlaySettings.Dir);
                File.AppendAllText(FilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}  {text}{Environment.NewLine}");
            }
            catch { /* siehe Reset */ }
        }
    }
}
