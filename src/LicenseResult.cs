/*
 * Holds a license check outcome; Free builds an invalid result with an empty plan.
 */
namespace Ets2Overlay;

/// <summary>Ergebnis einer Lizenzprüfung.</summary>
public sealed record LicenseResult(bool Valid, string Plan, string Message, bool Offline = false)
{
    public static LicenseResult Free(string message = "Kostenlose Version") => new(false, "", message);
}
