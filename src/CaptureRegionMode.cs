namespace ShadowBrowser;

/// <summary>
/// Which part of the screen captures and text recognition read from.
/// </summary>
internal enum CaptureRegionMode
{
    FullScreen,
    SavedRegion,
    SelectEachTime
}
