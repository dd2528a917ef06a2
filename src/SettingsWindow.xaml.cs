using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ets2Overlay;

/// <summary>
/// Edits a copy of the settings. Every change goes through the apply callback at once as a live
/// preview; the caller keeps <see cref="Result"/> only when <see cref="SaveRequested"/> is set.
/// </summary>
public partial class SettingsWindow : Window
{
    private readonly OverlaySettings _copy;
    private readonly Action<OverlaySettings> _apply;
    private readonly Action _installPlugin;
    private readonly Func<string, Task<LicenseResult>> _checkLicense;
    private bool _loading = true;   // no apply while the controls are being filled

    /// <summary>The edited copy of the settings.</summary>
    public OverlaySettings Result => _copy;

    /// <summary>True once "Speichern" was pressed.</summary>
    public bool SaveRequested { get; private set; }

    public SettingsWindow(OverlaySettings copy, Action<OverlaySettings> apply, Action installPlugin,
                          LicenseResult license, Func<string, Task<LicenseResult>> checkLicense)
    {
        _copy = copy;
        _apply = apply;
        _installPlugin = installPlugin;
        _checkLicense = checkLicense;
        InitializeComponent();

        DriverBox.Text = copy.DriverName;
        ChannelBox.Text = copy.ChannelName;
        PlatformBox.Text = copy.PlatformName;
        UnitsBox.SelectedValue = copy.Units;
        if (UnitsBox.SelectedIndex < 0) UnitsBox.SelectedIndex = 0;

        MonitorBox.Items.Add(new ComboBoxItem { Content = "Hauptbildschirm", Tag = -1 });
        var screens = System.Windows.Forms.Screen.AllScreens;
        for (int i = 0; i < screens.Length; i++)
            MonitorBox.Items.Add(new ComboBoxItem
            {
                Content = $"Bildschirm {i + 1} ({screens[i].Bounds.Width}×{screens[i].Bounds.Height})",
                Tag = i,
            });
        MonitorBox.SelectedValue = copy.MonitorIndex;
        if (MonitorBox.SelectedIndex < 0) MonitorBox.SelectedIndex = 0;

        StatusHintBox.IsChecked = copy.ShowStatusHint;
        DemoBox.IsChecked = copy.DemoMode;

        StyleBox.ItemsSource = OverlayStyle.All;
        StyleBox.SelectedItem = OverlayStyle.Get(copy.Style);
        FrameBox.IsChecked = copy.InstrumentFrame;
        BackgroundBox.ItemsSource = PanelBackgrounds.Names;
        BackgroundBox.SelectedItem = copy.Background;

        AccentBox.Text = copy.Accent;
        PanelColorBox.Text = copy.PanelColor;
        TextColorBox.Text = copy.TextColor;
        LabelColorBox.Text = copy.LabelColor;
        MoneyColorBox.Text = copy.MoneyColor;
        WarnColorBox.Text = copy.WarnColor;
        OpacitySlider.Value = copy.PanelOpacity;
        ScaleSlider.Value = copy.Scale;

        // Jeder Abschnitt fett, seine Felder eingerückt darunter.
        foreach (OverlayItems.Area area in OverlayItems.Areas)
        {
            ItemsPanel.Children.Add(ItemBox(area.Key, area.Title, true));
            foreach (OverlayItems.Field field in area.Fields)
                ItemsPanel.Children.Add(ItemBox(field.Key, field.Title, false));
        }

        LicenseBox.Text = copy.LicenseKey;
        ShowLicense(license);
        _loading = false;
    }

    private CheckBox ItemBox(string key, string title, bool area)
    {
        var box = new CheckBox
        {
            Content = title,
            IsChecked = _copy.IsShown(key),
            FontWeight = area ? FontWeights.Bold : FontWeights.Normal,
            Margin = area ? new Thickness(0, 10, 0, 0) : new Thickness(22, 3, 0, 0),
        };
        box.Click += (_, _) =>
        {
            _copy.SetShown(key, box.IsChecked == true);
            _apply(_copy);
        };
        return box;
    }

    /// <summary>Reads every control into the copy and shows it as a preview.</summary>
    private void Changed()
    {
        if (_loading) return;
        _copy.DriverName = DriverBox.Text;
        _copy.ChannelName = ChannelBox.Text;
        _copy.PlatformName = PlatformBox.Text;
        _copy.Units = UnitsBox.SelectedValue as string ?? "auto";
        _copy.MonitorIndex = MonitorBox.SelectedValue as int? ?? -1;
        _copy.ShowStatusHint = StatusHintBox.IsChecked == true;
        _copy.DemoMode = DemoBox.IsChecked == true;
        if (StyleBox.SelectedItem is OverlayStyle style) _copy.Style = style.Key;
        _copy.InstrumentFrame = FrameBox.IsChecked == true;
        if (BackgroundBox.SelectedItem is string bg) _copy.Background = bg;
        // Ungültige Farben fängt das ViewModel mit seinem Ersatz ab.
        _copy.Accent = AccentBox.Text.Trim();
        _copy.PanelColor = PanelColorBox.Text.Trim();
        _copy.TextColor = TextColorBox.Text.Trim();
        _copy.LabelColor = LabelColorBox.Text.Trim();
        _copy.MoneyColor = MoneyColorBox.Text.Trim();
        _copy.WarnColor = WarnColorBox.Text.Trim();
        _copy.PanelOpacity = Math.Round(OpacitySlider.Value, 2);
        _copy.Scale = Math.Round(ScaleSlider.Value, 2);
        _copy.LicenseKey = LicenseBox.Text.Trim();
        _apply(_copy);
    }

    private void Text_Changed(object sender, TextChangedEventArgs e) => Changed();
    private void Combo_Changed(object sender, SelectionChangedEventArgs e) => Changed();
    private void Check_Click(object sender, RoutedEventArgs e) => Changed();
    private void Slider_Changed(object sender, RoutedPropertyChangedEventArgs<double> e) => Changed();

    private async void Check_License(object sender, RoutedEventArgs e)
    {
        CheckButton.IsEnabled = false;
        LicenseState.Text = "Wird geprüft …";
        LicenseState.Foreground = Brushes.Gray;
        LicenseMessage.Text = "";
        ShowLicense(await _checkLicense(LicenseBox.Text.Trim()));
        CheckButton.IsEnabled = true;
    }

    private void ShowLicense(LicenseResult r)
    {
        LicenseState.Text = r.Valid ? "✓ gültig" : "✗ ungültig";
        LicenseState.Foreground = r.Valid ? Brushes.ForestGreen : Brushes.Firebrick;
        LicenseMessage.Text = r.Message + (r.Offline ? " (gespeichert)" : "");
    }

    private void Plugin_Click(object sender, RoutedEventArgs e) => _installPlugin();

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        SaveRequested = true;
        DialogResult = true;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
}
