// Stand-in for the C# client library of the game's telemetry plugin, which no package registry
// serves. The real library, with the game's plugin writing the shared memory, replaces it.
// Only the members that ScsTelemetrySource reads are here, as public fields.
#nullable disable

namespace SCSSdkClient.Object
{
    /// <summary>One snapshot of the game's telemetry.</summary>
    public class SCSTelemetry
    {
        public bool SdkActive;
        public bool Paused;
        public SCSGame Game;
        public Version GameVersion = new Version();
        public Version TelemetryVersion = new Version();
        public uint DllVersion;
        public long MultiplayerTimeOffset;
        public Common CommonValues = new Common();
        public Truck TruckValues = new Truck();
        public Trailer[] TrailerValues = new Trailer[0];
        public Job JobValues = new Job();
        public Navigation NavigationValues = new Navigation();
        public Control ControlValues = new Control();
        public SpecialEvents SpecialEventsValues = new SpecialEvents();
        public GamePlayEvents GamePlay = new GamePlayEvents();
        public Substance[] Substances = new Substance[0];

        public class Version { public uint Major, Minor; }

        /// <summary>A point in game time, in minutes.</summary>
        public class Time { public uint Value; }

        /// <summary>Game minutes left; int.MinValue when unknown.</summary>
        public class Countdown { public int Value; }

        public class Speed { public float Kph; }

        public class FVector { public float X, Y, Z; }

        public class DVector { public double X, Y, Z; }

        /// <summary>Angles in fractions of a turn.</summary>
        public class Euler { public double Heading, Pitch, Roll; }

        public class DPlacement
        {
            public DVector Position = new DVector();
            public Euler Orientation = new Euler();
        }

        public class Substance
        {
            public uint Index;
            public string Value;
        }

        public class Common
        {
            public Time GameTime = new Time();
            public float Scale;
            public Countdown NextRestStop = new Countdown();
        }

        public class Navigation
        {
            public float NavigationDistance;    // m
            public float NavigationTime;        // s
            public Speed SpeedLimit = new Speed();
        }

        public class Control
        {
            public Input InputValues = new Input();

            public class Input { public float Steering, Throttle, Brake, Clutch; }
        }

        public class Truck
        {
            public Constants ConstantsValues = new Constants();
            public Current CurrentValues = new Current();

            public class Constants
            {
                public string Brand, Name, LicensePlate, LicensePlateCountry;
                public Motor MotorValues = new Motor();
                public Capacity CapacityValues = new Capacity();
                public Wheels WheelsValues = new Wheels();

                public class Motor
                {
                    public float EngineRpmMax;
                    public uint RetarderStepCount;
                    public ShifterType ShifterTypeValue;
                    public uint ForwardGearCount, ReverseGearCount;
                    public float DifferentialRation;
                }

                public class Capacity { public float Fuel, AdBlue; }

                public class Wheels
                {
                    public uint Count;
                    public bool[] Powered;
                }
            }

            public class Current
            {
                public bool EngineEnabled, ElectricEnabled, DifferentialLock, LiftAxle, TrailerLiftAxle;
                public Dashboard DashboardValues = new Dashboard();
                public Motor MotorValues = new Motor();
                public Lights LightsValues = new Lights();
                public Damage DamageValues = new Damage();
                public DPlacement PositionValue = new DPlacement();
                public Acceleration AccelerationValues = new Acceleration();
                public Wheels WheelsValues = new Wheels();

                public class Dashboard
                {
                    public float RPM, Odometer;
                    public Speed Speed = new Speed();
                    public bool CruiseControl;
                    public Speed CruiseControlSpeed = new Speed();
                    public int GearDashboards;
                    public Fuel FuelValue = new Fuel();
                    public float AdBlue, OilPressure, OilTemperature, WaterTemperature, BatteryVoltage;
                    public bool Wipers;
                    public Warnings WarningValues = new Warnings();

                    public class Fuel { public float Amount, Range, AverageConsumption; }

                    public class Warnings
                    {
                        public bool AirPressure, AirPressureEmergency, FuelW, AdBlue, OilPressure, WaterTemperature, BatteryVoltage;
                    }
                }

                public class Motor
                {
                    public Brake BrakeValues = new Brake();

                    public class Brake
                    {
                        public uint RetarderLevel;
                        public bool MotorBrake, ParkingBrake;
                        public float AirPressure, Temperature;   // psi, °C
                    }
                }

                public class Lights
                {
                    public bool BlinkerLeftOn, BlinkerRightOn, BeamLow, BeamHigh, HazardWarningLights, Beacon, Brake, Reverse;
                    public AuxLevel AuxFront, AuxRoof;
                    public float DashboardBacklight;
                }

                public class Damage { public float Engine, Transmission, Cabin, Chassis, WheelsAvg; }

                public class Acceleration { public FVector LinearAcceleration = new FVector(); }

                public class Wheels { public uint[] Substance; }
            }
        }

        public class Trailer
        {
            public bool Attached;
            public string Brand, Name, LicensePlate, BodyType;
            public Damage DamageValues = new Damage();

            public class Damage { public float Body, Chassis, Wheels, Cargo; }
        }

        public class Job
        {
            public string CitySource, CityDestination, CompanySource, CompanyDestination;
            public ulong Income;
            public Time DeliveryTime = new Time();
            public uint PlannedDistanceKm;
            public bool SpecialJob;
            public JobMarket Market;
            public Cargo CargoValues = new Cargo();

            public class Cargo
            {
                public string Name;
                public float Mass, UnitMass, CargoDamage;
                public uint UnitCount;
            }
        }

        /// <summary>Flags that stay up for a moment after the event.</summary>
        public class SpecialEvents
        {
            public bool JobDelivered, Fined, Tollgate, Ferry, Train, RefuelPayed, JobCancelled;
        }

        /// <summary>The details of the last event of each kind.</summary>
        public class GamePlayEvents
        {
            public Delivered JobDelivered = new Delivered();
            public Fine FinedEvent = new Fine();
            public Toll TollgateEvent = new Toll();
            public Transport FerryEvent = new Transport();
            public Transport TrainEvent = new Transport();
            public Refuel RefuelEvent = new Refuel();
            public Cancelled JobCancelled = new Cancelled();

            public class Delivered
            {
                public long Revenue;
                public int EarnedXp;
                public float CargoDamage, DistanceKm;
                public Time DeliveryTime = new Time();   // minutes taken
                public bool AutoParked, AutoLoaded;
            }

            public class Fine
            {
                public Offence Offence;
                public long Amount;
            }

            public class Toll { public long PayAmount; }

            public class Transport
            {
                public string SourceName, TargetName;
                public long PayAmount;
            }

            public class Refuel { public float Amount; }

            public class Cancelled { public long Penalty; }
        }
    }
}
