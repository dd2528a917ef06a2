namespace Ets2Overlay.Tests;

public class SettingsTests
{
    private static string FilePath => Path.Combine(OverlaySettings.Dir, "settings.json");

    [Fact]
    public void SaveThenLoadKeepsValuesAreasAndLayouts()
    {
        var s = new OverlaySettings { DriverName = "Anna", Style = "cockpit-nacht", Scale = 1.4, MonitorIndex = 1, DemoMode = true };
        s.SetShown("navi.time", false);
        s.SetShown("rest", true);
        s.Layout("speed").X = 120;
        s.Layout("speed").Scale = 1.5;
        s.Save();

        OverlaySettings loaded = OverlaySettings.Load();

        Assert.Equal(("Anna", "cockpit-nacht", 1.4, 1, true),
                     (loaded.DriverName, loaded.Style, loaded.Scale, loaded.MonitorIndex, loaded.DemoMode));
        Assert.False(loaded.IsShown("navi.time"));
        Assert.True(loaded.IsShown("rest"));
        Assert.Equal((120.0, 0.0, 1.5), (loaded.Layout("speed").X, loaded.Layout("speed").Y, loaded.Layout("speed").Scale));
        Assert.False(File.Exists(FilePath + ".tmp"));
    }

    [Fact]
    public void BrokenFileLoadsDefaults()
    {
        Directory.CreateDirectory(OverlaySettings.Dir);
        File.WriteAllText(FilePath, "{ kaputt");
        Assert.Equal("Fahrer", OverlaySettings.Load().DriverName);

        File.WriteAllText(FilePath, "null");
        Assert.Equal("Fahrer", OverlaySettings.Load().DriverName);
    }

    [Fact]
    public void CloneIsDeep()
    {
        var s = new OverlaySettings();
        s.Layout("navi").X = 10;
        OverlaySettings copy = s.Clone();

        copy.Layout("navi").X = 99;
        copy.SetShown("navi", false);
        copy.SetShown("engine", true);

        Assert.Equal(10, s.Layout("navi").X);
        Assert.True(s.IsShown("navi"));
        Assert.False(s.IsShown("engine"));
    }

    [Theory]
    [InlineData("navi.distance", true)]    // on by default
    [InlineData("truck.plate", false)]     // off by default
    [InlineData("rest", false)]            // area off by default
    [InlineData("gibt.es.nicht", true)]    // unknown keys count as on
    public void ShownFollowsDefaultAndSetShown(string key, bool byDefault)
    {
        var s = new OverlaySettings();
        Assert.Equal(byDefault, s.IsShown(key));

        s.SetShown(key, !byDefault);
        Assert.Equal(!byDefault, s.IsShown(key));

        s.SetShown(key, byDefault);
        Assert.Equal(byDefault, s.IsShown(key));
        Assert.Empty(s.Hidden);
        Assert.Empty(s.Enabled);
    }
}
