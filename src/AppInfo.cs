using System.Configuration;
using System.IO;

namespace ShadowBrowser;

/// <summary>
/// Where the app keeps its files, and the auth server it signs in against (appSettings in
/// App.config).
/// </summary>
internal static class AppInfo
{
    public static string DataRoot =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), nameof(ShadowBrowser));

    public static string SupabaseUrl => ConfigurationManager.AppSettings["SupabaseUrl"] ?? "";

    public static string SupabaseAnonKey => ConfigurationManager.AppSettings["SupabaseAnonKey"] ?? "";
}
