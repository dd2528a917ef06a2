using System.Windows.Media;

namespace Ets2Overlay;

/// <summary>
/// All colours a speedometer needs. A record is immutable, so changing a colour means assigning a
/// new Theme, which redraws.
/// </summary>
public sealed record GaugeTheme(
    Color Bezel1, Color Bezel2,     // chrome ring, light edge + dark rim
    Color Dial1, Color Dial2,       // face gradient
    Color Ticks, Color Numbers,     // scale marks and labels
    Color Needle, Color Cap,        // pointer and hub
    Color Digital,                  // digital readouts
    Color Glow,                     // needle halo / bloom
    string NumberFont = "Bahnschrift",  // speed digits
    bool NumberBold = true);
