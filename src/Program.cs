using System.IO;

namespace ShadowBrowser;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        // Keeps the program's windows out of screen capture for as long as it runs.
        using var captureExclusion = new CaptureExcludedTooltips();
        var auth = new SupabaseAuthService(AppInfo.SupabaseUrl, AppInfo.SupabaseAnonKey);
        using var login = new LoginForm(auth);
        Application.Run(login);

        // Closing the sign-in form any other way than a sign-in ends the program.
        if (login.DialogResult != DialogResult.OK)
            return;

        Application.Run(CreateSettingsDialog(auth.UserEmail ?? ""));
    }

    /// <summary>
    /// The settings window over the saved settings, with the area picker and the clearing of
    /// browsing data.
    /// </summary>
    internal static SettingsDialog CreateSettingsDialog(string accountEmail) =>
        new(HotkeySettings.Load(), CaptureSettings.Load(), accountEmail, RegionPickerForm.PickAsync, ClearBrowsingDataAsync);

    /// <summary>
    /// Deletes the embedded browser's own folder (its cookies and cache). The app's own files under
    /// the data root (hotkeys.json, capture.json, device.id) stay.
    /// </summary>
    private static Task ClearBrowsingDataAsync() => Task.Run(() =>
    {
        string folder = Path.Combine(AppInfo.DataRoot, "WebView2");
        if (Directory.Exists(folder))
            Directory.Delete(folder, recursive: true);
    });
}
