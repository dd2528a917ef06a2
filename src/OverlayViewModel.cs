/*
 * Turns the latest telemetry snapshot and the overlay settings into text, numbers, brushes, layout
 * values and visibility flags that a WPF overlay binds to. ApplySettings rebuilds the colour
 * brushes and style resources. Update swaps in a new TelemetryData and restarts the event timer
 * when a new event arrives. Both of these, like the OverlayVisible, EditMode and SetLicensed
 * setters, end in RaiseAll, which makes the bindings re-read every property. Most getters compute
 * from the current settings, snapshot and style on each read, and section and item keys are
 * resolved through small indexer objects so XAML can bind per key.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Ets2Overlay.Telemetry;

namespace Ets2Overlay;

public sealed class OverlayViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// All number formatting and upper-casing goes through this culture, so N0 prints 12345 as
    /// 12.345 and decimals use a comma.
    /// </summary>
    private static readonly System.Globalization.CultureInfo De = System.Globalization.CultureInfo.GetCultureInfo("de-DE");
    /// <summary>
    /// Indexed by FormatGameTime with the day count modulo 7, so game minute 0 falls on the first
    /// entry.
    /// </summary>
    private static readonly string[] Days = { "Mo", "Di", "Mi", "Do", "Fr", "Sa", "So" };
    /// <summary>
    /// Replaced as a whole by ApplySettings and read live by most getters and the lookups.
    /// </summary>
    private OverlaySettings _s;
    /// <summary>
    /// Starts as an empty snapshot so getters have something to read before the first Update.
    /// </summary>
    private TelemetryData _d = new();
    private bool _visible = true;
    /// <summary>
    /// These brush defaults are all overwritten by ApplySettings, which the constructor runs.
    /// </summary>
    private Brush _accent = Brushes.Orange;
    private Brush _panel = Brushes.Black;
    private Brush _text = Brushes.White;
    private Brush _label = Brushes.Gray;
    private Brush _money = Brushes.Gold;
    private Brush _warn = Brushes.Red;
    private Brush _inactive = Brushes.DimGray;
    private Brush _onAccent = Brushes.White;
    /// <summary>
    /// Replaced by OverlayStyle.Get in ApplySettings, and the effect, font, tag transform and panel
    /// border below are derived from it in BuildStyleResources.
    /// </summary>
    private OverlayStyle _style = OverlayStyle.All[0];
    private Effect _effect;
    private FontFamily _font = new("Bahnschrift");
    private Transform _tagTransform = Transform.Identity;
    private Brush _panelBorder = Brushes.Transparent;

    /// <summary>
    /// False until SetLicensed is called, so the watermark shows by default.
    /// </summary>
    private bool _licensed;
    /// <summary>
    /// Last EventId seen by Update; a different id restarts the event timer.
    /// </summary>
    private int _lastEventId;
    /// <summary>
    /// MinValue makes EventVisible's elapsed-time check fail until Update stamps a new event.
    /// </summary>
    private DateTime _eventShownAt = DateTime.MinValue;
    private static readonly TimeSpan EventDuration = TimeSpan.FromSeconds(8);

    /// <summary>
    /// Binds as Show[key] in XAML and maps IsVisible onto Visible or Collapsed.
    /// </summary>
    public sealed class VisibilityLookup
    {
        private readonly OverlayViewModel _vm;
        public VisibilityLookup(OverlayViewModel vm) => _vm = vm;
        public Visibility this[string key] => _vm.IsVisible(key) ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// ApplySettings ends in RaiseAll, which assigns Show, so the null! initializer is never seen
    /// once construction returns.
    /// </summary>
    public OverlayViewModel(OverlaySettings settings)
    {
        _s = settings;
        ApplySettings(settings);
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void RaiseAll()
    {
        // Show gets a new instance on each refresh, so bindings through its indexer see a changed
        // object along with the notification below.
        Show = new VisibilityLookup(this);
        // An empty property name tells WPF bindings that every property on this object changed, so
        // one call refreshes the whole overlay.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
    }

    public VisibilityLookup Show { get; private set; } = null!;

    /// <summary>
    /// Keys without a dot name a whole section, and keys with a dot name an item that only reads
    /// its setting.
    /// </summary>
    public bool IsVisible(string key)
    {
        if (!key.Contains('.')) // a section, disables everything inside
        {
            // Edit mode shows every section, even unticked ones, so they can be arranged;
            // OpacityLookup dims the unticked ones.
            if (_edit) return true;
            // Outside edit mode a section needs On and its own setting ticked.
            if (!On || !_s.IsShown(key)) return false;
            // Some sections also need data. With warnings.only ticked, warnings appears only while
            // a warning lamp is lit. The rest section needs a reading other than the int.MinValue
            // marker, and the speed section needs its value or gear item.
            return key switch
            {
                "warnings" => _s.IsShown("warnings.only") ? AnyWarning : true,
                "events" => EventVisible,
                "rest" => _d.RestMinutes != int.MinValue,
                "channel" => HasChannel,
                "speed" => _s.IsShown("speed.value") || _s.IsShown("speed.gear"),
                "limit" => SignVisible,
                _ => true,
            };
        }
        // Item keys ignore edit mode and connection state, because the section check already hides
        // them together with their section.
        return _s.IsShown(key);
    }

    /// <summary>
    /// Called from ApplySettings after _style and _accent are set, since both feed the resources
    /// built here.
    /// </summary>
    private void BuildStyleResources(Color accent)
    {
        _font = new FontFamily(_style.Font);
        // Any shadow name other than glow or text falls back to the plain dark drop shadow.
        _effect = _style.Shadow switch
        {
            "glow" => new DropShadowEffect { Color = accent, BlurRadius = 16, ShadowDepth = 0, Opacity = 0.75 },
            // legibility shadow that stroke fonts can carry without looking like a panel
            "text" => new DropShadowEffect { Color = Colors.Black, BlurRadius = 5, ShadowDepth = 1.2, Opacity = 0.95 },
            _ => new DropShadowEffect { Color = Colors.Black, BlurRadius = 12, ShadowDepth = 2, Opacity = 0.55 },
        };
        // A frozen Freezable is read-only and can be shared by every panel that binds it.
        _effect.Freeze();

        _tagTransform = new SkewTransform(_style.TagSkew, 0);
        _tagTransform.Freeze();

        // The glass style tints the border with the accent at alpha 0x99 out of 0xFF; other styles
        // reuse the opaque accent brush.
        _panelBorder = _style.Key == "glass"
            ? Solid(Color.FromArgb(0x99, accent.R, accent.G, accent.B))
            : _accent;
    }

    // ----- style exposure to the panels ----------------------------------

    public OverlayStyle CurrentStyle => _style;

    /// <summary>
    /// HasGauge and ShowDigits never hold together: a style with a gauge theme draws the dial,
    /// otherwise digits show, and neither shows when speed.value is off.
    /// </summary>
    public bool HasGauge => _style.Gauge != null && _s.IsShown("speed.value");
    public bool ShowDigits => _style.Gauge == null && _s.IsShown("speed.value");
    public GaugeTheme? GaugeTheme => _style.Gauge;
    /// <summary>
    /// The dial gets a positive speed even while reversing.
    /// </summary>
    public double SpeedValue => Km(Math.Abs(_d.SpeedKmh));
    /// <summary>
    /// The value is 0 when the limit is below 1, which HasSpeedLimit treats as no limit.
    /// </summary>
    public double LimitValue => HasSpeedLimit ? Km(_d.SpeedLimitKmh) : 0;
    /// <summary>
    /// An empty string hides the gear in the gauge when speed.gear is off.
    /// </summary>
    public string GaugeGear => _s.IsShown("speed.gear") ? GearText : "";

    public FontFamily OverlayFont => _font;
    public Effect PanelEffect => _effect;
    public Transform TagTransform => _tagTransform;
    public Brush PanelBorderBrush => _panelBorder;
    public CornerRadius PanelCorner => new(_style.CornerRadius);
    public CornerRadius TagCorner => new(_style.TagCorner);
    public CornerRadius PillCorner => new(_style.PillCorner);

    /// <summary>Styles put the accent on the top edge, on the left, all round or nowhere.</summary>
    public Thickness PanelBorderThickness => _style.Border switch
    {
        "left" => new Thickness(_style.BorderWidth, 0, 0, 0),
        "full" => new Thickness(_style.BorderWidth),
        "none" => new Thickness(0),
        _ => new Thickness(0, _style.BorderWidth, 0, 0),
    };

    /// <summary>Text starts after the accent, not behind it.</summary>
    public Thickness PanelPadding => _style.Border == "left"
        ? new Thickness(14, 10, 18, 12)
        : _style.Key == "minimal" ? new Thickness(10, 6, 12, 8)
        : new Thickness(16, 10, 18, 12);

    /// <summary>
    /// Refreshes everything so ShowWatermark follows at once.
    /// </summary>
    public void SetLicensed(bool licensed) { _licensed = licensed; RaiseAll(); }

    /// <summary>In the free version a watermark wanders the screen corners on its own.</summary>
    public bool ShowWatermark => !_licensed && (_visible && _d.Connected || _edit);
    public string WatermarkText => "streamer-page.example";

    /// <summary>
    /// The clock is cut into 45-second slots, and the slot number modulo 4 picks a corner: 0 top
    /// left, 1 top right, 2 bottom right, 3 bottom left, so the mark moves clockwise. It only moves
    /// when a refresh re-reads it.
    /// </summary>
    private int WatermarkCorner =>
        (int)(DateTime.UtcNow.Ticks / TimeSpan.FromSeconds(45).Ticks % 4);

    public HorizontalAlignment WatermarkH =>
        WatermarkCorner is 1 or 2 ? HorizontalAlignment.Right : HorizontalAlignment.Left;

    public VerticalAlignment WatermarkV =>
        WatermarkCorner is 2 or 3 ? VerticalAlignment.Bottom : VerticalAlignment.Top;

    // Visibility is looked up per key in XAML while hidden areas are pulled apart by the editor,
    // so the looks are one generic lookup each rather than a property per key.
    public OpacityLookup AreaOpacity => new(this);
    /// <summary>
    /// Both lookups are built new on each read, so they reflect the current settings and edit mode.
    /// </summary>
    public GlyphLookup ToggleGlyph => new(this);

    public sealed class OpacityLookup
    {
        private readonly OverlayViewModel _vm;
        public OpacityLookup(OverlayViewModel vm) => _vm = vm;
        /// <summary>
        /// In edit mode, keys switched off in the settings stay on screen at 35 % opacity;
        /// otherwise everything is fully opaque.
        /// </summary>
        public double this[string key] => _vm._edit && !_vm._s.IsShown(key) ? 0.35 : 1.0;
    }

    public sealed class GlyphLookup
    {
        private readonly OverlayViewModel _vm;
        public GlyphLookup(OverlayViewModel vm) => _vm = vm;
        /// <summary>
        /// Shown keys get the remove glyph and hidden keys the add glyph.
        /// </summary>
        public string this[string key] => _vm._s.IsShown(key) ? "✕" : "+";
    }

    public void Update(TelemetryData data)
    {
        // Only a change of EventId starts a new timer, so repeated frames carrying the same event
        // don't keep the card past EventDuration.
        if (data.EventId != _lastEventId)
        {
            _lastEventId = data.EventId;
            _eventShownAt = DateTime.UtcNow;
        }
        // EventVisible compares against the stamp only when re-read, so the card hides at the
        // first refresh after eight seconds.
        _d = data;
        RaiseAll();
    }

    /// <summary>
    /// Lit switches use the accent and warning lamps the warn colour; both fall back to the dimmed
    /// inactive brush.
    /// </summary>
    private Brush Lamp(bool on) => on ? _accent : _inactive;
    private Brush WarnLamp(bool on) => on ? _warn : _inactive;
    /// <summary>
    /// Rounds first with the default to-even rule, so 12.5 becomes 12 and 1234.6 prints as 1.235.
    /// </summary>
    private static string N0(double v) => Math.Round(v).ToString("N0", De);
    /// <summary>
    /// Always one decimal with a comma, e.g. 13.8 as 13,8 and 7 as 7,0.
    /// </summary>
    private static string N1(double v) => v.ToString("0.0", De);

    // ----- truck instruments ---------------------------------------------

    public string RestText
    {
        get
        {
            // int.MinValue marks a missing rest reading; it prints a dash here, and IsVisible
            // hides the rest section.
            if (_d.RestMinutes == int.MinValue) return "–";
            // Zero or negative minutes mean rest is due now; otherwise 125 minutes shows as 2:05
            // h.
            return _d.RestMinutes <= 0 ? "JETZT" : FormatHm(_d.RestMinutes);
        }
    }

    /// <summary>
    /// Turns to the warn colour under one hour left, but only when rest.warn is ticked and a
    /// reading exists.
    /// </summary>
    public Brush RestBrush => _s.IsShown("rest.warn") && _d.RestMinutes != int.MinValue && _d.RestMinutes < 60
        ? _warn : _text;

    public string RpmText => N0(_d.Rpm);
    /// <summary>
    /// The fraction divides by the engine's own maximum, while RpmMax rounds the scale up to the
    /// next 500. A 2650 maximum gives a 3000 scale with the redline at 2520, and no maximum gives
    /// 2500. RpmBrush warns above 84 % of the engine's maximum, not of the scale.
    /// </summary>
    public double RpmFraction => _d.RpmMax > 0 ? Math.Clamp(_d.Rpm / _d.RpmMax, 0f, 1f) : 0f;

    /// <summary>The tick marks are spaced for the largest engine, so the scale is fitted to the
    /// truck instead. Scaled to the next 500 keeps the numbers in rounding steps.</summary>
    public double RpmMax => _d.RpmMax > 0 ? Math.Ceiling(_d.RpmMax / 500) * 500 : 2500;

    /// <summary>Where the redline starts on the scale.</summary>
    public double RpmRed => RpmMax * 0.84;

    /// <summary>The number itself, for the analog dial in the middle gauge.</summary>
    public double RpmValue => _d.Rpm;
    public bool RpmGaugeVisible => _style.Gauge != null && _s.IsShown("engine.rpm");
    public bool RpmBarVisible => _style.Gauge == null && _s.IsShown("engine.rpm");
    public Brush RpmBrush => RpmFraction > 0.84 ? _warn : _accent;

    /// <summary>Level 0 reads as off, or as MB while the motor brake is on.</summary>
    public string RetarderText => _d.RetarderLevel > 0
        ? $"{_d.RetarderLevel}/{Math.Max(_d.RetarderSteps, _d.RetarderLevel)}"
        : _d.MotorBrake ? "MB" : "AUS";

    /// <summary>
    /// AvgConsumption is multiplied by 100 to give l/100 km, so it is taken as litres per km, and
    /// mpg is 235.215 divided by that figure. For example, 0.35 gives 35,0 l/100 km or 6,7 mpg.
    /// </summary>
    public string ConsumptionText => _d.AvgConsumption > 0
        ? (Imperial ? N1(235.215 / (_d.AvgConsumption * 100)) + " mpg"
                    : N1(_d.AvgConsumption * 100) + " l/100 km")
        : "–";

    /// <summary>
    /// Fill level as a percent of the tank, e.g. 40 of 80 gives 50 %, or a dash when the capacity
    /// is unknown.
    /// </summary>
    public string AdBlueText => _d.AdBlueCapacity > 0 ? N0(_d.AdBlue / _d.AdBlueCapacity * 100) + " %" : "–";

    // ----- consumption, damage, pneumatics, electrics ---------------------

    public string DmgEngine => N0(_d.DamageEngine) + " %";
    public string DmgTransmission => N0(_d.DamageTransmission) + " %";
    public string DmgCabin => N0(_d.DamageCabin) + " %";
    public string DmgChassis => N0(_d.DamageChassis) + " %";
    public string DmgWheels => N0(_d.DamageWheels) + " %";

    public string AirText => Pressure(_d.AirPressureBar);
    public string BrakeTempText => Temp(_d.BrakeTemp);
    public string OilPText => Pressure(_d.OilPressureBar);
    public string OilTText => Temp(_d.OilTemp);
    public string WaterText => Temp(_d.WaterTemp);

    /// <summary>
    /// These unit helpers follow Imperial: 90 °C gives 194 °F, 8 bar gives 116 psi and 400 l gives
    /// 106 gal.
    /// </summary>
    private string Temp(double c) => Imperial ? N0(c * 9 / 5 + 32) + " °F" : N0(c) + " °C";
    private string Pressure(double bar) => Imperial ? N0(bar * 14.5038) + " psi" : N1(bar) + " bar";
    private string Volume(double l) => Imperial ? N0(l * 0.264172) + " gal" : N0(l) + " l";

    public string BatteryText => N1(_d.BatteryVolt) + " V";

    public Brush AirBrush => _d.WarnAirPressure || _d.WarnAirEmergency ? _warn : _text;
    /// <summary>
    /// Brake temperature has no warning flag in the data, so a fixed threshold of 250 is used.
    /// </summary>
    public Brush BrakeTempBrush => _d.BrakeTemp > 250f ? _warn : _text;
    public Brush OilPBrush => _d.WarnOilPressure ? _warn : _text;
    public Brush WaterBrush => _d.WarnWaterTemp ? _warn : _text;
    public Brush BatteryBrush => _d.WarnBattery ? _warn : _text;

    // ----- warning lights --------------------------------------------------

    private bool AnyWarning => _d.WarnAirPressure || _d.WarnAirEmergency || _d.WarnFuel || _d.WarnAdBlue
                               || _d.WarnOilPressure || _d.WarnWaterTemp || _d.WarnBattery;

    public Brush WarnAirBrush => WarnLamp(_d.WarnAirPressure);
    public Brush WarnEmergencyBrush => WarnLamp(_d.WarnAirEmergency);
    public Brush WarnFuelBrush => WarnLamp(_d.WarnFuel);
    public Brush WarnAdBlueBrush => WarnLamp(_d.WarnAdBlue);
    public Brush WarnOilBrush => WarnLamp(_d.WarnOilPressure);
    public Brush WarnWaterBrush => WarnLamp(_d.WarnWaterTemp);
    public Brush WarnBatteryBrush => WarnLamp(_d.WarnBattery);

    // ----- remaining lights and switches -----------------------------------

    public Brush HazardBrush => WarnLamp(_d.Hazard);
    public Brush BeaconBrush => Lamp(_d.Beacon);
    public Brush AuxBrush => Lamp(_d.AuxLights);
    public Brush BrakeLightBrush => WarnLamp(_d.BrakeLight);
    public Brush ReverseBrush => Lamp(_d.Reverse);

    /// <summary>
    /// The retarder lamp lights for any retarder step or for the motor brake alone.
    /// </summary>
    public Brush RetarderBrush => Lamp(_d.RetarderLevel > 0 || _d.MotorBrake);
    public string RetarderPill => _d.RetarderLevel > 0 ? $"RET {_d.RetarderLevel}" : "RET";
    public Brush WipersBrush => Lamp(_d.Wipers);
    public Brush DiffLockBrush => Lamp(_d.DiffLock);
    public Brush LiftAxleBrush => Lamp(_d.LiftAxle);

    // ----- vehicle ---------------------------------------------------------

    public string PlateText => string.IsNullOrEmpty(_d.LicensePlate) ? "–" : _d.LicensePlate;
    public string CargoDamageText => N1(_d.CargoDamagePercent) + " %";
    /// <summary>
    /// Cargo damage warns from 5 %, while trailer and truck damage warn from 10 %.
    /// </summary>
    public Brush CargoDamageBrush => _d.CargoDamagePercent >= 5f ? _warn : _text;
    public string MarketText => _d.SpecialJob ? "Sonderauftrag" : string.IsNullOrEmpty(_d.JobMarket) ? "–" : _d.JobMarket;
    public string UnitsText => _d.CargoUnits > 0 ? _d.CargoUnits.ToString(De) : "–";

    // ----- trailer ---------------------------------------------------------

    public string TrailerNameText => !_d.TrailerAttached ? "Kein Anhänger"
        : _d.TrailerCount > 1 ? $"{_d.TrailerName} (+{_d.TrailerCount - 1})" : _d.TrailerName;
    /// <summary>
    /// Trailer name and plate show only with a trailer attached. With more than one trailer, the
    /// name adds a count of the others, so 3 trailers give the name followed by (+2).
    /// </summary>
    public string TrailerPlateText => _d.TrailerAttached && _d.TrailerPlate.Length > 0 ? _d.TrailerPlate : "–";
    public string TrailerDamageText => _d.TrailerAttached ? N0(_d.TrailerDamage) + " %" : "–";
    public Brush TrailerDamageBrush => _d.TrailerDamage >= 10f ? _warn : _text;

    // ----- event card and driver input -------------------------------------

    public bool EventVisible => _edit || (!string.IsNullOrEmpty(_d.EventKind)
        && DateTime.UtcNow - _eventShownAt < EventDuration && _s.IsShown("events." + _d.EventKind));

    /// <summary>
    /// In edit mode an empty title and text get placeholder wording, so the card has something to
    /// show while it is placed.
    /// </summary>
    public string EventTitle => _edit && string.IsNullOrEmpty(_d.EventTitle) ? "EREIGNIS" : _d.EventTitle;
    public string EventText => _edit && string.IsNullOrEmpty(_d.EventText)
        ? "Lieferung, Strafzettel, Maut, Fähre …" : FormatEvent(_d.EventText);

    /// <summary>
    /// Replaces placeholders such as {dist:12.4} or {money:-500}, parsing the number with the
    /// invariant culture. Distances are converted and given DistUnit, so 12.4 prints as 12 km or 8
    /// mi, and money goes through Currency.
    /// </summary>
    private string FormatEvent(string text) =>
        System.Text.RegularExpressions.Regex.Replace(text, @"\{(dist|money):(-?[0-9.]+)\}",
            m =>
            {
                var v = double.Parse(m.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture);
                return m.Groups[1].Value == "dist"
                    ? N0(Km(v)) + " " + DistUnit
                    : Currency(v);
            });

    /// <summary>
    /// Fines and cancellations use the warn colour, deliveries the money colour, and any other kind
    /// the accent.
    /// </summary>
    public Brush EventBrush => _d.EventKind switch
    {
        "fined" or "cancelled" => _warn,
        "delivered" => _money,
        _ => _accent,
    };

    /// <summary>
    /// Pedal inputs are clamped to 0..1.
    /// </summary>
    public double ThrottleFraction => Math.Clamp(_d.InThrottle, 0f, 1f);
    public double BrakeFraction => Math.Clamp(_d.InBrake, 0f, 1f);
    public double ClutchFraction => Math.Clamp(_d.InClutch, 0f, 1f);
    /// <summary>0 = centre, left of it is negative in the game, so the pointer moves right to match the wheel.
    /// An input of −0.5 gives +27.5. The result is clamped to ±55.</summary>
    public double SteeringOffset => Math.Clamp(-_d.InSteering, -1f, 1f) * 55f;

    // ----- instrument frame and retarder lever ------------------------------

    private bool Frameless => _style.Gauge != null && !_s.InstrumentFrame;
    /// <summary>
    /// Frameless applies only to gauge styles with InstrumentFrame off, and then the instrument
    /// drops its panel fill and border.
    /// </summary>
    public Brush InstrumentBackground => Frameless ? Brushes.Transparent : _panel;
    public Thickness InstrumentBorderThickness => Frameless ? new Thickness(0) : PanelBorderThickness;

    /// <summary>
    /// Gauge styles draw a lever and other styles the text; RetarderSteps falls back to 4 when the
    /// truck reports none.
    /// </summary>
    public bool LeverVisible => _style.Gauge != null && _s.IsShown("engine.retarder");
    public bool RetarderTextVisible => _style.Gauge == null && _s.IsShown("engine.retarder");
    public uint RetarderLevel => _d.RetarderLevel;
    public uint RetarderSteps => _d.RetarderSteps > 0 ? _d.RetarderSteps : 4u;
    public bool MotorBrakeOn => _d.MotorBrake;

    // ----- stats tab --------------------------------------------------------

    public string GameText => string.IsNullOrEmpty(_d.GameName) ? "–" : _d.GameName + " " + _d.GameVersion;
    public string PluginText => string.IsNullOrEmpty(_d.PluginVersion) ? "–" : _d.PluginVersion;
    public string MpText => _d.Multiplayer ? "JA" : "NEIN";

    public string ShifterText => string.IsNullOrEmpty(_d.Shifter) ? "–" : _d.Shifter;
    /// <summary>
    /// For example, 12 forward and 2 reverse gears read 12 + 2 R.
    /// </summary>
    public string GearsText => _d.GearsForward > 0 ? $"{_d.GearsForward} + {_d.GearsReverse} R" : "–";
    public string DiffText => _d.DiffRatio > 0 ? _d.DiffRatio.ToString("0.00", De) : "–";
    public string RpmMaxText => _d.RpmMax > 0 ? N0(_d.RpmMax) + " U/min" : "–";
    public string WheelsText => _d.WheelCount > 0 ? $"{_d.WheelCount} / {_d.PoweredWheels}" : "–";
    public string CapacityText => _d.FuelCapacity > 0
        ? Volume(_d.FuelCapacity) + " / " + Volume(_d.AdBlueCapacity) : "–";
    public string ElectricText => _d.Electric ? "AN" : "AUS";

    public string CountryText => string.IsNullOrEmpty(_d.PlateCountry) ? "–" : _d.PlateCountry;
    public string BacklightText => N0(_d.Backlight * 100) + " %";
    /// <summary>
    /// Non-negative angles get an explicit plus sign, so 2.4 prints as +2,4°.
    /// </summary>
    public string PitchText => (_d.PitchDeg >= 0 ? "+" : "") + N1(_d.PitchDeg) + "°";
    public string RollText => (_d.RollDeg >= 0 ? "+" : "") + N1(_d.RollDeg) + "°";
    /// <summary>
    /// The two-section format gives both accelerations an explicit sign, with zero shown as +0,00.
    /// </summary>
    public string AccelText => _d.AccelLongG.ToString("+0.00;-0.00", De) + " / "
                               + _d.AccelLatG.ToString("+0.00;-0.00", De) + " g";
    public string AltitudeText => Imperial ? N0(_d.AltitudeM * 3.28084) + " ft" : N0(_d.AltitudeM) + " m";
    public string SurfaceText => string.IsNullOrEmpty(_d.Surface) ? "–" : _d.Surface;
    public string TrailerBodyText => _d.TrailerAttached && _d.TrailerBody.Length > 0 ? _d.TrailerBody : "–";
    public string TrDmgBody => N0(_d.TrailerDmgBody) + " %";
    public string TrDmgChassis => N0(_d.TrailerDmgChassis) + " %";
    public string TrDmgWheels => N0(_d.TrailerDmgWheels) + " %";
    public string TrDmgCargo => N1(_d.TrailerDmgCargo) + " %";
    public Brush TrailerLiftBrush => Lamp(_d.TrailerLiftAxle);

    public string UnitMassText => _d.UnitMassKg > 0
        ? (Imperial ? N0(_d.UnitMassKg * 2.20462) + " lb" : N0(_d.UnitMassKg) + " kg") : "–";
    public double HeadingDeg => _d.HeadingDeg;

    private static readonly string[] Dirs = { "N", "NO", "O", "SO", "S", "SW", "W", "NW" };
    /// <summary>
    /// The heading is split into 45-degree sectors rounded to the nearest, with 360 wrapping back
    /// to N. For 350, 350/45 is 7.78, which rounds to 8, and 8 modulo 8 is 0, giving N.
    /// </summary>
    public string CompassText => Dirs[(int)Math.Round(_d.HeadingDeg / 45f) % 8] + "  " + N0(_d.HeadingDeg) + "°";
    public string CoordsText => "X " + N0(_d.PosX) + "  ·  Z " + N0(_d.PosZ);

    /// <summary>
    /// Order matters here: _accent and _style must be set before PanelBackgrounds.ForStyle and
    /// BuildStyleResources read them.
    /// </summary>
    public void ApplySettings(OverlaySettings s)
    {
        _s = s;
        // A colour string that fails to parse falls back to the default given beside it.
        var accent = ParseColor(s.Accent, Color.FromRgb(0xFF, 0x66, 0x00));
        var panel = ParseColor(s.PanelColor, Color.FromRgb(0x17, 0x17, 0x17));
        _accent = Solid(accent);
        _style = OverlayStyle.Get(s.Style);
        _panel = PanelBackgrounds.ForStyle(_style.Background, s.Background, panel, s.PanelOpacity);
        BuildStyleResources(accent);
        _text = Solid(ParseColor(s.TextColor, Colors.White));
        _label = Solid(ParseColor(s.LabelColor, Color.FromRgb(0x9C, 0x9C, 0x9C)));
        _money = Solid(ParseColor(s.MoneyColor, Color.FromRgb(0xE8, 0xB5, 0x47)));
        _warn = Solid(ParseColor(s.WarnColor, Color.FromRgb(0xE0, 0x45, 0x3A)));
        // The inactive lamp colour comes from PanelBackgrounds.Mix of the panel colour and white
        // with 0.10, so it follows the panel rather than the accent.
        _inactive = Solid(PanelBackgrounds.Mix(panel, Colors.White, 0.10));
        // dark text on a light accent, light text on a dark one
        var accentLum = (0.299 * accent.R + 0.587 * accent.G + 0.114 * accent.B) / 255.0;
        // The default orange gives (0.299·255 + 0.587·102)/255 ≈ 0.53, which is below 0.72, so
        // text on it is white.
        _onAccent = accentLum > 0.72 ? Solid(Color.FromRgb(0x11, 0x11, 0x11)) : Brushes.White;
        RaiseAll();
    }

    public bool OverlayVisible
    {
        get => _visible;
        // Every toggle refreshes all bindings, since many getters depend on visibility.
        set { _visible = value; RaiseAll(); }
    }

    public Brush AccentBrush => _accent;
    public Brush PanelBrush => _panel;
    public Brush TextBrush => _text;
    public Brush LabelBrush => _label;
    public Brush OnAccentBrush => _onAccent;
    public Brush InactiveBrush => _inactive;
    /// <summary>
    /// The scale from the settings is held to 0.5..2.5.
    /// </summary>
    public double Scale => Math.Clamp(_s.Scale, 0.5, 2.5);

    private bool _edit;

    public bool EditMode
    {
        get => _edit;
        set { _edit = value; RaiseAll(); }
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so edit mode turns this on even when the overlay is hidden
    /// or disconnected; ShowWatermark uses the same grouping.
    /// </summary>
    private bool On => _visible && _d.Connected || _edit;

    // ----- speed ----------------------------------------------------------

    public bool IsDemo => _s.DemoMode;

    /// <summary>
    /// The waiting hint shows only while visible, not editing and not connected.
    /// </summary>
    public bool ShowStatus => _visible && !_edit && _s.ShowStatusHint && !_d.Connected;
    public string StatusText => string.IsNullOrEmpty(_d.Status)
        ? "Warte auf Euro Truck Simulator 2 …"
        : _d.Status;

    public string GameTime => FormatGameTime(_d.GameTimeMinutes);

    public string NaviHeader => _d.HasJob && _d.DestinationCompany.Length > 0
        ? "ENTLADESTELLE: " + _d.DestinationCompany.ToUpper(De)
        : "FREIE FAHRT";

    /// <summary>
    /// A Units setting of imperial forces imperial and metric forces metric; any other value
    /// follows IsAts.
    /// </summary>
    public bool Imperial => _s.Units == "imperial" || (_s.Units != "metric" && _d.IsAts);
    private double Km(double km) => Imperial ? km * 0.621371 : km;
    public string DistUnit => Imperial ? "mi" : "km";
    public string SpeedUnit => Imperial ? "mph" : "km/h";
    public string SpeedUnitUpper => Imperial ? "MPH" : "KM/H";
    /// <summary>
    /// The currency follows IsAts, not the units setting, so a metric display still prints dollars
    /// when IsAts is set.
    /// </summary>
    private string Currency(double v) => _d.IsAts ? "$" + v.ToString("N0", De) : v.ToString("N0", De) + " €";

    /// <summary>
    /// The gauge runs from 0 to 140 km/h with major and minor steps of 20 and 10, or from 0 to 90
    /// mph with steps of 10 and 5.
    /// </summary>
    public double GaugeMax => Imperial ? 90 : 140;
    public double GaugeMajor => Imperial ? 10 : 20;
    public double GaugeMinor => Imperial ? 5 : 10;
    public string NavDistance => _d.NavDistanceKm > 0
        ? Math.Round(Km(_d.NavDistanceKm)).ToString("N0", De) : "–";
    /// <summary>
    /// NavTimeSeconds becomes minutes here; NavRealTime also divides by TimeScale, so 3600 s at a
    /// scale of 20 gives 3 Min. of real time.
    /// </summary>
    public string NavTime => _d.NavTimeSeconds > 0 ? FormatHm(_d.NavTimeSeconds / 60f) : "–";

    /// <summary>ETS2 game time runs faster than real time, so the duration shown above
    /// is converted once so it is clear how long the drive really takes to sit through.</summary>
    public string NavRealTime => _d.NavTimeSeconds > 0 && _d.TimeScale > 0
        ? FormatLong(_d.NavTimeSeconds / 60f / _d.TimeScale) + " Echtzeit"
        : "";

    public string Destination => _d.HasJob && _d.DestinationCity.Length > 0
        ? _d.DestinationCity : "–";

    /// <summary>
    /// Trim removes the stray space when the brand or model is empty.
    /// </summary>
    public string TruckName =>
        ($"{_d.TruckBrand} {_d.TruckModel}".Trim()).ToUpper(De);
    public string Driver => _s.DriverName;

    public string Channel => _s.ChannelName.Trim().ToUpper(De);

    public bool HasChannel => !string.IsNullOrWhiteSpace(_s.ChannelName);

    public string Platform => (_s.PlatformName ?? "").Trim().ToUpper(De);
    public Brush GoldBrush => _money;

    public Brush DamageBrush => _d.DamagePercent >= 10 ? _warn : _text;
    /// <summary>
    /// The deadline is overdue when the delivery minute lies before the current game minute; a zero
    /// delivery time counts as no deadline.
    /// </summary>
    public Brush DeadlineBrush => _d.HasJob && _d.DeliveryTimeMinutes > 0
                                  && _d.DeliveryTimeMinutes < _d.GameTimeMinutes ? _warn : _text;
    /// <summary>
    /// Fuel turns to the warn colour below 15 % of a known capacity.
    /// </summary>
    public Brush FuelBrush => FuelFraction < 0.15 && _d.FuelCapacity > 0 ? _warn : _accent;

    public string Odometer => Math.Round(Km(_d.OdometerKm)).ToString("N0", De);
    /// <summary>
    /// The value is rounded and then made positive, so reversing shows a positive speed.
    /// </summary>
    public string Speed => Math.Abs(Math.Round(Km(_d.SpeedKmh))).ToString("0", De);

    public bool HasSpeedLimit => _d.SpeedLimitKmh >= 1f;
    public string SpeedLimit => HasSpeedLimit ? Math.Round(Km(_d.SpeedLimitKmh)).ToString("0", De) : "–";

    /// <summary>
    /// IsSpeeding compares in km/h with 2 km/h of leeway: at a limit of 80, 82 passes and 82.5
    /// warns.
    /// </summary>
    public Brush SpeedBrush => IsSpeeding ? _warn : _text;

    /// <summary>A small allowance so the light doesn't flash on every burst of acceleration.</summary>
    public bool IsSpeeding => HasSpeedLimit && Math.Abs(_d.SpeedKmh) > _d.SpeedLimitKmh + 2f;

    /// <summary>
    /// The warning needs limit.warning ticked and actual speeding. SignVisible then keeps the sign
    /// up even with limit.sign off. The halo uses the first 500 ms of each wall-clock second and
    /// only changes when a refresh re-reads it.
    /// </summary>
    private bool WarningOn => _s.IsShown("limit.warning") && IsSpeeding;

    /// <summary>Edit mode keeps the sign on screen so it can be dragged about.</summary>
    public bool SignVisible => _edit || _s.IsShown("limit.sign") || WarningOn;

    public bool OverspeedVisible => WarningOn;
    /// <summary>
    /// The excess is taken in km/h and then converted, so 95 at a limit of 80 shows +15 km/h or +9
    /// mph.
    /// </summary>
    public string Overspeed => $"+{Math.Round(Km(Math.Abs(_d.SpeedKmh) - _d.SpeedLimitKmh)):0} {SpeedUnit}";

    /// <summary>Pulses a halo around the sign while driving too fast.</summary>
    public bool SignHaloVisible => WarningOn && DateTime.Now.Millisecond < 500;

    public Brush WarnBrush => _warn;

    // ----- gear, fuel and lamps ---------------------------------------------

    public string GearText => _d.Gear > 0 ? $"D{_d.Gear}" : _d.Gear == 0 ? "N" : $"R{-_d.Gear}";

    /// <summary>
    /// Held to 0..1, and 0 when the capacity is unknown.
    /// </summary>
    public double FuelFraction => _d.FuelCapacity > 0
        ? Math.Clamp(_d.FuelLiters / _d.FuelCapacity, 0f, 1f) : 0f;

    public string FuelPercent => (FuelFraction * 100).ToString("0", De) + " %";
    public string Range => Math.Round(Km(_d.FuelRangeKm)).ToString("N0", De) + " " + DistUnit;
    public string Damage => Math.Round(_d.DamagePercent).ToString("0", De) + " %";

    public Brush BlinkLeftBrush => _d.BlinkerLeft ? _accent : _inactive;
    public Brush BlinkRightBrush => _d.BlinkerRight ? _accent : _inactive;
    public Brush LowBeamBrush => _d.LowBeam ? _accent : _inactive;
    public Brush HighBeamBrush => _d.HighBeam ? _accent : _inactive;
    public Brush ParkingBrakeBrush => _d.ParkingBrake ? _accent : _inactive;
    public Brush CruiseBrush => _d.CruiseControl ? _accent : _inactive;

    public Brush EngineBrush => _d.EngineOn ? _accent : _inactive;
    /// <summary>
    /// Shows the set cruise speed rounded in the display unit, e.g. CC 80.
    /// </summary>
    public string CruiseText => _d.CruiseControl
        ? $"CC {Math.Round(Km(_d.CruiseControlKmh))}" : "CC";

    // ----- job ---------------------------------------------------------

    public bool HasJob => _d.HasJob;
    public bool NoJob => !_d.HasJob;
    public string JobFrom => _d.SourceCity.ToUpper(De);
    public string JobTo => _d.DestinationCity.ToUpper(De);
    public string Cargo => _d.CargoName;
    public string Weight => Imperial
        ? N0(_d.CargoMassKg * 2.20462) + " lb"
        : (_d.CargoMassKg / 1000f).ToString("0.0", De) + " t";
    public string Income => Currency(_d.Income);
    public string PlannedDistance => Math.Round(Km(_d.PlannedDistanceKm)).ToString("N0", De) + " " + DistUnit;

    /// <summary>
    /// Adds the remaining route minutes to the game clock, dropping fractions of a minute, and
    /// formats the result as weekday and time.
    /// </summary>
    public string Arrival => _d.HasJob && _d.NavTimeSeconds > 0
        ? FormatGameTime(_d.GameTimeMinutes + (uint)(_d.NavTimeSeconds / 60f))
        : "–";

    public string Deadline
    {
        get
        {
            if (!_d.HasJob || _d.DeliveryTimeMinutes == 0) return "–";
            // Subtracting as long avoids the wrap-around of two uint minutes. Delivery 1000 at
            // game minute 1100 leaves −100, shown as overdue, while 1135 at 1000 leaves 135, shown
            // as 2 Std. 15 Min.
            long left = (long)_d.DeliveryTimeMinutes - _d.GameTimeMinutes;
            return left < 0 ? "ÜBERFÄLLIG" : FormatLong(left);
        }
    }

    // ----- helpers --------------------------------------------------------

    private static string FormatGameTime(uint minutes)
    {
        // A day has 1440 minutes: minute 2000 is day 1, hour 33 mod 24 = 9 and minute 20, giving
        // the second Days entry with 09:20.
        uint day = (minutes / 1440) % 7;
        uint h = (minutes / 60) % 24;
        uint m = minutes % 60;
        return $"{Days[day]} {h:00}:{m:00}";
    }

    private static string FormatHm(double minutes)
    {
        // Rounds to whole minutes, so 125.4 prints as 2:05 h.
        int m = (int)Math.Round(minutes);
        return $"{m / 60}:{m % 60:00} h";
    }

    private static string FormatLong(double minutes)
    {
        int m = (int)Math.Round(minutes);
        // Under an hour only minutes show, e.g. 45 Min.; otherwise 135 gives 2 Std. 15 Min.
        return m < 60 ? $"{m} Min." : $"{m / 60} Std. {m % 60:00} Min.";
    }

    private static Color ParseColor(string hex, Color fallback)
    {
        // Any exception from the converter returns the fallback instead.
        try { return (Color)ColorConverter.ConvertFromString(hex); }
        catch { return fallback; }
    }

    private static Brush Solid(Color c)
    {
        // Frozen so the brush can't change after creation and can be shared by all bindings.
        var b = new SolidColorBrush(c);
        b.Freeze();
        return b;
    }

    private static Brush Freeze(SolidColorBrush b)
    {
        b.Freeze();
        return b;
    }
}
