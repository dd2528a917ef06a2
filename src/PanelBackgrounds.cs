using System.Windows;
using System.Windows.Media;

namespace Ets2Overlay;

/// <summary>Panel backgrounds, drawn in code from the panel colour (no image files).</summary>
public static class PanelBackgrounds
{
    /// <summary>The backgrounds the settings offer for the "texture" styles; the first is the fallback.</summary>
    public static readonly IReadOnlyList<string> Names = ["Holz", "Carbon", "Metall", "Einfarbig"];

    /// <summary>
    /// styleBackground is OverlayStyle.Background: "texture" draws the chosen background, the
    /// others are the style's own. The brush is frozen.
    /// </summary>
    public static Brush ForStyle(string styleBackground, string chosen, Color panel, double opacity)
    {
        Color c = WithAlpha(panel, opacity);
        Brush brush = styleBackground switch
        {
            "texture" => Texture(chosen, panel, opacity),
            // heller Glanz oben, zur Panelfarbe hin auslaufend
            "glass" => new LinearGradientBrush(WithAlpha(Mix(panel, Colors.White, 0.25), opacity), c, 90),
            // jede dritte Pixelzeile dunkler
            "scanlines" => Tile(c, WithAlpha(Mix(panel, Colors.Black, 0.5), opacity), 3, new Rect(0, 2, 3, 1)),
            "faint" => new SolidColorBrush(WithAlpha(panel, opacity * 0.35)),
            _ => new SolidColorBrush(c),
        };
        brush.Freeze();
        return brush;
    }

    /// <summary>Linear blend per channel: t 0 gives a, t 1 gives b.</summary>
    public static Color Mix(Color a, Color b, double t)
    {
        byte M(byte x, byte y) => (byte)Math.Round(x + (y - x) * Math.Clamp(t, 0, 1));
        return Color.FromArgb(M(a.A, b.A), M(a.R, b.R), M(a.G, b.G), M(a.B, b.B));
    }

    private static Brush Texture(string chosen, Color panel, double opacity)
    {
        // Unknown names fall back to the first background.
        string name = Names.Contains(chosen) ? chosen : Names[0];
        Color dark = WithAlpha(Mix(panel, Colors.Black, 0.35), opacity);
        Color light = WithAlpha(Mix(panel, Colors.White, 0.12), opacity);
        Color c = WithAlpha(panel, opacity);
        switch (name)
        {
            case "Holz":
                // Maserung: unregelmäßige, warm getönte Streifen quer über das Panel
                Color warm = WithAlpha(Mix(panel, Color.FromRgb(0x6B, 0x42, 0x26), 0.35), opacity);
                var wood = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(0.08, 0.3), SpreadMethod = GradientSpreadMethod.Repeat };
                foreach (var (color, offset) in new[] { (warm, 0.0), (c, 0.3), (warm, 0.45), (dark, 0.6), (warm, 0.85), (warm, 1.0) })
                    wood.GradientStops.Add(new GradientStop(color, offset));
                return wood;
            case "Carbon":
                // Köpergewebe als 4×4-Kachel mit zwei helleren Feldern
                return Tile(dark, light, 4, new Rect(0, 0, 2, 2), new Rect(2, 2, 2, 2));
            case "Metall":
                // gebürstet: feine senkrechte Riefen
                return Tile(c, light, 3, new Rect(0, 0, 1, 3));
            default:
                return new SolidColorBrush(c);
        }
    }

    /// <summary>A size×size tile in the base colour with the given rectangles in the second colour.</summary>
    private static Brush Tile(Color background, Color line, double size, params Rect[] marks)
    {
        var group = new DrawingGroup();
        group.Children.Add(new GeometryDrawing(new SolidColorBrush(background), null, new RectangleGeometry(new Rect(0, 0, size, size))));
        foreach (Rect r in marks)
            group.Children.Add(new GeometryDrawing(new SolidColorBrush(line), null, new RectangleGeometry(r)));
        return new DrawingBrush(group)
        {
            TileMode = TileMode.Tile,
            Viewport = new Rect(0, 0, size, size),
            ViewportUnits = BrushMappingMode.Absolute,
            Stretch = Stretch.None,
        };
    }

    private static Color WithAlpha(Color c, double opacity)
        => Color.FromArgb((byte)Math.Round(c.A * Math.Clamp(opacity, 0, 1)), c.R, c.G, c.B);
}
