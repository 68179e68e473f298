using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ShadowBrowser;

/// <summary>
/// The capture area and pointer options (capture.json under the data root), saved and loaded like
/// HotkeySettings. A missing or unreadable file gives the defaults: full screen, no region, pointer
/// hidden.
/// </summary>
internal sealed class CaptureSettings
{
    public CaptureRegionMode Mode { get; set; } = CaptureRegionMode.FullScreen;
    public int RegionX { get; set; }
    public int RegionY { get; set; }
    public int RegionWidth { get; set; }
    public int RegionHeight { get; set; }
    public bool HideCursorFromCapture { get; set; } = true;

    [JsonIgnore]
    public bool HasRegion => RegionWidth > 0 && RegionHeight > 0;

    /// <summary>The saved area in screen coordinates, stored as the four Region numbers.</summary>
    [JsonIgnore]
    public Rectangle Region
    {
        get => new(RegionX, RegionY, RegionWidth, RegionHeight);
        set
        {
            RegionX = value.X;
            RegionY = value.Y;
            RegionWidth = value.Width;
            RegionHeight = value.Height;
        }
    }

    public static string SettingsPath => Path.Combine(AppInfo.DataRoot, "capture.json");

    public static CaptureSettings Load()
    {
        try
        {
            string path = SettingsPath;
            if (!File.Exists(path))
            {
                return new CaptureSettings();
            }

            return JsonSerializer.Deserialize<CaptureSettings>(File.ReadAllText(path), HotkeySettings.JsonOptions)
                ?? new CaptureSettings();
        }
        catch
        {
            return new CaptureSettings();
        }
    }

    public void Save()
    {
        string path = SettingsPath;
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(this, HotkeySettings.JsonOptions));
    }
}
