// Stand-in for the licence server, which can't be had here. It always refuses: every request is
// answered with valid false and "Lizenzschlüssel ungültig". It makes and accepts no key.
using System.Net;
using System.Text;

namespace LicenseServerStandIn;

/// <summary>An HTTP listener on 127.0.0.1 that turns down every licence check.</summary>
public sealed class RefusingLicenseServer : IDisposable
{
    private static readonly byte[] Refusal =
        Encoding.UTF8.GetBytes("{\"valid\":false,\"plan\":\"\",\"message\":\"Lizenzschlüssel ungültig\"}");

    private readonly HttpListener _listener = new();
    private int _requests;

    public RefusingLicenseServer(int port)
    {
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    /// <summary>How many requests were answered so far.</summary>
    public int Requests => _requests;

    private async Task ServeAsync()
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }   // gestoppt
            Interlocked.Increment(ref _requests);
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = Refusal.Length;
            await context.Response.OutputStream.WriteAsync(Refusal);
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}
