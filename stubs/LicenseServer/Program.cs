// Starts the licence server stand-in: dotnet run --project stubs/LicenseServer -- <port>
using LicenseServerStandIn;

int port = args.Length > 0 ? int.Parse(args[0]) : 5055;
using var server = new RefusingLicenseServer(port);
Console.WriteLine($"Lizenzserver-Attrappe auf http://127.0.0.1:{port}/ – lehnt jeden Schlüssel ab (Strg+C beendet).");
await Task.Delay(Timeout.Infinite);
