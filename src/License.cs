using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;

namespace Ets2Overlay;

/// <summary>Checks the licence key with the licence server and remembers the last valid answer.</summary>
public static class License
{
    /// <summary>How often App checks the key again while the overlay runs.</summary>
    public static readonly TimeSpan RecheckInterval = TimeSpan.FromHours(6);

    private const string DefaultUrl = "https://streamer-page.example/api/license";
    private static readonly string CachePath = Path.Combine(OverlaySettings.Dir, "license.json");
    private static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(10) };

    /// <summary>ETS2OVERLAY_LICENSE_URL points the check at another server, e.g. the stand-in.</summary>
    private static string Url =>
        Environment.GetEnvironmentVariable("ETS2OVERLAY_LICENSE_URL") is { Length: > 0 } url ? url : DefaultUrl;

    /// <summary>
    /// Asks the server. A blank key is the free version without a request; a server that can't be
    /// reached, times out or answers garbage leaves the cached result.
    /// </summary>
    public static async Task<LicenseResult> CheckOnlineAsync(string key)
    {
        key = key.Trim();
        if (key.Length == 0) return LicenseResult.Free();

        Answer? answer;
        try
        {
            using HttpResponseMessage response = await Http.PostAsJsonAsync(Url, new { key }, Web);
            answer = JsonSerializer.Deserialize<Answer>(await response.Content.ReadAsStringAsync(), Web);
        }
        catch (Exception)
        {
            // Nicht erreichbar, Zeitüberschreitung oder keine JSON-Antwort.
            return FromCache(key);
        }
        if (answer == null) return FromCache(key);

        var result = new LicenseResult(answer.Valid, answer.Plan ?? "",
                                       answer.Message ?? (answer.Valid ? "Lizenz gültig" : "Lizenz ungültig"));
        try
        {
            // Only a valid answer is remembered; an invalid one ends the offline grace.
            if (result.Valid)
            {
                Directory.CreateDirectory(OverlaySettings.Dir);
                File.WriteAllText(CachePath, JsonSerializer.Serialize(new Cache(key, result.Plan, result.Message)));
            }
            else
            {
                File.Delete(CachePath);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        return result;
    }

    /// <summary>The last valid answer for this same key, marked Offline; otherwise the free version.</summary>
    public static LicenseResult FromCache(string key)
    {
        try
        {
            Cache? cache = JsonSerializer.Deserialize<Cache>(File.ReadAllText(CachePath));
            if (cache != null && cache.Key == key.Trim())
                return new LicenseResult(true, cache.Plan, cache.Message, Offline: true);
        }
        catch { /* kein oder kaputter Zwischenspeicher */ }
        return LicenseResult.Free();
    }

    private sealed record Answer(bool Valid, string? Plan, string? Message);

    private sealed record Cache(string Key, string Plan, string Message);
}
