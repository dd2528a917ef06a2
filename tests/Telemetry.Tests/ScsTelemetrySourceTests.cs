/*
 * Tests ScsTelemetrySource by acting as the writer of its shared memory. Each test serializes an
 * SCSTelemetry object to JSON and writes it NUL-terminated at offset 0 of a 32768-byte map created
 * under ScsTelemetrySource.MapName. It then calls Read and checks the resulting TelemetryData.
 * Driving builds one full in-game frame that the tests reuse or alter. One source instance is read
 * repeatedly within each test, so the tests also check state kept between reads: the last good
 * frame and the event flags.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.Serialization.Json;
using System.Text;
using Ets2Overlay.Telemetry;
using SCSSdkClient;
using SCSSdkClient.Object;
using Xunit;

namespace Telemetry.Tests
{
    /// <summary>
    /// Plays the game's plugin: writes blocks in the stand-in's format into Local\SCSTelemetry and
    /// reads them through ScsTelemetrySource.
    /// </summary>
    public sealed class ScsTelemetrySourceTests : IDisposable
    {
        /// <summary>
        /// The map uses the same name the source reads and stays open for the test's lifetime;
        /// CreateNew throws if a map with that name already exists.
        /// </summary>
        private readonly MemoryMappedFile _map = MemoryMappedFile.CreateNew(ScsTelemetrySource.MapName, 32768);
        private readonly ScsTelemetrySource _source = new ScsTelemetrySource();

        public void Dispose()
        {
            _source.Dispose();
            _map.Dispose();
        }

        private void Write(string text)
        {
            // The trailing NUL marks where the text ends, since a shorter write leaves bytes of an
            // earlier, longer frame behind it in the view.
            byte[] bytes = Encoding.UTF8.GetBytes(text + "\0");
            using (MemoryMappedViewAccessor view = _map.CreateViewAccessor())
                view.WriteArray(0, bytes, 0, bytes.Length);
        }

        private void Write(SCSTelemetry t)
        {
            var json = new MemoryStream();
            // The serialized stream is decoded as UTF-8 and passed to Write(string), so names such
            // as München keep their umlauts.
            new DataContractJsonSerializer(typeof(SCSTelemetry)).WriteObject(json, t);
            Write(Encoding.UTF8.GetString(json.ToArray()));
        }

        private static SCSTelemetry Driving()
        {
            var t = new SCSTelemetry { SdkActive = true, Game = SCSGame.Ets2 };
            t.CommonValues.GameTime.Value = 10000;
            SCSTelemetry.Truck.Current cur = t.TruckValues.CurrentValues;
            cur.DashboardValues.Speed.Kph = 72;
            cur.DashboardValues.OilPressure = 50;
            cur.MotorValues.BrakeValues.AirPressure = 120;
            cur.DamageValues.Engine = 0.12f;
            cur.DamageValues.Cabin = 0.3f;
            cur.DamageValues.WheelsAvg = 0.05f;
            cur.PositionValue.Orientation.Heading = 0.25;
            // Wheel substance values are matched against the Index of each Substances entry: 3 is
            // the gravel entry, which the test expects to come out as Schotter.
            cur.WheelsValues.Substance = new uint[] { 3, 0 };
            t.Substances = new[]
            {
                new SCSTelemetry.Substance { Index = 0, Value = "road" },
                new SCSTelemetry.Substance { Index = 3, Value = "gravel" },
            };
            t.TruckValues.ConstantsValues.MotorValues.ShifterTypeValue = ShifterType.HShifter;
            t.JobValues.CityDestination = "München";
            t.JobValues.Market = JobMarket.freight_market;
            t.JobValues.DeliveryTime.Value = 10000 + 600;
            // The loose trailer is not attached, so the expected name, plate, count and damage all
            // come from the two attached trailers, with first as the lead one.
            var loose = new SCSTelemetry.Trailer { Attached = false, Brand = "Schmitz", Name = "S.KO" };
            var first = new SCSTelemetry.Trailer { Attached = true, Brand = "Krone", Name = "Cool Liner", LicensePlate = "HH-K 1", BodyType = "refrigerated" };
            first.DamageValues.Body = 0.1f;
            first.DamageValues.Chassis = 0.4f;
            first.DamageValues.Wheels = 0.2f;
            var second = new SCSTelemetry.Trailer { Attached = true, Brand = "Kögel", Name = "Cargo" };
            second.DamageValues.Body = 0.9f;
            t.TrailerValues = new[] { loose, first, second };
            return t;
        }

        [Fact]
        public void DrivingFrameMapsAsTheCodeSays()
        {
            Write(Driving());
            TelemetryData d = _source.Read();

            Assert.True(d.Connected, d.Status);
            Assert.Equal(72f, d.SpeedKmh);
            Assert.Equal(8.274, d.AirPressureBar, 3);       // 120 psi
            Assert.Equal(3.447, d.OilPressureBar, 3);       // 50 psi
            Assert.Equal(30.0, d.DamagePercent, 3);         // worst part: the cabin
            Assert.True(d.HasJob);
            // The expected value is the raw game-minute figure 10600, not the 600 minutes left
            // after game time 10000.
            Assert.Equal(10600u, d.DeliveryTimeMinutes);
            Assert.Equal("Krone Cool Liner", d.TrailerName);
            Assert.Equal("HH-K 1", d.TrailerPlate);
            Assert.Equal(2, d.TrailerCount);
            // 40 is the lead trailer's worst part, its chassis at 0.4; the second trailer's 0.9
            // body damage does not enter this value.
            Assert.Equal(40.0, d.TrailerDamage, 3);
            Assert.Equal("Kühlauflieger", d.TrailerBody);
            // A heading of 0.25 of a turn is 90 degrees, and the expected 270 is 360 minus that.
            Assert.Equal(270f, d.HeadingDeg);
            Assert.Equal("Schotter", d.Surface);
            Assert.Equal("H-Schaltung", d.Shifter);
            Assert.Equal("Speditionsmarkt", d.JobMarket);

            SCSTelemetry t = Driving();
            // 525601 is one more than 365 × 24 × 60 = 525600 minutes, and such a delivery time is
            // reported as 0.
            t.JobValues.DeliveryTime.Value = 10000 + 525601;   // more than a game year ahead
            Write(t);
            Assert.Equal(0u, _source.Read().DeliveryTimeMinutes);

            // Only the destination changes here, and an empty one is enough for HasJob to be
            // false.
            t.JobValues.CityDestination = "";
            Write(t);
            Assert.False(_source.Read().HasJob);
        }

        [Fact]
        public void FramesWithoutLiveData()
        {
            Write(new SCSTelemetry { SdkActive = false });
            TelemetryData menu = _source.Read();
            Assert.False(menu.Connected);
            Assert.Equal("ETS2-Telemetrie verbunden – warte auf das Spiel …", menu.Status);

            Write(Driving());
            TelemetryData driving = _source.Read();
            Write("");
            // An empty block yields the very same object as the previous read rather than a new
            // frame.
            Assert.Same(driving, _source.Read());

            // Malformed JSON gives a disconnected frame whose status carries the error prefix.
            Write("{ kaputt");
            TelemetryData broken = _source.Read();
            Assert.False(broken.Connected);
            Assert.StartsWith("Telemetrie-Fehler: ", broken.Status);
        }

        [Fact]
        public void RisingFlagsGiveOneEventEach()
        {
            SCSTelemetry t = Driving();
            t.SpecialEventsValues.JobDelivered = true;
            SCSTelemetry.GamePlayEvents.Delivered job = t.GamePlay.JobDelivered;
            job.Revenue = 12500;
            job.EarnedXp = 640;
            job.DistanceKm = 812.5f;
            job.DeliveryTime.Value = 135;
            job.AutoParked = true;
            Write(t);

            TelemetryData d = _source.Read();
            Assert.Equal((1, "delivered", "LIEFERUNG ABGESCHLOSSEN"), (d.EventId, d.EventKind, d.EventTitle));
            // The delivery time of 135 minutes appears as 2:15 h, while money and distance stay as
            // placeholders in braces.
            Assert.Equal("+{money:12500}  ·  +640 XP  ·  {dist:812.5}  ·  2:15 h  ·  auto. geparkt", d.EventText);

            // Events fire when a flag goes from false to true, so the id only advances if that
            // flag was down on this source's previous read.
            Assert.Equal(1, _source.Read().EventId);   // flag still up: no new event

            t.SpecialEventsValues.JobDelivered = false;
            t.SpecialEventsValues.Fined = true;
            t.GamePlay.FinedEvent.Offence = Offence.Speeding_camera;
            t.GamePlay.FinedEvent.Amount = 150;
            Write(t);
            d = _source.Read();
            // Clearing JobDelivered and raising Fined produces the next id, 2, with the offence
            // and amount in the text.
            Assert.Equal((2, "fined", "Blitzer  ·  −{money:150}"), (d.EventId, d.EventKind, d.EventText));
        }
    }
}
