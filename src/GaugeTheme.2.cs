using System.Windows.Media;

namespace Ets2Overlay;

/// <summary>
/// These are plain fields, so editing them raises no change notification; assign a new Theme to
/// redraw.
/// </summary>
public sealed class GaugeTheme
{
    public Color Bezel1, Bezel2, Dial1, Dial2, Ticks, Numbers, Digital, Needle, Cap, Glow;
    public string NumberFont = "Bahnschrift";
    public bool NumberBold = true;
}
