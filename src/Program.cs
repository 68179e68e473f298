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
    }
}
