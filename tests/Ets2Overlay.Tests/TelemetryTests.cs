using Ets2Overlay.Telemetry;

namespace Ets2Overlay.Tests;

public class TelemetryTests
{
    [Fact]
    public void DemoDriveMovesAndStaysInRange()
    {
        var demo = new DemoTelemetrySource();
        TelemetryData a = demo.Read();
        Thread.Sleep(300);
        TelemetryData b = demo.Read();

        Assert.True(a.Connected && b.Connected);
        Assert.NotEqual((a.SpeedKmh, a.PosX, a.PosZ, a.HeadingDeg), (b.SpeedKmh, b.PosX, b.PosZ, b.HeadingDeg));

        Assert.True(b.HasJob);
        Assert.NotEmpty(b.SourceCity);
        Assert.NotEmpty(b.DestinationCity);
        Assert.NotEmpty(b.CargoName);
        Assert.True(b.DeliveryTimeMinutes > b.GameTimeMinutes);
        Assert.Equal(19f, b.TimeScale);
        Assert.Equal(80f, b.SpeedLimitKmh);

        Assert.InRange(b.SpeedKmh, 0f, 130f);
        Assert.InRange(b.Gear, 1, (int)b.GearsForward);
        Assert.InRange(b.Rpm, 0f, b.RpmMax);
        Assert.InRange(b.FuelLiters, 0f, b.FuelCapacity);
        Assert.InRange(b.RetarderLevel, 0u, b.RetarderSteps);
        Assert.InRange(b.DamagePercent, 0f, 100f);
        Assert.InRange(b.HeadingDeg, 0f, 359.999f);
        Assert.InRange(b.InSteering, -1f, 1f);
        Assert.InRange(b.InThrottle, 0f, 1f);
        Assert.True(b.TrailerAttached);
        Assert.NotEqual(int.MinValue, b.RestMinutes);
    }

    [Fact]
    public void GameSourceWithoutGameWaits()
    {
        using var source = new ScsTelemetrySource();
        TelemetryData d = source.Read();

        Assert.False(d.Connected);
        Assert.Equal("Warte auf Euro Truck Simulator 2 …", d.Status);
    }
}
