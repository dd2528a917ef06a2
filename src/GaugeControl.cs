/*
 * Draws a round dial gauge straight onto the drawing context from its dependency properties. Each
 * property is registered with AffectsRender, so any change causes a full redraw. Angle maps a
 * value onto the dial, Polar turns an angle and radius into a point around the centre, and Arc
 * builds the warning band. Nothing is drawn until Theme is set and the control has a positive
 * size. Layers are painted back to front: glow, bezel, dial, warning band, ticks and labels, unit,
 * readout, needle shadow, needle and cap.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Ets2Overlay;

/// <summary>Gauge drawn with pure WPF geometry (no extra dependencies).</summary>
public sealed class GaugeControl : FrameworkElement
{
    /// <summary>
    /// Angles are in degrees with y pointing down, so a larger angle turns clockwise on screen; the
    /// scale ends at 150+240=390, which is 30 degrees, lower-right.
    /// </summary>
    const double StartAngle = 150; // dial starts lower-left
    const double Sweep = 240;

    /// <summary>
    /// Registers a double property with AffectsRender, so setting it repaints the gauge.
    /// </summary>
    private static DependencyProperty Reg(string name, double def) =>
        DependencyProperty.Register(name, typeof(double), typeof(GaugeControl),
            new FrameworkPropertyMetadata(def, FrameworkPropertyMetadataOptions.AffectsRender));

    public double MajorStep { get => (double)GetValue(MajorStepProperty); set => SetValue(MajorStepProperty, value); }
    public double MinorStep { get => (double)GetValue(MinorStepProperty); set => SetValue(MinorStepProperty, value); }
    public double LabelDivisor { get => (double)GetValue(LabelDivisorProperty); set => SetValue(LabelDivisorProperty, value); }
    public string Unit { get => (string)GetValue(UnitProperty); set => SetValue(UnitProperty, value); }
    public bool IsSpeedometer { get => (bool)GetValue(IsSpeedometerProperty); set => SetValue(IsSpeedometerProperty, value); }

    /// <summary>
    /// MajorStep places labelled ticks and MinorStep places all ticks, in value units.
    /// </summary>
    public static readonly DependencyProperty MajorStepProperty = Reg("MajorStep", 20);
    public static readonly DependencyProperty MinorStepProperty = Reg("MinorStep", 10);
    public static readonly DependencyProperty LabelDivisorProperty = Reg("LabelDivisor", 1);
    public static readonly DependencyProperty UnitProperty =
        DependencyProperty.Register(nameof(Unit), typeof(string), typeof(GaugeControl),
            new FrameworkPropertyMetadata("km/h", FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty IsSpeedometerProperty =
        DependencyProperty.Register(nameof(IsSpeedometer), typeof(bool), typeof(GaugeControl),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

    public double Speed { get => (double)GetValue(SpeedProperty); set => SetValue(SpeedProperty, value); }
    public double Limit { get => (double)GetValue(LimitProperty); set => SetValue(LimitProperty, value); }
    public double Max { get => (double)GetValue(MaxProperty); set => SetValue(MaxProperty, value); }
    public GaugeTheme Theme { get => (GaugeTheme)GetValue(ThemeProperty); set => SetValue(ThemeProperty, value); }
    public Brush Warn { get => (Brush)GetValue(WarnProperty); set => SetValue(WarnProperty, value); }
    public string Gear { get => (string)GetValue(GearProperty); set => SetValue(GearProperty, value); }

    public static readonly DependencyProperty SpeedProperty = Reg("Speed", 0);
    public static readonly DependencyProperty LimitProperty = Reg("Limit", 0);
    public static readonly DependencyProperty MaxProperty = Reg("Max", 140);
    public static readonly DependencyProperty ThemeProperty =
        DependencyProperty.Register(nameof(Theme), typeof(GaugeTheme), typeof(GaugeControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty WarnProperty =
        DependencyProperty.Register(nameof(Warn), typeof(Brush), typeof(GaugeControl),
            new FrameworkPropertyMetadata(Brushes.Red, FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty GearProperty =
        DependencyProperty.Register(nameof(Gear), typeof(string), typeof(GaugeControl),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Takes all the space offered; when a dimension is unconstrained it asks for 170 instead.
    /// </summary>
    protected override Size MeasureOverride(Size available)
        => new(double.IsInfinity(available.Width) ? 170 : available.Width,
               double.IsInfinity(available.Height) ? 170 : available.Height);

    protected override void OnRender(DrawingContext dc)
    {
        var th = Theme;
        if (th is null) return;
        // The smaller side sets the radius, so the circle always fits; every length below is a
        // fraction of r.
        double size = Math.Min(ActualWidth, ActualHeight);
        if (size <= 0) return;
        var c = new Point(ActualWidth / 2, ActualHeight / 2);
        double r = size / 2;
        // FormattedText needs pixels-per-dip to lay out text at the right scale.
        double dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;

        // ---- outer bezel + glow ----
        if (th.Glow.A > 0)
            dc.DrawEllipse(null, new Pen(new SolidColorBrush(Color.FromArgb(144, th.Glow.R, th.Glow.G, th.Glow.B)), r * 0.08), c, r * 0.96, r * 0.96);
        // Bezel at 0.92r and dial at 0.82r sit inside the 0.96r glow ring.
        dc.DrawEllipse(new LinearGradientBrush(th.Bezel1, th.Bezel2, 90), null, c, r * 0.92, r * 0.92);
        dc.DrawEllipse(new RadialGradientBrush(th.Dial1, th.Dial2), null, c, r * 0.82, r * 0.82);

        // red/warning over-limit arc band
        if (Limit >= 1 && Limit < Max)
        {
            // The band runs from Limit to Max and is drawn only when Limit is at least 1 and below
            // Max.
            double a1 = Angle(Limit), a2 = Angle(Max);
            var arc = Arc(c, r * 0.74, a1, a2);
            // Only a solid Warn brush gives a colour to copy; any other brush falls back to red,
            // drawn partly transparent.
            var warnColor = Warn is SolidColorBrush s ? s.Color : Colors.Red;
            dc.DrawGeometry(null, new Pen(new SolidColorBrush(Color.FromArgb(176, warnColor.R, warnColor.G, warnColor.B)), r * 0.05), arc);
        }

        // ---- ticks ----
        var majorPen = new Pen(new SolidColorBrush(th.Ticks), r * 0.025) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
        var minorPen = new Pen(new SolidColorBrush(th.Ticks), r * 0.012);
        var numBrush = new SolidColorBrush(th.Numbers);
        var numFace = new Typeface(new FontFamily(th.NumberFont), FontStyles.Normal,
            th.NumberBold ? FontWeights.Bold : FontWeights.SemiBold, FontStretches.Normal);

        // Minor is at least 1 and major at least minor, so the loop always advances; the +0.1 lets
        // the tick at Max survive floating-point drift.
        double minor = Math.Max(1, MinorStep), major = Math.Max(minor, MajorStep);
        for (double v = 0; v <= Max + 0.1; v += minor)
        {
            // A tick is major when v is a whole multiple of major; with minor 10 and major 20,
            // v=20 gives 1 (major) and v=30 gives 1.5 (minor).
            bool isMajor = Math.Abs(v / major - Math.Round(v / major)) < 1e-6;
            double a = Angle(v);
            // Major ticks reach inward to 0.64r, minor ticks only to 0.70r.
            double r1 = r * 0.78, r2 = isMajor ? r * 0.64 : r * 0.7;
            dc.DrawLine(isMajor ? majorPen : minorPen, Polar(c, r1, a), Polar(c, r2, a));
            if (isMajor)
            {
                // The label is v divided by LabelDivisor and rounded, e.g. v=3000 with divisor
                // 1000 shows "3"; a divisor at or below zero is replaced by 1e-6.
                var ft = new FormattedText(Math.Round(v / Math.Max(1e-6, LabelDivisor)).ToString(System.Globalization.CultureInfo.InvariantCulture),
                    System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, numFace,
                    r * 0.13, numBrush, dpi);
                // Labels are centred on a point at half the radius along the tick's angle.
                var p = Polar(c, r * 0.50, a);
                dc.DrawText(ft, new Point(p.X - ft.Width / 2, p.Y - ft.Height / 2));
            }
        }

        // unit label
        var unitFt = new FormattedText(Unit ?? "", System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, numFace,
            r * 0.09, numBrush, dpi);
        // The unit text is centred horizontally just below the centre.
        dc.DrawText(unitFt, new Point(c.X - unitFt.Width / 2, c.Y + r * 0.13));

        // ---- digital readout ----
        bool over = Limit >= 1 && (IsSpeedometer ? Speed > (Limit + 2) : Speed >= Limit);
        // With Limit at least 1, a speedometer warns only above Limit+2 (limit 80: 82 stays
        // normal, 82.5 warns); other gauges warn once they reach Limit.
        var numFg = over ? Warn : new SolidColorBrush(th.Digital);
        var digFace = new Typeface(new FontFamily("Bahnschrift"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);
        // The readout shows the rounded absolute value, so a negative speed shows without a sign.
        var digit = new FormattedText(Math.Round(Math.Abs(Speed)).ToString("0", System.Globalization.CultureInfo.InvariantCulture),
            System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, digFace,
            r * 0.24, numFg, dpi);
        dc.DrawText(digit, new Point(c.X - digit.Width / 2, c.Y + r * 0.24));
        // The gear line is drawn only when Gear has text.
        if (!string.IsNullOrEmpty(Gear))
        {
            var g = new FormattedText(Gear, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, digFace,
                r * 0.10, numBrush, dpi);
            dc.DrawText(g, new Point(c.X - g.Width / 2, c.Y + r * 0.52));
        }

        // ---- chamfered needle + cap ----
        double nAng = Angle(Math.Clamp(Math.Abs(Speed), 0, Max));
        var tip = Polar(c, r * 0.76, nAng);
        // A negative radius puts the needle's tail behind the centre, opposite the tip.
        var back = Polar(c, -r * 0.16, nAng);
        // Offset of 0.035r at right angles to the needle; the triangle runs from back+perp to the
        // tip and back to back-perp.
        var perp = new Vector(Math.Cos((nAng + 90) * Math.PI / 180), Math.Sin((nAng + 90) * Math.PI / 180)) * (r * 0.035);
        var geo = new StreamGeometry();
        using (var g = geo.Open())
        {
            g.BeginFigure(back + perp, true, true);
            g.LineTo(tip, true, true);
            g.LineTo(back - perp, true, true);
        }
        // The shadow is the same triangle in black at 35% opacity, shifted down-right; the two
        // pushes are popped in reverse order before the real needle is drawn.
        dc.PushOpacity(0.35);
        dc.PushTransform(new TranslateTransform(r * 0.02, r * 0.03));
        dc.DrawGeometry(Brushes.Black, null, geo);
        dc.Pop();
        dc.Pop();
        dc.DrawGeometry(new SolidColorBrush(th.Needle), null, geo);
        // The cap is drawn last so it covers the needle's base.
        dc.DrawEllipse(new RadialGradientBrush(th.Cap, Color.FromRgb(16, 16, 16)), null, c, r * 0.09, r * 0.09);
    }

    /// <summary>
    /// Scales v against Max and clamps to the sweep; with Max 140, v=70 gives 150+120=270, straight
    /// up.
    /// </summary>
    private double Angle(double v) => StartAngle + Sweep * Math.Clamp(v / Max, 0, 1);

    static Point Polar(Point c, double radius, double angleDeg)
    {
        double a = angleDeg * Math.PI / 180;
        return new Point(c.X + radius * Math.Cos(a), c.Y + radius * Math.Sin(a));
    }
    static Geometry Arc(Point c, double radius, double a1, double a2)
    {
        var geo = new StreamGeometry();
        using var g = geo.Open();
        g.BeginFigure(Polar(c, radius, a1), false, false);
        // The large-arc flag is set when the span exceeds 180 degrees, and clockwise matches the
        // direction of increasing angle.
        g.ArcTo(Polar(c, radius, a2), new Size(radius, radius), 0, a2 - a1 > 180, SweepDirection.Clockwise, true, false);
        return geo;
    }
}
