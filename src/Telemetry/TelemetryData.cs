/*
 * Flat snapshot of one telemetry read, filled by ScsTelemetrySource. Frames without live data set
 * only Status, and mapped frames set the remaining fields. Values arrive already converted for
 * display, in percent, bar, km, degrees and g, and game codes arrive as German labels. The event
 * fields carry the most recent player event until a newer one replaces it.
 */
namespace Ets2Overlay.Telemetry
{
    public sealed class TelemetryData
    {
        // Verbindung
        /// <summary>
        /// True only when live game data was mapped; waiting and error frames leave it false.
        /// </summary>
        public bool Connected { get; set; }
        public bool IsAts { get; set; }
        public bool Paused { get; set; }
        /// <summary>
        /// Set only on frames without live data (waiting, connected in the menu, error); mapped
        /// frames leave it empty.
        /// </summary>
        public string Status { get; set; } = "";

        // Spielzeit in Minuten
        public uint GameTimeMinutes { get; set; }
        /// <summary>
        /// This default matches the fallback MapBasic uses when the game reports no positive scale.
        /// </summary>
        public float TimeScale { get; set; } = 19f;   // Spielminuten je Echtminute

        // Lkw
        public string TruckBrand { get; set; } = "";
        public string TruckModel { get; set; } = "";
        public float OdometerKm { get; set; }
        public float SpeedKmh { get; set; }
        public float SpeedLimitKmh { get; set; }
        public int Gear { get; set; }                 // -1 = R, 0 = N, 1.. = vorwärts
        public bool CruiseControl { get; set; }
        public float CruiseControlKmh { get; set; }

        // Tank
        public float FuelLiters { get; set; }
        public float FuelCapacity { get; set; }
        public float FuelRangeKm { get; set; }
        /// <summary>
        /// Largest of the five truck part damages in percent, not their average.
        /// </summary>
        public float DamagePercent { get; set; }

        // Licht/Bremsen
        public bool BlinkerLeft { get; set; }
        public bool BlinkerRight { get; set; }
        public bool LowBeam { get; set; }
        public bool HighBeam { get; set; }
        public bool ParkingBrake { get; set; }
        public bool EngineOn { get; set; }

        // Navigation / Ziel
        public float NavDistanceKm { get; set; }
        public float NavTimeSeconds { get; set; }
        /// <summary>
        /// True when the job has a non-empty destination city.
        /// </summary>
        public bool HasJob { get; set; }
        public string SourceCity { get; set; } = "";
        public string SourceCompany { get; set; } = "";
        public string DestinationCity { get; set; } = "";
        public string DestinationCompany { get; set; } = "";
        public string CargoName { get; set; } = "";
        public float CargoMassKg { get; set; }
        public long Income { get; set; }
        /// <summary>
        /// 0 when there is no deadline or the reported one is out of range.
        /// </summary>
        public uint DeliveryTimeMinutes { get; set; } // in Spielzeit-Minuten
        public float PlannedDistanceKm { get; set; }

        // Fracht
        public float CargoDamagePercent { get; set; }
        public uint CargoUnits { get; set; }
        public bool SpecialJob { get; set; }
        /// <summary>
        /// German label of the job market; empty for NoValue.
        /// </summary>
        public string JobMarket { get; set; } = "";

        // Antrieb
        public float Rpm { get; set; }
        public float RpmMax { get; set; }
        /// <summary>
        /// Frames without live data keep this default, because only mapped frames overwrite it.
        /// </summary>
        public int RestMinutes { get; set; } = int.MinValue;   // INT_MIN = unbekannt
        /// <summary>
        /// 0 is off; the level counts up towards RetarderSteps.
        /// </summary>
        public uint RetarderLevel { get; set; }
        public uint RetarderSteps { get; set; }
        public bool MotorBrake { get; set; }
        public float AvgConsumption { get; set; }      // l/km

        // AdBlue
        public float AdBlue { get; set; }
        public float AdBlueCapacity { get; set; }

        // Bremskreise / Motor
        public float AirPressureBar { get; set; }      // in bar (Telemetrie liefert psi)
        public float BrakeTemp { get; set; }
        public float OilPressureBar { get; set; }      // in bar (Telemetrie liefert psi)
        public float OilTemp { get; set; }
        public float WaterTemp { get; set; }
        public float BatteryVolt { get; set; }

        // Warnleuchten
        public bool WarnAirPressure { get; set; }
        public bool WarnAirEmergency { get; set; }
        public bool WarnFuel { get; set; }
        public bool WarnAdBlue { get; set; }
        public bool WarnOilPressure { get; set; }
        public bool WarnWaterTemp { get; set; }
        public bool WarnBattery { get; set; }

        // Beleuchtung (mehr)
        public bool Hazard { get; set; }
        public bool Beacon { get; set; }
        public bool BrakeLight { get; set; }
        public bool Reverse { get; set; }
        /// <summary>
        /// True when the front or roof auxiliary lights are dimmed or full.
        /// </summary>
        public bool AuxLights { get; set; }
        public bool Wipers { get; set; }

        // Differenzial / Hubachse
        public bool DiffLock { get; set; }
        public bool LiftAxle { get; set; }

        // Schaden je Teil (in %)
        public float DamageEngine { get; set; }
        public float DamageTransmission { get; set; }
        public float DamageCabin { get; set; }
        public float DamageChassis { get; set; }
        public float DamageWheels { get; set; }

        // Anhänger
        public bool TrailerAttached { get; set; }
        public string TrailerName { get; set; } = "";
        public string TrailerPlate { get; set; } = "";
        public float TrailerDamage { get; set; }      // Body/Chassis/Wheels, in %
        /// <summary>
        /// Counts only attached trailers; the other trailer fields describe the first of them.
        /// </summary>
        public int TrailerCount { get; set; }          // angehaengte Anhaenger

        // Kennzeichen / Mehrspieler
        public string LicensePlate { get; set; } = "";
        /// <summary>
        /// Derived from a non-zero multiplayer time offset.
        /// </summary>
        public bool Multiplayer { get; set; }

        // Eingaben
        public float InSteering { get; set; }         // -1..1
        public float InThrottle { get; set; }         // 0..1
        public float InBrake { get; set; }            // 0..1
        public float InClutch { get; set; }           // 0..1

        // Spiel
        public string GameName { get; set; } = "";         // ETS2 / ATS
        public string GameVersion { get; set; } = "";      // 1.9
        public string PluginVersion { get; set; } = "";    // dll 3 / SDK 1.18

        // Antrieb
        public string Shifter { get; set; } = "";          // Automatik, Sequenziell, H-Schaltung, Arcade
        public uint GearsForward { get; set; }
        public uint GearsReverse { get; set; }
        public float DiffRatio { get; set; }
        public bool Electric { get; set; }                 // Elektrik an
        public uint WheelCount { get; set; }
        /// <summary>
        /// Counted only within the first WheelCount entries of the powered flags.
        /// </summary>
        public int PoweredWheels { get; set; }             // angetrieben davon
        public string PlateCountry { get; set; } = "";

        // Display
        public float Backlight { get; set; }               // 0..1

        // Lage / Physik
        public float PitchDeg { get; set; }                // Nickachse (0 = eben)
        public float RollDeg { get; set; }                 // Rollachse
        public float AccelLongG { get; set; }              // Längsbeschleunigung, + vorwärts
        public float AccelLatG { get; set; }               // Querbeschleunigung
        public double AltitudeM { get; set; }              // Höhe (Y-Koordinate)

        // Untergrund
        public string Surface { get; set; } = "";          // Asphalt, Schotter, Eis …

        // Anhänger-Kategorie und -Schäden
        public string TrailerBody { get; set; } = "";      // Planen-, Koffer-, Tankauflieger …
        public float TrailerDmgBody { get; set; }
        public float TrailerDmgChassis { get; set; }
        public float TrailerDmgWheels { get; set; }
        public float TrailerDmgCargo { get; set; }
        public bool TrailerLiftAxle { get; set; }

        // Position / Masse je Frachteinheit
        public double PosX { get; set; }
        public double PosZ { get; set; }
        /// <summary>
        /// Degrees in the range 0 to 360, derived from the SDK heading fraction.
        /// </summary>
        public float HeadingDeg { get; set; }
        public float UnitMassKg { get; set; }

        // Spielerereignisse (einmalig je Ereignis; EventId 0 = keines)
        public int EventId { get; set; }
        public string EventKind { get; set; } = "";        // fined, delivered, toll, ferry, train, refuel, cancelled
        public string EventTitle { get; set; } = "";
        /// <summary>
        /// May contain {money:…} and {dist:…} tokens that still need formatting.
        /// </summary>
        public string EventText { get; set; } = "";
    }
}
