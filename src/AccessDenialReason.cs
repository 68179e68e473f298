namespace ShadowBrowser;

/// <summary>
/// Why an AccessDeniedException refused access.
/// </summary>
public enum AccessDenialReason
{
    TrialExpired
}
