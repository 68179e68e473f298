namespace ShadowBrowser;

/// <summary>
/// Named values of the modifier flags that HotkeySettings.ModifiersFromKeys returns.
/// </summary>
internal static class HotkeyModifiers
{
    public const int None = 0;
}
