using System.Net;
using System.Net.Sockets;
using LicenseServerStandIn;

namespace Ets2Overlay.Tests;

public class LicenseTests
{
    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>The stand-in on a free loopback port, with the licence check pointed at it.</summary>
    private static RefusingLicenseServer StartServer()
    {
        int port = FreePort();
        var server = new RefusingLicenseServer(port);
        Environment.SetEnvironmentVariable("ETS2OVERLAY_LICENSE_URL", $"http://127.0.0.1:{port}/");
        return server;
    }

    [Fact]
    public async Task KeyCheckedWithTheServerIsNotValid()
    {
        using RefusingLicenseServer server = StartServer();

        LicenseResult r = await License.CheckOnlineAsync("ABCD-1234");

        Assert.False(r.Valid);
        Assert.Equal("Lizenzschlüssel ungültig", r.Message);
        Assert.False(r.Offline);
        Assert.Equal(1, server.Requests);
        Assert.False(License.FromCache("ABCD-1234").Valid);
    }

    [Fact]
    public async Task BlankKeyIsFreeWithoutRequest()
    {
        using RefusingLicenseServer server = StartServer();

        LicenseResult r = await License.CheckOnlineAsync("   ");

        Assert.Equal(LicenseResult.Free(), r);
        Assert.Equal(0, server.Requests);
    }

    [Fact]
    public async Task UnreachableServerWithoutCacheIsNotValid()
    {
        Environment.SetEnvironmentVariable("ETS2OVERLAY_LICENSE_URL", $"http://127.0.0.1:{FreePort()}/");

        LicenseResult r = await License.CheckOnlineAsync("ABCD-1234");

        Assert.False(r.Valid);
        Assert.False(r.Offline);
    }
}
