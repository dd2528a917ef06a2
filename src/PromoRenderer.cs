using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ets2Overlay.Telemetry;

namespace Ets2Overlay;

/// <summary>
/// <c>--render &lt;style key|all&gt; &lt;folder&gt;</c>: renders the real overlay view with demo data
/// into one 1920×1080 PNG per style, without showing a window.
/// </summary>
public static class PromoRenderer
{
    private const int Width = 1920;
    private const int Height = 1080;

    public static void Run(string[] args)
    {
        string key = args[1];
        string folder = args[2];
        if (key != "all" && !OverlayStyle.All.Any(s => s.Key == key))
        {
            Report("Unbekannter Stil: " + key + " (bekannt: all, " + string.Join(", ", OverlayStyle.All.Select(s => s.Key)) + ")");
            return;
        }

        try
        {
            Directory.CreateDirectory(folder);
            foreach (var style in OverlayStyle.All.Where(s => key == "all" || s.Key == key))
            {
                string file = Path.Combine(folder, style.Key + ".png");
                Render(style.Key, file);
                Report("Gerendert: " + file);
            }
        }
        catch (Exception ex)
        {
            Report("Rendern fehlgeschlagen: " + ex);
        }
    }

    private static void Render(string styleKey, string file)
    {
        // Standard-Einstellungen, nie die des Anwenders; das Wasserzeichen bleibt (nicht lizenziert).
        var settings = new OverlaySettings { Style = styleKey };
        var vm = new OverlayViewModel(settings);
        vm.Update(new DemoTelemetrySource().Read());

        var win = new OverlayWindow(vm, settings);
        try
        {
            // Der Inhalt wird vom nie gezeigten Fenster gelöst und allein gemessen und gezeichnet.
            var root = (FrameworkElement)win.Content;
            win.Content = null;
            root.DataContext = vm;
            root.Measure(new Size(Width, Height));
            root.Arrange(new Rect(0, 0, Width, Height));
            root.UpdateLayout();

            var bitmap = new RenderTargetBitmap(Width, Height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(root);
            var png = new PngBitmapEncoder();
            png.Frames.Add(BitmapFrame.Create(bitmap));
            using var stream = File.Create(file);
            png.Save(stream);
        }
        finally
        {
            win.Close();
        }
    }

    private static void Report(string text)
    {
        Console.WriteLine(text);
        Log.Write(text);
    }
}
