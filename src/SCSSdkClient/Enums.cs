/*
 * Enums that mirror integer codes in the SDK telemetry: auxiliary light level, job market, traffic
 * offence, game and gearbox type. ScsTelemetrySource compares against these values to build German
 * labels and flags, so the numbers must stay in step with the codes the telemetry block carries.
 */
namespace SCSSdkClient
{
    public enum AuxLevel
    {
        Off = 0,
        Dimmed = 1,
        Full = 2,
    }

    public enum JobMarket
    {
        NoValue = 0,
        cargo_market = 1,
        quick_job = 2,
        freight_market = 3,
        external_contracts = 4,
        external_market = 5,
    }

    /// <summary>
    /// OffenceText has a German label for every member except NoValue and Generic, and those two
    /// show the generic text.
    /// </summary>
    public enum Offence
    {
        NoValue = 0,
        Crash = 1,
        Avoid_sleeping = 2,
        Wrong_way = 3,
        Speeding_camera = 4,
        No_lights = 5,
        Red_signal = 6,
        Avoid_weighting = 7,
        Speeding = 8,
        Illegal_trailer = 9,
        Avoid_Inspection = 10,
        Illegal_Border_Crossing = 11,
        Hard_Shoulder_Violation = 12,
        Damaged_Vehicle_Usage = 13,
        Generic = 14,
    }

    public enum SCSGame
    {
        Unknown = 0,
        Ets2 = 1,
        Ats = 2,
    }

    public enum ShifterType
    {
        Unknown = 0,
        Arcade = 1,
        Automatic = 2,
        Manual = 3,
        HShifter = 4,
    }
}
