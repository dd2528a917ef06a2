namespace Ets2Overlay;

/// <summary>Was der Overlay zeigen kann: Abschnitte mit ihren Feldern und ob sie
/// standardmäßig an sind.</summary>
public static class OverlayItems
{
    /// <summary>Alle Abschnitte mit ihren Feldern.</summary>
    public static readonly IReadOnlyList<Area> Areas =
    [
        new("navi", "Navi",
        [
            new("navi.header",   "Kopfzeile (Entladestelle, Spieluhr)"),
            new("navi.distance", "Restdistanz"),
            new("navi.time",     "Restzeit"),
            new("navi.realtime", "Restzeit in Echtzeit"),
            new("navi.dest",     "Zielort"),
        ]),

        new("channel", "Kanal-Schriftzug",
        [
            new("channel.platform", "Plattform (z. B. TWITCH)"),
        ]),

        new("truck", "LKW",
        [
            new("truck.name",     "Marke und Modell"),
            new("truck.driver",   "Fahrer"),
            new("truck.odometer", "Kilometerstand"),
            new("truck.plate",    "Kennzeichen", On: false),
        ]),

        new("speed", "Tacho",
        [
            new("speed.value", "Geschwindigkeit"),
            new("speed.gear",  "Gang"),
        ]),

        new("limit", "Tempolimit",
        [
            new("limit.sign",    "Schild immer anzeigen"),
            new("limit.warning", "Warnung bei Überschreitung (Schild erscheint/blinkt, +km/h)"),
        ]),

        new("fuel", "Tank & Zustand",
        [
            new("fuel.tank",        "Tankanzeige"),
            new("fuel.range",       "Reichweite"),
            new("fuel.damage",      "Schaden"),
            new("fuel.consumption", "Ø Verbrauch", On: false),
            new("fuel.adblue",      "AdBlue",      On: false),

            new("fuel.parts", "Schaden im Detail (Motor, Getriebe, Kabine, Fahrgestell, Räder)", On: false),
        ]),

        new("lights", "Kontrollleuchten",
        [
            new("lights.blinker",  "Blinker"), new("lights.low", "Abblendlicht"),
            new("lights.high",     "Fernlicht"), new("lights.parking", "Feststellbremse"),
            new("lights.cruise",   "Tempomat"), new("lights.engine", "Motor"),
            new("lights.hazard",   "Warnblinker",    On: false),
            new("lights.beacon",   "Rundumleuchte",  On: false),
            new("lights.aux",      "Zusatzscheinwerfer", On: false),
            new("lights.brake",    "Bremslicht",     On: false),
            new("lights.reverse",  "Rückwärtsgang",  On: false),
            new("lights.retarder", "Retarder / Motorbremse", On: false),
            new("lights.wipers",   "Scheibenwischer", On: false),
            new("lights.difflock", "Differenzialsperre",  On: false),
            new("lights.liftaxle", "Liftachse",     On: false),
        ]),

        new("job", "Auftrag",
        [
            new("job.route",    "Start → Ziel"),
            new("job.cargo",    "Fracht"),
            new("job.weight",   "Gewicht"),
            new("job.arrival",  "Ankunft (Spielzeit)"),
            new("job.deadline", "Deadline"),
            new("job.income",   "Vergütung"),
            new("job.distance", "Strecke"),

            new("job.cargodamage", "Frachtschaden", On: false),
            new("job.market",      "Auftragsart",   On: false),
            new("job.units",       "Ladeeinheiten", On: false),
            new("job.unitmass",    "Gewicht je Einheit", On: false),
        ]),

        new("rest", "Ruhezeit",
        [
            new("rest.warn", "Warnen, wenn weniger als 1 Stunde bis zur Pause"),
        ], false),

        new("engine", "Motor",
        [
            new("engine.rpm",      "Drehzahl (bei Cockpit-Stilen als Rundinstrument)"),
            new("engine.retarder", "Retarder-Stufe (bei Cockpit-Stilen als Hebel)"),
        ], false),

        new("temps", "Temperaturen & Drücke",
        [
            new("temps.air",     "Luftdruck Bremsen"),
            new("temps.brake",   "Bremstemperatur"),
            new("temps.oilp",    "Öldruck"),
            new("temps.oilt",    "Öltemperatur"),
            new("temps.water",   "Wassertemperatur"),
            new("temps.battery", "Batteriespannung"),
        ], false),

        new("warnings", "Warnleuchten",
        [
            new("warnings.only", "Nur anzeigen, wenn eine Warnung aktiv ist"),
        ], false),

        new("trailer", "Anhänger",
        [
            new("trailer.name",   "Bezeichnung"),
            new("trailer.plate",  "Kennzeichen"),
            new("trailer.damage", "Schaden"),

            new("trailer.body",     "Aufbau",                               On: false),
            new("trailer.parts",    "Schaden im Detail (Aufbau, Rahmen, Räder, Ladung)", On: false),
            new("trailer.liftaxle", "Liftachse Anhänger",                   On: false),
        ], false),

        new("vehicle", "Fahrzeugdaten",
        [
            new("vehicle.game",      "Spiel und Version"),
            new("vehicle.plugin",    "Plugin- und SDK-Version"),
            new("vehicle.mp",        "Multiplayer (z. B. TruckersMP)"),
            new("vehicle.shifter",   "Getriebeart"),
            new("vehicle.gears",     "Anzahl Gänge"),
            new("vehicle.diff",      "Achsübersetzung"),
            new("vehicle.rpmmax",    "Max. Drehzahl"),
            new("vehicle.wheels",    "Räder / angetrieben"),
            new("vehicle.capacity",  "Tank- und AdBlue-Volumen"),
            new("vehicle.electric",  "Zündung / Elektrik"),
            new("vehicle.country",   "Zulassungsland"),
            new("vehicle.backlight", "Instrumentenbeleuchtung"),
        ], false),

        new("dynamics", "Fahrdynamik",
        [
            new("dynamics.pitch",    "Steigung / Gefälle"),
            new("dynamics.roll",     "Seitenneigung"),
            new("dynamics.accel",    "Beschleunigung (Längs / Quer in g)"),
            new("dynamics.altitude", "Höhe"),
            new("dynamics.surface",  "Untergrund"),
        ], false),

        new("events", "Ereignis-Meldungen",
        [
            new("events.delivered", "Lieferung abgeschlossen"),
            new("events.fined",     "Strafzettel"),
            new("events.toll",      "Maut"),
            new("events.ferry",     "Fähre"),
            new("events.train",     "Zug"),
            new("events.refuel",    "Getankt"),
            new("events.cancelled", "Auftrag abgebrochen"),
        ], false),

        new("inputs", "Pedale & Lenkung",
        [
            new("inputs.steering", "Lenkung"),
            new("inputs.pedals",   "Gas, Bremse, Kupplung"),
        ], false),

        new("position", "Kompass & Position",
        [
            new("position.compass", "Kompass"),
            new("position.coords",  "Koordinaten"),
        ], false),
    ];

    /// <summary>Schlüssel der Abschnitte und Felder, die standardmäßig aus sind.</summary>
    private static readonly HashSet<string> DefaultOff =
        [.. Areas.Where(a => !a.On).Select(a => a.Key),
         .. Areas.SelectMany(a => a.Fields).Where(f => !f.On).Select(f => f.Key)];

    /// <summary>Ob ein Abschnitt oder Feld standardmäßig aus ist.</summary>
    public static bool IsDefaultOff(string key) => DefaultOff.Contains(key);

    /// <summary>Ein Feld eines Abschnitts; <see cref="On"/> ist sein Standardzustand.</summary>
    public sealed record Field(string Key, string Title, bool On = true);

    /// <summary>Ein Abschnitt mit seinen Feldern; <see cref="On"/> ist sein Standardzustand.</summary>
    public sealed record Area(string Key, string Title, IReadOnlyList<Field> Fields, bool On = true);
}
