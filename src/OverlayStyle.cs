/*
 * Provides a fixed catalogue of overlay display presets as an immutable record. Each preset
 * bundles the value font, outer corner radius, border placement and width, tag skew and corners,
 * value pill corner, background mode and shadow mode, plus an optional round-gauge color theme.
 * The static list All holds the presets in display order. Get returns the first preset whose Key
 * equals the given key exactly, and falls back to All[0] when nothing matches, including a null
 * key. Gauge colors are parsed from hex strings through C while the static list is being built.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Ets2Overlay
{
    /// <summary>
    /// Vordefinierter Anzeigestil für das Overlay: Schrift, Rahmen, Tags,
    /// Hintergrund (texture/glass/…) und Schatten.
    /// </summary>
    public sealed record OverlayStyle(
        string Key,
        string Name,
        string Description,
        string Font,          // Schrift der Werte
        double CornerRadius,  // Außen-Kantenradius
        string Border,        // top | left | full | none
        double BorderWidth,   // Pixel
        double TagSkew,       // Neigung der Tags in Grad
        double TagCorner,     // Tag-Radius in px (0 = gerade Kante)
        double PillCorner,    // Stilistische Pille hinter dem Wert (0 = gerade)
        string Background,    // texture | glass | scanlines | faint | flat
        string Shadow,        // drop | glow | text
        // Optionaler Cockpit-Rundinstrument-Stil. Wenn null, gibt es kein Rundinstrument.
        GaugeTheme Gauge = null)
    {
        /// <summary>
        /// The order of entries matters: Get falls back to index 0, so "standard" must stay first.
        /// Keys should stay unique, because Get returns the first match and a duplicate key would
        /// hide every later entry with that key. The positional arguments run Font, CornerRadius,
        /// Border, BorderWidth, TagSkew, TagCorner, PillCorner, Background, Shadow. For example,
        /// "sport" has no corner rounding, a 6 px bar on the left and tags tilted by -22 degrees.
        /// Only the four cockpit presets pass a GaugeTheme; the other five leave Gauge null and so
        /// show no round instrument. A Glow of "#00000000" has alpha zero and is fully transparent.
        /// </summary>
        public static readonly IReadOnlyList<OverlayStyle> All = new[]
        {
            // ---------------- Kachel-Stile ----------------
            new OverlayStyle("standard", "Standard",
                "Kante oben, schräge Tags, gewählter Hintergrund",
                "Bahnschrift", 2, "top", 3, -14, 0, 3, "texture", "drop"),
            new OverlayStyle("sport", "Sport",
                "Kräftiger Balken links, stark geneigte Tags, kantig",
                "Bahnschrift", 0, "left", 6, -22, 0, 0, "texture", "drop"),
            new OverlayStyle("glass", "Glas",
                "Abgerundet, halbtransparent mit Glanz, runde Tags",
                "Segoe UI", 12, "full", 1, 0, 9, 9, "glass", "drop"),

            // ---------------- Extras ----------------
            new OverlayStyle("digital", "Digital",
                "Leuchtende LCD-Optik mit Rasterlinien",
                "Consolas", 0, "full", 1, 0, 0, 0, "scanlines", "glow"),
            new OverlayStyle("minimal", "Minimal",
                "Fast ohne Kästen – nur Werte mit Schatten",
                "Segoe UI Semibold", 6, "none", 0, 0, 4, 4, "faint", "text"),

            // ---------------- Cockpit-Rundinstrumente ----------------
            // Klassisch: weißes Zifferblatt, roter Zeiger, Chromring.
            new OverlayStyle("cockpit-klassik", "Cockpit Klassik",
                "Rundinstrument: weißes Zifferblatt, roter Zeiger, Chromring",
                "Bahnschrift", 10, "full", 1, 0, 4, 4, "flat", "drop",
                new GaugeTheme(
                    Bezel1: C("#F2F2F2"),
                    Bezel2: C("#7A7A7A"),
                    Dial1: C("#FFFFFF"),
                    Dial2: C("#DADADA"),
                    Ticks: C("#111111"),
                    Numbers: C("#111111"),
                    Needle: C("#D7261E"),
                    Cap: C("#5A5A5A"),
                    Digital: C("#111111"),
                    Glow: C("#00000000"),
                    NumberFont: "Bahnschrift", NumberBold: true)),

            // Nacht: schwarzes Zifferblatt mit Bernstein-Beleuchtung.
            new OverlayStyle("cockpit-nacht", "Cockpit Nacht",
                "Rundinstrument: schwarzes Zifferblatt mit Bernstein-Beleuchtung",
                "Bahnschrift", 10, "none", 0, 0, 4, 4, "flat", "drop",
                new GaugeTheme(
                    Bezel1: C("#3A3A3A"),
                    Bezel2: C("#0E0E0E"),
                    Dial1: C("#1A1A1A"),
                    Dial2: C("#050505"),
                    Ticks: C("#FFB238"),
                    Numbers: C("#FFC560"),
                    Needle: C("#FF8A1E"),
                    Cap: C("#2A2A2A"),
                    Digital: C("#FFB238"),
                    Glow: C("#00000000"), NumberFont: "Bahnschrift", NumberBold: false)),

            // Amerika: cremefarbenes Zifferblatt, schwarzer Zeiger, Chrom.
            new OverlayStyle("cockpit-amerika", "Cockpit Amerika",
                "Rundinstrument: cremefarbenes Zifferblatt, schwarzer Zeiger, Chrom",
                "Bahnschrift", 6, "full", 2, 0, 3, 3, "flat", "drop",
                new GaugeTheme(
                    Bezel1: C("#FFFFFF"),
                    Bezel2: C("#8C8C8C"),
                    Dial1: C("#FFF6DF"),
                    Dial2: C("#E8DBB8"),
                    Ticks: C("#1C1C1C"),
                    Numbers: C("#1C1C1C"),
                    Needle: C("#141414"),
                    Cap: C("#B8B8B8"),
                    Digital: C("#1C1C1C"),
                    Glow: C("#00000000"),
                    NumberFont: "Georgia", NumberBold: true)),

            // Modern: dunkles Display mit blauem Leuchtring.
            new OverlayStyle("cockpit-modern", "Cockpit Modern",
                "Rundinstrument: dunkles Display mit blauem Leuchtring",
                "Segoe UI", 14, "full", 1, 0, 9, 9, "glass", "glow",
                new GaugeTheme(
                    Bezel1: C("#2B3440"),
                    Bezel2: C("#0A0E13"),
                    Dial1: C("#141B24"),
                    Dial2: C("#05080C"),
                    Ticks: C("#D6E6FF"),
                    Numbers: C("#D6E6FF"),
                    Needle: C("#FFFFFF"),
                    Cap: C("#3A4656"),
                    Digital: C("#FFFFFF"),
                    Glow: C("#2E8BFF"), NumberFont: "Segoe UI", NumberBold: false)),
        };

        /// <summary>
        /// WPF's ColorConverter.ConvertFromString returns an object, which is cast to Color here.
        /// "#RRGGBB" gives an opaque color and "#AARRGGBB" carries its own alpha. This runs during
        /// static initialization of All, so a malformed hex string would throw there. The runtime
        /// would then report the failure as a TypeInitializationException on the first use of
        /// OverlayStyle.
        /// </summary>
        static Color C(string hex) => (Color)ColorConverter.ConvertFromString(hex);

        /// <summary>Stil nach Schlüssel, Standard wenn unbekannt.</summary>
        public static OverlayStyle Get(string key) =>
            All.FirstOrDefault(s => s.Key == key) ?? All[0];
    }
}
