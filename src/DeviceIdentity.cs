using System.IO;

namespace ShadowBrowser;

/// <summary>
/// Stable, app-owned device id, stored as "device.id" under the app's data
/// root and created on first use.
/// </summary>
internal static class DeviceIdentity
{
    private static readonly Lazy<string> Cached = new(LoadOrCreate);

    public static string Id => Cached.Value;

    /// <summary>Human-readable device label.</summary>
    public static string Name
    {
        get
        {
            try
            {
                return Environment.MachineName + " (" + Environment.UserName + ")";
            }
            catch
            {
                return "Unknown device";
            }
        }
    }

    private static string FilePath => Path.Combine(AppInfo.DataRoot, "device.id");

    private static string LoadOrCreate()
    {
        try
        {
            if (File.Exists(FilePath) &&
                Guid.TryParse(File.ReadAllText(FilePath).Trim(), out Guid existing) &&
                existing != Guid.Empty)
            {
                return existing.ToString("N");
            }
        }
        catch
        {
            // Unreadable file: a new id is created below.
        }

        string fresh = Guid.NewGuid().ToString("N");
        try
        {
            Directory.CreateDirectory(AppInfo.DataRoot);
            File.WriteAllText(FilePath, fresh);
        }
        catch
        {
            // Not persisted; the id lasts for this run only.
        }

        return fresh;
    }
}
