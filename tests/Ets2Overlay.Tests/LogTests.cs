namespace Ets2Overlay.Tests;

public class LogTests
{
    [Fact]
    public void ResetStartsAFreshLogAndWriteAppends()
    {
        string path = Path.Combine(OverlaySettings.Dir, "overlay.log");
        Log.Write("alt");
        Log.Reset();
        Parallel.For(0, 20, i => Log.Write("Zeile " + i));

        string[] lines = File.ReadAllLines(path);

        Assert.DoesNotContain(lines, l => l.EndsWith("alt"));
        for (int i = 0; i < 20; i++)
            Assert.Single(lines, l => l.EndsWith("  Zeile " + i));
    }
}
