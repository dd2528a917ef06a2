/*
 * Polls the shared-memory block written by the SDK telemetry plugin and turns each read into a
 * TelemetryData snapshot. Read opens the memory-mapped file on demand, at most one attempt per
 * second, and copies the whole block into a reusable buffer. It then lets SCSSdkConvert parse the
 * buffer and builds the snapshot in three steps: MapBasic creates it, MapExtended fills the
 * remaining fields and DetectEvents attaches the latest one-shot player event. The instance keeps
 * state between calls: the open mapping, the last good snapshot, the previous event flags and the
 * current event text. Any failure while reading disposes the mapping, so the next Read reconnects.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.InteropServices;
using SCSSdkClient;
using SCSSdkClient.Object;

namespace Ets2Overlay.Telemetry
{
    public sealed class ScsTelemetrySource : ITelemetrySource, IDisposable
    {
        /// <summary>
        /// Session-local named object; OpenExisting only opens it after the plugin has created it,
        /// and this class never creates it.
        /// </summary>
        public const string MapName = "Local\\SCSTelemetry";
        /// <summary>
        /// Bytes mapped from offset 0; if the shared block is smaller, CreateViewAccessor throws
        /// and TryConnect treats that as a failed attempt.
        /// </summary>
        private const int MapSize = 32768;

        /// <summary>
        /// One converter serves every read; when it returns null, Read answers with the previous
        /// snapshot.
        /// </summary>
        private readonly SCSSdkConvert _convert = new SCSSdkConvert();
        /// <summary>
        /// As long as the view, so one ReadArray copies the whole block.
        /// </summary>
        private readonly byte[] _buffer = new byte[MapSize];

        /// <summary>
        /// Map and view are opened together in TryConnect and released together in Disconnect; a
        /// null _view is what tells Read to connect again.
        /// </summary>
        private MemoryMappedFile _map;
        private MemoryMappedViewAccessor _view;
        /// <summary>
        /// Earliest UTC time of the next connect attempt; MinValue lets the first Read try at once.
        /// </summary>
        private DateTime _nextConnect = DateTime.MinValue;
        /// <summary>
        /// Last converted frame, returned again when the converter yields null, so the previous
        /// values keep showing instead of a waiting frame.
        /// </summary>
        private TelemetryData _last = Waiting();

        /// <summary>
        /// Flag states from the previous mapped frame, indexed like the now array in DetectEvents;
        /// comparing against them turns a held flag into a single event.
        /// </summary>
        private bool[] _prevFlags = new bool[7];
        /// <summary>
        /// Texts of the most recent event; they are repeated in every later snapshot until another
        /// event replaces them.
        /// </summary>
        private string _eventKind = "", _eventTitle = "", _eventText = "";
        /// <summary>
        /// Event counter; 0 means no event yet, and it rises by one for each rising flag.
        /// </summary>
        private int _eventId;

        /// <summary>
        /// Converts psi to bar: 100 psi gives about 6.89 bar.
        /// </summary>
        private const float PsiToBar = 0.0689476f;

        public TelemetryData Read()
        {
            // Without an open view, try to connect; while the throttle blocks or the open fails,
            // each call gets a fresh waiting frame rather than _last.
            if (_view == null && !TryConnect())
                return Waiting();

            try
            {
                // Copies the full block in one call, so conversion works on the local copy rather
                // than the live mapping.
                _view.ReadArray(0, _buffer, 0, _buffer.Length);
                SCSTelemetry t = _convert.Convert(_buffer);
                // A null conversion keeps the previous snapshot instead of resetting the display.
                if (t == null)
                    return _last;

                // Plugin aktiv, sobald auch nur ein Spiel läuft und einen Tick
                // geschrieben hat. sdkActive bleibt im Menü false.
                _last = t.SdkActive ? Map(t) : new TelemetryData { Status = "ETS2-Telemetrie verbunden – warte auf das Spiel …" };
                return _last;
            }
            catch (Exception ex)
            {
                // Datei weg (Spiel beendet) oder geschrieben während des Lesens.
                Disconnect();
                // Error frames have Connected false; the next Read goes through TryConnect again,
                // subject to its one-second throttle.
                return new TelemetryData { Status = "Telemetrie-Fehler: " + ex.Message };
            }
        }

        private bool TryConnect()
        {
            // Throttle: at most one open attempt per second, however often Read is called.
            if (DateTime.UtcNow < _nextConnect)
                return false;
            // The time is set before the attempt, so a failing open is also retried only after a
            // second.
            _nextConnect = DateTime.UtcNow.AddSeconds(1);

            try
            {
                // Throws while no mapping with this name exists; the catch below turns that into
                // false.
                _map = MemoryMappedFile.OpenExisting(MapName, MemoryMappedFileRights.Read);
                // Read-only view of the first MapSize bytes, matching the read-only rights
                // requested above.
                _view = _map.CreateViewAccessor(0, MapSize, MemoryMappedFileAccess.Read);
                return true;
            }
            catch
            {
                // Releases a map that opened before the view failed, so the next attempt starts
                // from nothing.
                Disconnect();
                return false;
            }
        }

        /// <summary>
        /// Waiting frames leave Connected false and set only Status.
        /// </summary>
        private static TelemetryData Waiting()
        {
            return new TelemetryData { Status = "Warte auf Euro Truck Simulator 2 …" };
        }

        /// <summary>
        /// Order matters: MapBasic creates the object, MapExtended only adds fields to it, and
        /// DetectEvents runs on every mapped frame so its edge detection sees each flag change.
        /// </summary>
        private TelemetryData Map(SCSTelemetry t)
        {
            TelemetryData d = MapBasic(t);
            MapExtended(t, d);
            DetectEvents(t, d);
            return d;
        }

        // Erkennt einmalige Spieler-Ereignisse per Flanke (false → true) auf den SDK-Flags.
        private void DetectEvents(SCSTelemetry t, TelemetryData d)
        {
            SCSTelemetry.SpecialEvents se = t.SpecialEventsValues;
            SCSTelemetry.GamePlayEvents gp = t.GamePlay;

            // Fixed index order: 0 delivered, 1 fined, 2 toll, 3 ferry, 4 train, 5 refuel, 6
            // cancelled. The switch cases and _prevFlags rely on it, so a new flag goes at the end
            // and both arrays grow with it.
            bool[] now = new bool[7];
            now[0] = se.JobDelivered;
            now[1] = se.Fined;
            now[2] = se.Tollgate;
            now[3] = se.Ferry;
            now[4] = se.Train;
            now[5] = se.RefuelPayed;
            now[6] = se.JobCancelled;

            for (int i = 0; i < now.Length; i++)
            {
                // Rising edge only: a flag that stays true across reads produces one event. If two
                // flags rise in the same read, both raise _eventId but the higher index's texts
                // win; fined and toll together move the id from 4 to 6 and show the toll.
                if (now[i] && !_prevFlags[i])
                {
                    switch (i)
                    {
                        case 0:
                            // Cargo damage is listed only above 0.001 (0.1 %); 0.123 is shown as
                            // 12 %.
                            string dmg = gp.JobDelivered.CargoDamage > 0.001f
                                ? "  ·  Frachtschaden " + (gp.JobDelivered.CargoDamage * 100).ToString("0") + " %" : "";
                            _eventKind = "delivered"; _eventTitle = "LIEFERUNG ABGESCHLOSSEN";
                            // Money and distance are left as {money:…} and {dist:…} tokens rather
                            // than formatted here, and the distance uses invariant culture so the
                            // token always has a dot as decimal separator. The delivery time is
                            // split into hours and minutes, with the minutes padded to two digits.
                            _eventText = "+{money:" + gp.JobDelivered.Revenue + "}  ·  +" + gp.JobDelivered.EarnedXp + " XP  ·  {dist:"
                                + gp.JobDelivered.DistanceKm.ToString(System.Globalization.CultureInfo.InvariantCulture) + "}"
                                + "  ·  " + (gp.JobDelivered.DeliveryTime.Value / 60) + ":" + (gp.JobDelivered.DeliveryTime.Value % 60).ToString("00") + " h"
                                + dmg
                                + (gp.JobDelivered.AutoParked ? "  ·  auto. geparkt" : "")
                                + (gp.JobDelivered.AutoLoaded ? "  ·  auto. beladen" : "");
                            break;
                        case 1:
                            _eventKind = "fined"; _eventTitle = "STRAFZETTEL";
                            // Offence codes without a German label read as the generic text from
                            // OffenceText.
                            _eventText = OffenceText(gp.FinedEvent.Offence) + "  ·  −{money:" + gp.FinedEvent.Amount + "}";
                            break;
                        case 2:
                            _eventKind = "toll"; _eventTitle = "MAUT";
                            _eventText = "−{money:" + gp.TollgateEvent.PayAmount + "}";
                            break;
                        case 3:
                            _eventKind = "ferry"; _eventTitle = "FÄHRE";
                            _eventText = gp.FerryEvent.SourceName + " → " + gp.FerryEvent.TargetName + "  ·  −{money:" + gp.FerryEvent.PayAmount + "}";
                            break;
                        case 4:
                            _eventKind = "train"; _eventTitle = "ZUG";
                            _eventText = gp.TrainEvent.SourceName + " → " + gp.TrainEvent.TargetName + "  ·  −{money:" + gp.TrainEvent.PayAmount + "}";
                            break;
                        case 5:
                            _eventKind = "refuel"; _eventTitle = "GETANKT";
                            // German number format without decimals: 1234.4 liters becomes 1.234
                            // Liter.
                            _eventText = gp.RefuelEvent.Amount.ToString("N0", De) + " Liter";
                            break;
                        // Default covers index 6, the cancelled flag; no other index reaches it.
                        default:
                            _eventKind = "cancelled"; _eventTitle = "AUFTRAG ABGEBROCHEN";
                            _eventText = "Strafe −{money:" + gp.JobCancelled.Penalty + "}";
                            break;
                    }
                    _eventId++;
                }
                // Updated for every index, whether or not an event fired, so the next read
                // compares against this frame.
                _prevFlags[i] = now[i];
            }

            // Written into every mapped snapshot, so the last event stays visible; a consumer
            // recognises a new event by a changed EventId.
            d.EventId = _eventId;
            d.EventKind = _eventKind;
            d.EventTitle = _eventTitle;
            d.EventText = _eventText;
        }

        // Feste Anzeigedeutung (nicht von der Spieler-Kultur abhängig).
        private static readonly System.Globalization.CultureInfo De =
            System.Globalization.CultureInfo.GetCultureInfo("de-DE");

        /// <summary>
        /// Maps offence codes to German labels; NoValue, Generic and any code not listed fall to
        /// the default.
        /// </summary>
        private static string OffenceText(Offence o)
        {
            switch (o)
            {
                case Offence.Crash: return "Unfall";
                case Offence.Avoid_sleeping: return "Ruhezeit missachtet";
                case Offence.Wrong_way: return "Falschfahrt";
                case Offence.Speeding_camera: return "Blitzer";
                case Offence.Speeding: return "Zu schnell";
                case Offence.No_lights: return "Ohne Licht";
                case Offence.Red_signal: return "Rote Ampel";
                case Offence.Avoid_weighting: return "Waage umfahren";
                case Offence.Illegal_trailer: return "Unerlaubter Anhänger";
                case Offence.Avoid_Inspection: return "Kontrolle umfahren";
                case Offence.Illegal_Border_Crossing: return "Illegaler Grenzübertritt";
                case Offence.Hard_Shoulder_Violation: return "Standstreifen";
                case Offence.Damaged_Vehicle_Usage: return "Beschädigtes Fahrzeug";
                default: return "Verstoß";
            }
        }

        /// <summary>
        /// Translates trailer body identifiers into German labels; null and empty give a dash, and
        /// unknown identifiers pass through unchanged.
        /// </summary>
        private static string BodyText(string body)
        {
            switch (body ?? "")
            {
                case "": return "–";
                case "curtainside": return "Planenauflieger";
                case "dryvan": return "Kofferauflieger";
                case "refrigerated": case "insulated": return "Kühlauflieger";
                case "flatbed": return "Pritsche";
                case "lowbed": case "lowloader": return "Tieflader";
                case "container": case "containercarrier": return "Containerchassis";
                case "gastank": case "tank": case "foodtank": case "chemtank": case "fueltank": return "Tankauflieger";
                case "dumper": return "Kipper";
                case "log": case "logtrailer": return "Holztransporter";
                case "livestock": return "Viehtransporter";
                case "car_transporter": case "cartransporter": return "Autotransporter";
                case "silo": return "Silo";
                default: return body;
            }
        }

        // Alle Felder, die MapBasic nicht setzt.
        private static void MapExtended(SCSTelemetry t, TelemetryData d)
        {
            // Only fills fields that MapBasic leaves unset, so d must be the object MapBasic just
            // created.
            SCSTelemetry.Truck truck = t.TruckValues;
            SCSTelemetry.Truck.Current cur = truck.CurrentValues;
            SCSTelemetry.Truck.Current.Dashboard db = cur.DashboardValues;

            d.RestMinutes = t.CommonValues.NextRestStop.Value;       // -2147483648 = unbekannt
            d.Rpm = db.RPM;
            d.RpmMax = truck.ConstantsValues.MotorValues.EngineRpmMax;
            // Retarder: aktuelle Stufe (0 = aus) und Stufenzahl
            d.RetarderLevel = cur.MotorValues.BrakeValues.RetarderLevel;
            // RetarderLevel counts up from 0 (off) towards this step count.
            d.RetarderSteps = truck.ConstantsValues.MotorValues.RetarderStepCount;
            d.MotorBrake = cur.MotorValues.BrakeValues.MotorBrake;
            d.AvgConsumption = db.FuelValue.AverageConsumption;      // l/km
            d.AdBlue = db.AdBlue;
            d.AdBlueCapacity = truck.ConstantsValues.CapacityValues.AdBlue;
            // Air and oil pressure arrive in psi and are stored in bar through PsiToBar.
            d.AirPressureBar = cur.MotorValues.BrakeValues.AirPressure * PsiToBar;
            d.BrakeTemp = cur.MotorValues.BrakeValues.Temperature;
            d.OilPressureBar = db.OilPressure * PsiToBar;
            d.OilTemp = db.OilTemperature;
            d.WaterTemp = db.WaterTemperature;
            d.BatteryVolt = db.BatteryVoltage;

            SCSTelemetry.Truck.Current.Dashboard.Warnings w = db.WarningValues;
            d.WarnAirPressure = w.AirPressure;
            d.WarnAirEmergency = w.AirPressureEmergency;
            d.WarnFuel = w.FuelW;
            d.WarnAdBlue = w.AdBlue;
            d.WarnOilPressure = w.OilPressure;
            d.WarnWaterTemp = w.WaterTemperature;
            d.WarnBattery = w.BatteryVoltage;

            SCSTelemetry.Truck.Current.Lights lights = cur.LightsValues;
            d.Hazard = lights.HazardWarningLights;
            d.Beacon = lights.Beacon;
            d.BrakeLight = lights.Brake;
            d.Reverse = lights.Reverse;
            // Aux lights count as on when either the front or the roof set is dimmed or full.
            d.AuxLights = lights.AuxFront != AuxLevel.Off || lights.AuxRoof != AuxLevel.Off;
            d.Wipers = db.Wipers;

            d.DiffLock = cur.DifferentialLock;
            d.LiftAxle = cur.LiftAxle;

            // Schaden je Teil (0..1 → Prozent)
            SCSTelemetry.Truck.Current.Damage dmg = cur.DamageValues;
            d.DamageEngine = dmg.Engine * 100;
            d.DamageTransmission = dmg.Transmission * 100;
            d.DamageCabin = dmg.Cabin * 100;
            d.DamageChassis = dmg.Chassis * 100;
            d.DamageWheels = dmg.WheelsAvg * 100;

            // Anhänger – einzelner Anhänger bzw. erster angehängter einer Kombination
            int attached = 0;
            // A null trailer array is treated as empty, and null or detached slots are skipped, so
            // only attached trailers are counted.
            foreach (SCSTelemetry.Trailer tr in t.TrailerValues ?? Array.Empty<SCSTelemetry.Trailer>())
            {
                if (tr == null || !tr.Attached) continue;
                // Only the first attached trailer supplies name, plate and damage; later ones just
                // raise the count.
                if (attached == 0)
                {
                    // Trim removes the stray space when brand or name is empty.
                    d.TrailerName = (tr.Brand + " " + tr.Name).Trim();
                    d.TrailerPlate = tr.LicensePlate ?? "";
                    SCSTelemetry.Trailer.Damage td = tr.DamageValues;
                    // Worst of body, chassis and wheels, with cargo excluded: 0.1, 0.3 and 0.05
                    // give 30 %.
                    d.TrailerDamage = Math.Max(Math.Max(td.Body, td.Chassis), td.Wheels) * 100;
                }
                attached++;
            }
            // With no attached trailer, name, plate and damage keep their defaults of empty and 0.
            d.TrailerAttached = attached > 0;
            d.TrailerCount = attached;

            d.LicensePlate = truck.ConstantsValues.LicensePlate ?? "";
            // Any non-zero multiplayer time offset counts as a multiplayer session.
            d.Multiplayer = t.MultiplayerTimeOffset != 0;

            // Eingaben (−1 … 1 bzw. 0 … 1)
            SCSTelemetry.Control.Input inp = t.ControlValues.InputValues;
            d.InSteering = inp.Steering;
            d.InThrottle = inp.Throttle;
            d.InBrake = inp.Brake;
            d.InClutch = inp.Clutch;

            // Position / Raumlage
            SCSTelemetry.DPlacement place = cur.PositionValue;
            d.PosX = place.Position.X;
            d.PosZ = place.Position.Z;
            // The heading below turns SDK fractions of a turn into degrees: 0 gives 0°, 0.25 gives
            // 270°, 0.75 gives 90°. The modulo maps 360 back to 0.
            // Heading 0 = Nord (+Z-Blick), 0,25 = Ost (+X-Blick); im Uhrzeigersinn positiv.
            d.HeadingDeg = (float)((360.0 - place.Orientation.Heading * 360.0) % 360.0);

            // Spieldaten
            d.GameName = t.Game.ToString().ToUpperInvariant();
            // Only major and minor are shown, joined with a dot; GameName above is the enum name
            // upper-cased, so Ets2 becomes ETS2.
            d.GameVersion = t.GameVersion.Major + "." + t.GameVersion.Minor;
            d.PluginVersion = t.DllVersion + " / SDK " + t.TelemetryVersion.Major + "." + t.TelemetryVersion.Minor;

            // Antrieb
            SCSTelemetry.Truck.Constants.Motor mv = truck.ConstantsValues.MotorValues;
            // Shifter codes map to German labels; Unknown and any other value show a dash.
            d.Shifter = mv.ShifterTypeValue == ShifterType.Arcade ? "Arcade"
                      : mv.ShifterTypeValue == ShifterType.Automatic ? "Automatik"
                      : mv.ShifterTypeValue == ShifterType.Manual ? "Sequenziell"
                      : mv.ShifterTypeValue == ShifterType.HShifter ? "H-Schaltung" : "–";
            d.GearsForward = mv.ForwardGearCount;
            d.GearsReverse = mv.ReverseGearCount;
            d.DiffRatio = mv.DifferentialRation;
            d.Electric = cur.ElectricEnabled;
            d.WheelCount = truck.ConstantsValues.WheelsValues.Count;
            // Counts true entries among the first Count slots only, so extra array entries are
            // ignored: Count 6 with three true entries in those six gives 3. A null array gives 0.
            d.PoweredWheels = truck.ConstantsValues.WheelsValues.Powered == null ? 0
                : truck.ConstantsValues.WheelsValues.Powered.Take((int)truck.ConstantsValues.WheelsValues.Count).Count(p => p);
            d.PlateCountry = truck.ConstantsValues.LicensePlateCountry ?? "";

            // Display-Helligkeit 0..1
            d.Backlight = lights.DashboardBacklight;

            // Lage (Grad)
            d.PitchDeg = (float)(place.Orientation.Pitch * 360.0);
            // Pitch and roll are fractions of a full turn times 360: 0.01 becomes 3.6°.
            d.RollDeg = (float)(place.Orientation.Roll * 360.0);

            // g-Kräfte: Beschleunigung in der Lkw-Achsbasis, in g. Lkw-Z zeigt nach hinten.
            SCSTelemetry.FVector acc = cur.AccelerationValues.LinearAcceleration;
            // Truck Z points backwards, so the sign flips to make forward acceleration positive:
            // acc.Z of −4.905 m/s² gives +0.5 g. Dividing by 9.81 converts m/s² to g.
            d.AccelLongG = -acc.Z / 9.81f;
            d.AccelLatG = acc.X / 9.81f;

            // Höhe (Y-Koordinate)
            d.AltitudeM = place.Position.Y;

            // Untergrund des ersten Rads
            uint[] subs = cur.WheelsValues.Substance;
            // Surface is written only when substance data exists; otherwise it keeps its empty
            // default, while an index missing from Substances yields an empty name and so a dash.
            if (subs != null && subs.Length > 0 && t.Substances != null)
            {
                // Looks up the first wheel's substance by its Index field, not by array position.
                string sv = t.Substances.FirstOrDefault(x => x.Index == subs[0])?.Value ?? "";
                d.Surface = sv switch
                {
                    "road" or "asphalt" => "Asphalt",
                    "dirt" => "Erde",
                    "gravel" => "Schotter",
                    "grass" => "Gras",
                    "snow" => "Schnee",
                    "ice" => "Eis",
                    "rubber" => "Gummi",
                    "wood" or "wood_pallets" => "Holz",
                    "metal" => "Metall",
                    "concrete" => "Beton",
                    "" => "–",
                    _ => sv
                };
            }

            // Anhänger – Einzelschäden und Kategorie des ersten angehängten Anhängers
            SCSTelemetry.Trailer trl = (t.TrailerValues ?? Array.Empty<SCSTelemetry.Trailer>())
                .FirstOrDefault(x => x != null && x.Attached);
            // The same first attached trailer as in the loop above; with none, these fields stay
            // at 0 and empty.
            if (trl != null)
            {
                d.TrailerBody = BodyText(trl.BodyType);
                d.TrailerDmgBody = trl.DamageValues.Body * 100;
                d.TrailerDmgChassis = trl.DamageValues.Chassis * 100;
                d.TrailerDmgWheels = trl.DamageValues.Wheels * 100;
                d.TrailerDmgCargo = trl.DamageValues.Cargo * 100;
            }
            // Read from the truck's current values rather than the trailer object, so it is set
            // even without a trailer.
            d.TrailerLiftAxle = cur.TrailerLiftAxle;

            // Auftrag
            SCSTelemetry.Job jv = t.JobValues;
            d.UnitMassKg = jv.CargoValues.UnitMass;
            d.CargoDamagePercent = jv.CargoValues.CargoDamage * 100;
            d.CargoUnits = jv.CargoValues.UnitCount;
            d.SpecialJob = jv.SpecialJob;
            // NoValue and any unlisted market leave the label empty.
            d.JobMarket = jv.Market == JobMarket.cargo_market ? "Frachtmarkt"
                        : jv.Market == JobMarket.quick_job ? "Schnellauftrag"
                        : jv.Market == JobMarket.freight_market ? "Speditionsmarkt"
                        : jv.Market == JobMarket.external_contracts ? "Externer Vertrag"
                        : jv.Market == JobMarket.external_market ? "Externer Markt" : "";
        }

        /// <summary>
        /// Creates the snapshot with the core fields and marks it Connected; Read only reaches it
        /// when the SDK reports active.
        /// </summary>
        private static TelemetryData MapBasic(SCSTelemetry t)
        {
            SCSTelemetry.Truck truck = t.TruckValues;
            SCSTelemetry.Truck.Current cur = truck.CurrentValues;
            SCSTelemetry.Truck.Current.Dashboard dash = cur.DashboardValues;
            SCSTelemetry.Truck.Current.Lights lights = cur.LightsValues;
            SCSTelemetry.Truck.Current.Damage dmg = cur.DamageValues;
            // Job deadlines of 0 or uint.MaxValue, or more than 525600 game minutes after
            // GameTime, become 0. GameTime 10000 with a deadline of 10500 keeps 10500. The
            // difference is taken in long, so a deadline already past gives a negative value and
            // is kept.
            SCSTelemetry.Job job = t.JobValues;

            // Overall damage is the worst single part, not an average: engine 0.1 and cabin 0.4
            // with the rest lower gives 40 %.
            float damage = Math.Max(Math.Max(Math.Max(dmg.Engine, dmg.Transmission),
                Math.Max(dmg.Cabin, dmg.Chassis)), dmg.WheelsAvg);
            // A job counts as active when it has a destination city.
            bool hasJob = !string.IsNullOrEmpty(job.CityDestination);

            // TimeScale falls back to 19 game minutes per real minute when the reported scale is
            // zero or negative, and navigation distance arrives in meters, so 12500 becomes 12.5
            // km.
            return new TelemetryData
            {
                Connected = true,
                IsAts = t.Game == SCSGame.Ats,
                Paused = t.Paused,
                GameTimeMinutes = t.CommonValues.GameTime.Value,
                TimeScale = t.CommonValues.Scale > 0 ? t.CommonValues.Scale : 19f,

                TruckBrand = truck.ConstantsValues.Brand ?? "",
                TruckModel = truck.ConstantsValues.Name ?? "",
                OdometerKm = dash.Odometer,
                SpeedKmh = dash.Speed.Kph,                          // negativ beim Rückwärtsfahren
                SpeedLimitKmh = t.NavigationValues.SpeedLimit.Kph,
                Gear = dash.GearDashboards,              // -1 = R, 0 = N, 1.. = vorwärts
                CruiseControl = dash.CruiseControl,
                CruiseControlKmh = dash.CruiseControlSpeed.Kph,

                FuelLiters = dash.FuelValue.Amount,
                FuelCapacity = truck.ConstantsValues.CapacityValues.Fuel,
                FuelRangeKm = dash.FuelValue.Range,

                DamagePercent = damage * 100f,

                BlinkerLeft = lights.BlinkerLeftOn,
                BlinkerRight = lights.BlinkerRightOn,
                LowBeam = lights.BeamLow,
                HighBeam = lights.BeamHigh,
                ParkingBrake = cur.MotorValues.BrakeValues.ParkingBrake,
                EngineOn = cur.EngineEnabled,

                NavDistanceKm = t.NavigationValues.NavigationDistance / 1000f,
                NavTimeSeconds = t.NavigationValues.NavigationTime,

                HasJob = hasJob,
                SourceCity = job.CitySource ?? "",
                SourceCompany = job.CompanySource ?? "",
                DestinationCity = job.CityDestination ?? "",
                DestinationCompany = job.CompanyDestination ?? "",
                CargoName = job.CargoValues.Name ?? "",
                CargoMassKg = job.CargoValues.Mass,
                Income = (long)job.Income,
                // Nur plausible Abgabezeiten übernehmen (höchstens ein Spieljahr voraus).
                DeliveryTimeMinutes = (job.DeliveryTime.Value > 0 && job.DeliveryTime.Value != uint.MaxValue
                                        && (long)job.DeliveryTime.Value - (long)t.CommonValues.GameTime.Value <= 525600)
                                        ? job.DeliveryTime.Value : 0,
                PlannedDistanceKm = job.PlannedDistanceKm,
            };
        }

        /// <summary>
        /// Disposes the view before its map and nulls both, which sends the next Read through
        /// TryConnect; the null-conditional calls let it run when nothing is open.
        /// </summary>
        private void Disconnect()
        {
            _view?.Dispose();
            _map?.Dispose();
            _view = null;
            _map = null;
        }

        /// <summary>
        /// Releases the mapping; because Disconnect only clears the fields, a later Read would
        /// connect again.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
        }
    }
}
