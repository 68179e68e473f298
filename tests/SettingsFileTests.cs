/*
 * Checks the settings files on disk. It covers how HotkeySettings.Load treats an old, stale or
 * unreadable hotkeys.json, and whether CaptureSettings survive a save and load. Dispose deletes
 * only the two files it writes.
 */
using System.Text.Json;

namespace ShadowBrowser.Tests;

public sealed class SettingsFileTests : IDisposable
{
    public SettingsFileTests() => Directory.CreateDirectory(AppInfo.DataRoot);

    public void Dispose()
    {
        File.Delete(HotkeySettings.SettingsPath);
        File.Delete(CaptureSettings.SettingsPath);
    }

    private static string Shown(HotkeySettings settings, HotkeyAction action) => settings.Get(action).ToDisplayString();

    [Fact]
    public void Hotkeys_load_carries_a_legacy_key_over_drops_stale_keys_and_defaults_missing_actions()
    {
        // The file is written by hand in the stored shape. Bindings are keyed by action name, and
        // each holds a modifier flag and a key code.
        File.WriteAllText(HotkeySettings.SettingsPath, JsonSerializer.Serialize(new
        {
            bindings = new Dictionary<string, object>
            {
                ["ScreenshotToChatGpt"] = new { modifiers = HotkeySettings.ModControl, key = (int)Keys.K },
                ["RetiredAction"] = new { modifiers = HotkeySettings.ModAlt, key = (int)Keys.A },
                ["ClickThrough"] = new { modifiers = HotkeySettings.ModShift, key = (int)Keys.T }
            }
        }));

        var loaded = HotkeySettings.Load();

        // The legacy ScreenshotToChatGpt entry is read as CaptureToClipboard.
        Assert.Equal("Ctrl + K", Shown(loaded, HotkeyAction.CaptureToClipboard));
        Assert.Equal("Shift + T", Shown(loaded, HotkeyAction.ClickThrough));
        Assert.Equal("Alt + G", Shown(loaded, HotkeyAction.OpenChatGpt));
        // The loaded keys match the catalog exactly: RetiredAction is dropped and missing actions
        // get their defaults.
        Assert.Equal(
            HotkeySettings.Catalog.Select(entry => HotkeySettings.KeyOf(entry.Action)).OrderBy(k => k),
            loaded.Bindings.Keys.OrderBy(k => k));
    }

    [Fact]
    public void Hotkeys_load_of_an_unreadable_file_gives_the_defaults()
    {
        File.WriteAllText(HotkeySettings.SettingsPath, "{ not json");
        var loaded = HotkeySettings.Load();
        foreach (var (action, _) in HotkeySettings.Catalog)
            Assert.Equal(Shown(HotkeySettings.CreateDefault(), action), Shown(loaded, action));
    }

    [Fact]
    public void Capture_settings_are_saved_and_loaded_back()
    {
        new CaptureSettings
        {
            Mode = CaptureRegionMode.SelectEachTime,
            Region = new System.Drawing.Rectangle(10, 20, 300, 200),
            HideCursorFromCapture = false
        }.Save();

        var loaded = CaptureSettings.Load();

        Assert.Equal(CaptureRegionMode.SelectEachTime, loaded.Mode);
        // Region is JsonIgnore, so it comes back through the four stored Region numbers.
        Assert.Equal(new System.Drawing.Rectangle(10, 20, 300, 200), loaded.Region);
        Assert.False(loaded.HideCursorFromCapture);
    }
}
