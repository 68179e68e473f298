/*
 * Builds the settings window through Program.CreateSettingsDialog, as the program does, and drives
 * its buttons and key presses through Pump. It checks the dialog's private fields, the files under
 * the data root and the region picker it opens. The constructor creates the data root and Dispose
 * deletes it whole. Each test therefore starts with no hotkeys.json or capture.json and with the
 * default settings.
 */
using System.Drawing;

namespace ShadowBrowser.Tests;

public sealed class SettingsDialogTests : IDisposable
{
    private readonly SettingsDialog _dialog;

    public SettingsDialogTests()
    {
        // Lets awaited work, such as the region pick and the clearing of browsing data, resume on
        // this thread while Pump.Until processes events.
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        Directory.CreateDirectory(AppInfo.DataRoot);
        _dialog = Program.CreateSettingsDialog("me@example.com");
        _dialog.Show();
    }

    public void Dispose()
    {
        _dialog.Dispose();
        Directory.Delete(AppInfo.DataRoot, recursive: true);
    }

    private Button Bind(HotkeyAction action) => Pump.Field<Dictionary<HotkeyAction, Button>>(_dialog, "_bindButtons")[action];

    /// <summary>
    /// Raises ProcessCmdKey with an empty Message and the given chord, as a key press reaching the
    /// dialog would.
    /// </summary>
    private void Press(Keys keys) => Pump.Raise(_dialog, "ProcessCmdKey", new Message(), keys);

    private void Click(string text) => Pump.Find<Button>(_dialog, text).PerformClick();

    private string RegionText => Pump.Field<Label>(_dialog, "_regionLabel").Text;

    private RadioButton Radio(CaptureRegionMode mode) =>
        Pump.Field<Dictionary<CaptureRegionMode, RadioButton>>(_dialog, "_modeRadios")[mode];

    [Fact]
    public void Recording_takes_a_chord_with_a_modifier_and_asks_again_for_a_bare_key()
    {
        Bind(HotkeyAction.OpenChatGpt).PerformClick();
        Press(Keys.F5);
        // A bare F5 carries no modifier, so the button keeps recording and asks for one.
        Assert.Equal("Need Ctrl/Alt/Shift", Bind(HotkeyAction.OpenChatGpt).Text);

        Press(Keys.Control | Keys.K);
        Assert.Equal("Ctrl + K", Bind(HotkeyAction.OpenChatGpt).Text);
        Click("Save");
        Assert.Equal("Ctrl + K", HotkeySettings.Load().Get(HotkeyAction.OpenChatGpt).ToDisplayString());
    }

    [Fact]
    public void Recording_refuses_a_chord_in_use_and_Esc_keeps_the_binding()
    {
        Bind(HotkeyAction.OpenChatGpt).PerformClick();
        // Alt + T is already bound, so a message box reports it. Pump.CloseMessageBox closes the
        // box and gives back "Shortcut in use".
        Assert.Equal("Shortcut in use", Pump.CloseMessageBox(() => Press(Keys.Alt | Keys.T)));
        // Esc ends the recording, so the following Ctrl + K binds nothing and the default Alt + G
        // stays.
        Press(Keys.Escape);
        Press(Keys.Control | Keys.K);

        Assert.Equal("Alt + G", Bind(HotkeyAction.OpenChatGpt).Text);
        Assert.False(_dialog.IsDisposed);
    }

    [Fact]
    public void Reset_shortcuts_puts_the_defaults_back()
    {
        Bind(HotkeyAction.OpenChatGpt).PerformClick();
        Press(Keys.Control | Keys.K);
        Click("Reset shortcuts");
        Assert.Equal("Alt + G", Bind(HotkeyAction.OpenChatGpt).Text);
    }

    [Fact]
    public void Save_writes_the_mode_and_pointer_option_and_a_restart_shows_them()
    {
        Click("Capture");
        Radio(CaptureRegionMode.SelectEachTime).PerformClick();
        Click("Privacy");
        Pump.Find<CheckBox>(_dialog, "Hide the pointer from screen recordings").Checked = false;
        Click("Save");

        Assert.True(_dialog.Saved);
        // Save writes hotkeys.json as well, though only capture and pointer options changed.
        Assert.True(File.Exists(HotkeySettings.SettingsPath));
        // A second dialog loads both files again, standing in for a restart.
        using var restarted = Program.CreateSettingsDialog("me@example.com");
        Assert.False(Pump.Find<CheckBox>(restarted, "Hide the pointer from screen recordings").Checked);
        Assert.True(Pump.Field<Dictionary<CaptureRegionMode, RadioButton>>(restarted, "_modeRadios")[CaptureRegionMode.SelectEachTime].Checked);
    }

    [Fact]
    public void Cancel_saves_nothing()
    {
        Click("Capture");
        Radio(CaptureRegionMode.SelectEachTime).PerformClick();
        Click("Cancel");

        Assert.False(File.Exists(CaptureSettings.SettingsPath));
        Assert.False(File.Exists(HotkeySettings.SettingsPath));
    }

    [Fact]
    public void Set_area_shows_the_dragged_area_and_leaves_full_screen_while_a_cancelled_pick_changes_nothing()
    {
        Click("Capture");
        Click("Set area…");
        var picker = Application.OpenForms.OfType<RegionPickerForm>().Single();
        Pump.Raise(picker, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 100, 120, 0));
        Pump.Raise(picker, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 250, 200, 0));
        Pump.Raise(picker, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 400, 320, 0));
        // The dialog's opacity back at 1 marks that the pick has been handled.
        Pump.Until(() => _dialog.Opacity == 1);

        Point origin = picker.Location;
        // Down at (100, 120) and up at (400, 320) give FromLTRB(100, 120, 400, 320), which is 300
        // × 200. RectangleToScreen adds the picker's location, the origin of the virtual screen.
        Assert.Equal($"Saved area: 300 × 200 at ({origin.X + 100}, {origin.Y + 120})", RegionText);
        Assert.True(Radio(CaptureRegionMode.SavedRegion).Checked);

        string saved = RegionText;
        Click("Set area…");
        picker = Application.OpenForms.OfType<RegionPickerForm>().Single();
        // Esc finishes the pick with null, so the label and the chosen mode stay as they were.
        Pump.Raise(picker, "OnKeyDown", new KeyEventArgs(Keys.Escape));
        Pump.Until(() => _dialog.Opacity == 1);
        Assert.Equal(saved, RegionText);
        Assert.True(Radio(CaptureRegionMode.SavedRegion).Checked);
    }

    [Fact]
    public void Set_area_keeps_a_modal_dialog_open_so_its_Save_reaches_the_caller()
    {
        using var dialog = Program.CreateSettingsDialog("me@example.com");
        // Shown runs inside ShowDialog's modal loop. Save is posted with BeginInvoke so that it
        // runs after the cancelled picker has closed. ShowDialog returning OK shows that closing
        // the picker did not end the dialog.
        dialog.Shown += (_, _) =>
        {
            Pump.Find<Button>(dialog, "Capture").PerformClick();
            Pump.Find<Button>(dialog, "Set area…").PerformClick();
            Pump.Raise(Application.OpenForms.OfType<RegionPickerForm>().Single(), "OnKeyDown", new KeyEventArgs(Keys.Escape));
            dialog.BeginInvoke((MethodInvoker)(() => Pump.Find<Button>(dialog, "Save").PerformClick()));
        };

        Assert.Equal(DialogResult.OK, dialog.ShowDialog());
    }

    [Fact]
    public void Clear_cache_and_cookies_empties_the_browser_folder_and_keeps_the_rest()
    {
        string browser = Path.Combine(AppInfo.DataRoot, "WebView2");
        Directory.CreateDirectory(Path.Combine(browser, "Default"));
        File.WriteAllText(Path.Combine(browser, "Default", "Cookies"), "cookie");
        new CaptureSettings().Save();
        // Reading the Id leaves device.id under the data root, and the final assertion expects the
        // same value there after the clearing.
        string deviceId = DeviceIdentity.Id;

        Click("Privacy");
        Click("Clear cache & cookies…");
        // The clearing runs through Task.Run, so the test pumps events until the folder is gone.
        Pump.Until(() => !Directory.Exists(browser));

        Assert.True(File.Exists(CaptureSettings.SettingsPath));
        Assert.Equal(deviceId, File.ReadAllText(Path.Combine(AppInfo.DataRoot, "device.id")));
    }
}
