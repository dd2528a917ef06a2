using System.Runtime.CompilerServices;

namespace Ets2Overlay.Tests;

/// <summary>Points the settings folder at a temporary one before OverlaySettings reads it (once).</summary>
internal static class TempHome
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "ets2overlay-tests-" + Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void Init()
    {
        Directory.CreateDirectory(Root);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Root);
        Environment.SetEnvironmentVariable("HOME", Root);
        // Tests never touch the user's own settings.
        if (!OverlaySettings.Dir.StartsWith(Root))
            throw new InvalidOperationException("Settings folder is not the temporary one: " + OverlaySettings.Dir);
    }
}
