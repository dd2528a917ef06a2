using System;
using System.Diagnostics;
using System.Globalization;

namespace Ets2Overlay.Telemetry
{
    /// <summary>
    /// Simulated drive for demo mode and the edit-mode preview. Every value is a pure function of
    /// the time since construction, so the gauges move without a game.
    /// </summary>
    public sealed class DemoTelemetrySource : ITelemetrySource
    {
        private readonly Stopwatch _clock = Stopwatch.StartNew();

        private const float Limit = 80f;
        private const uint StartMinutes = 2 * 1440 + 14 * 60;   // Mi 14:00
        private const float TankLiters = 800f;

        private static readonly string[] Kinds = { "delivered", "fined", "toll", "ferry", "train", "refuel", "cancelled" };

        /// <summary>
        /// A new connected frame on every call. Events change every 20 s; EventId 0 means none yet.
        /// </summary>
        public TelemetryData Read()
        {
            double t = _clock.Elapsed.TotalSeconds;

            // Tempo pendelt um das Limit (ca. 55..92 km/h), dv in km/h je Sekunde.
            float speed = (float)(73.5 + 14 * Math.Sin(t / 7) + 4.5 * Math.Sin(t / 2.3));
            float dv = (float)(2 * Math.Cos(t / 7) + 4.5 / 2.3 * Math.Cos(t / 2.3));
            int gear = Math.Min(12, 6 + (int)(speed / 15));
            float rpm = 1050 + (speed % 15) / 15 * 650;

            double gameMin = t * 19 / 60;
            uint now = StartMinutes + (uint)gameMin;
            float nav = (float)(612 - (t * 0.4) % 600);          // km, läuft herunter
            float fuel = (float)(620 - (t * 0.1) % 520);         // l, 100..620
            float cons = (float)(0.32 + 0.02 * Math.Sin(t / 25));
            int retarder = (int)(t / 3) % 5;                     // 0..4
            double phase = t % 30;
            bool blink = (int)(t * 3) % 2 == 0;
            float steer = (float)(0.15 * Math.Sin(t / 9));

            var d = new TelemetryData
            {
                Connected = true,
                GameTimeMinutes = now,
                TimeScale = 19f,

                TruckBrand = "Scania",
                TruckModel = "S 730",
                OdometerKm = (float)(184320 + t * 0.021),
                SpeedKmh = speed,
                SpeedLimitKmh = Limit,
                Gear = gear,
                CruiseControl = t % 60 >= 30,
                CruiseControlKmh = Limit,

                FuelLiters = fuel,
                FuelCapacity = TankLiters,
                FuelRangeKm = fuel / cons,

                BlinkerLeft = phase >= 10 && phase < 16 && blink,
                BlinkerRight = phase >= 22 && phase < 26 && blink,
                LowBeam = true,
                HighBeam = t % 90 < 20,
                EngineOn = true,
                Electric = true,

                NavDistanceKm = nav,
                NavTimeSeconds = nav / 75f * 3600f,

                // Auftrag Hamburg → München
                HasJob = true,
                SourceCity = "Hamburg",
                SourceCompany = "Posped",
                DestinationCity = "München",
                DestinationCompany = "Kaarfor",
                CargoName = "Maschinenteile",
                CargoMassKg = 18400,
                CargoUnits = 8,
                UnitMassKg = 2300,
                Income = 14250,
                DeliveryTimeMinutes = now + 660 - (uint)(gameMin % 600),
                PlannedDistanceKm = 776,
                JobMarket = "Frachtmarkt",
                CargoDamagePercent = 0.4f,

                Rpm = rpm,
                RpmMax = 2500,
                RestMinutes = 545 - (int)(gameMin % 540),
                RetarderLevel = (uint)retarder,
                RetarderSteps = 4,
                MotorBrake = retarder == 0 && dv < -1,
                AvgConsumption = cons,
                AdBlue = (float)(58 - (t * 0.005) % 40),
                AdBlueCapacity = 80,

                AirPressureBar = (float)(8.1 + 0.6 * Math.Sin(t / 4)),
                BrakeTemp = (float)(70 + 40 * (1 + Math.Sin(t / 11))),
                OilPressureBar = (float)(4.2 + 0.5 * Math.Sin(t / 6)),
                OilTemp = (float)(92 + 3 * Math.Sin(t / 40)),
                WaterTemp = (float)(86 + 2 * Math.Sin(t / 35)),
                BatteryVolt = (float)(27.8 + 0.2 * Math.Sin(t / 17)),
                WarnFuel = fuel < TankLiters * 0.15f,

                BrakeLight = dv < -1,
                AuxLights = true,
                Wipers = t % 120 < 40,

                // Schaden je Teil (%), Gesamtschaden = schlimmstes Teil
                DamageEngine = 3.2f,
                DamageTransmission = 2.1f,
                DamageCabin = 6.5f,
                DamageChassis = 4.0f,
                DamageWheels = 1.8f,
                DamagePercent = 6.5f,

                TrailerAttached = true,
                TrailerCount = 1,
                TrailerName = "Krone Profi Liner",
                TrailerPlate = "HH-KR 4711",
                TrailerBody = "Planenauflieger",
                TrailerDmgBody = 2.0f,
                TrailerDmgChassis = 3.0f,
                TrailerDmgWheels = 1.0f,
                TrailerDmgCargo = 0.4f,
                TrailerDamage = 3.0f,

                LicensePlate = "HH-ET 2024",
                PlateCountry = "Deutschland",

                InSteering = steer,
                InThrottle = Math.Clamp(0.35f + dv * 0.2f, 0f, 1f),
                InBrake = Math.Clamp(-dv * 0.3f - 0.3f, 0f, 1f),

                GameName = "ETS2",
                GameVersion = "1.53",
                PluginVersion = "12 / SDK 1.14",

                Shifter = "Sequenziell",
                GearsForward = 12,
                GearsReverse = 2,
                DiffRatio = 2.59f,
                WheelCount = 6,
                PoweredWheels = 4,
                Backlight = 0.8f,

                PitchDeg = (float)(1.5 * Math.Sin(t / 13)),
                RollDeg = (float)(0.8 * Math.Sin(t / 5)),
                AccelLongG = dv / 3.6f / 9.81f,
                AccelLatG = steer * 0.5f,
                AltitudeM = 120 + 40 * Math.Sin(t / 50),
                Surface = "Asphalt",

                PosX = 14230 + t * 12,
                PosZ = -9150 + t * 17,
                HeadingDeg = (float)((135 + 20 * Math.Sin(t / 30) + t * 0.5) % 360) % 360f,
            };

            // Ereignis alle 20 s, Art reihum
            int id = (int)(t / 20);
            d.EventId = id;
            if (id > 0)
            {
                string kind = Kinds[(id - 1) % Kinds.Length];
                d.EventKind = kind;
                (d.EventTitle, d.EventText) = kind switch
                {
                    "delivered" => ("LIEFERUNG ABGESCHLOSSEN", "+{money:14250}  ·  +612 XP  ·  {dist:"
                                    + 776.4.ToString(CultureInfo.InvariantCulture) + "}  ·  11:35 h"),
                    "fined" => ("STRAFZETTEL", "Zu schnell  ·  −{money:750}"),
                    "toll" => ("MAUT", "−{money:48}"),
                    "ferry" => ("FÄHRE", "Rostock → Trelleborg  ·  −{money:520}"),
                    "train" => ("ZUG", "Calais → Folkestone  ·  −{money:770}"),
                    "refuel" => ("GETANKT", "412 Liter"),
                    _ => ("AUFTRAG ABGEBROCHEN", "Strafe −{money:2400}"),
                };
            }
            return d;
        }
    }
}
