/*
 * Lets callers obtain one telemetry snapshot per Read call.
 */
namespace Ets2Overlay.Telemetry
{
    public interface ITelemetrySource
    {
        TelemetryData Read();
    }
}
