using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Text;

namespace ShadowBrowser;

/// <summary>
/// Keeps this process's top-level windows and popup windows (tooltips and
/// Chromium popups) excluded from screen capture. Windows registered through
/// AllowCapture stay visible to capture.
///
/// The policy is applied when a window of this process is created or shown
/// (WinEventHook) and re-applied on a 16ms timer.
/// </summary>
internal sealed class CaptureExcludedTooltips : IDisposable
{
    private const uint WdaNone = 0;
    private const uint WdaExcludeFromCapture = 0x00000011;
    private const uint EventObjectShow = 0x00008002;
    private const uint EventObjectCreate = 0x00008000;
    private const uint WineventOutofcontext = 0;
    private const uint GaRoot = 2;

    // Windows that must stay visible to screen capture.
    private static readonly ConcurrentDictionary<nint, byte> AllowInCapture = new();

    private readonly WinEventDelegate _winEventCallback;
    private readonly System.Windows.Forms.Timer _timer;
    private readonly nint _showHook;
    private readonly nint _createHook;
    private bool _disposed;

    private delegate bool EnumWindowsProc(nint hWnd, nint lParam);
    private delegate void WinEventDelegate(
        nint hWinEventHook,
        uint eventType,
        nint hwnd,
        int idObject,
        int idChild,
        uint dwEventThread,
        uint dwmsEventTime);

    [DllImport("user32.dll")]
    private static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, nint lParam);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetClassName(nint hWnd, StringBuilder lpClassName, int nMaxCount);

    [DllImport("user32.dll")]
    private static extern bool IsWindow(nint hWnd);

    [DllImport("user32.dll")]
    private static extern nint GetAncestor(nint hWnd, uint gaFlags);

    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(nint hWnd, out uint lpdwProcessId);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool SetWindowDisplayAffinity(nint hWnd, uint dwAffinity);

    [DllImport("user32.dll")]
    private static extern nint SetWinEventHook(
        uint eventMin,
        uint eventMax,
        nint hmodWinEventProc,
        WinEventDelegate lpfnWinEventProc,
        uint idProcess,
        uint idThread,
        uint dwFlags);

    [DllImport("user32.dll")]
    private static extern bool UnhookWinEvent(nint hWinEventHook);

    public CaptureExcludedTooltips()
    {
        _winEventCallback = OnWinEvent;

        // Restrict the hooks to our own process.
        uint ourPid = (uint)Environment.ProcessId;
        _showHook = SetWinEventHook(EventObjectShow, EventObjectShow, nint.Zero, _winEventCallback, ourPid, 0, WineventOutofcontext);
        _createHook = SetWinEventHook(EventObjectCreate, EventObjectCreate, nint.Zero, _winEventCallback, ourPid, 0, WineventOutofcontext);

        // A 16ms tick (~60Hz) re-applies the policy to windows the hooks missed.
        _timer = new System.Windows.Forms.Timer
        {
            Interval = 16
        };
        _timer.Tick += (_, _) => Protect();
        _timer.Start();

        Protect();
    }

    /// <summary>
    /// Lets a window appear in screen capture and keeps it allowed for as long
    /// as it exists.
    /// </summary>
    public static void AllowCapture(nint hWnd)
    {
        if (hWnd == nint.Zero) return;
        AllowInCapture[hWnd] = 0;
        SetWindowDisplayAffinity(hWnd, WdaNone);
    }

    /// <summary>
    /// Removes a previously-allowed window from the allow list and excludes it
    /// from capture again.
    /// </summary>
    public static void DisallowCapture(nint hWnd)
    {
        if (hWnd == nint.Zero) return;
        AllowInCapture.TryRemove(hWnd, out _);
        SetWindowDisplayAffinity(hWnd, WdaExcludeFromCapture);
    }

    /// <summary>
    /// Re-applies the policy across all our own windows. Safe to call at any
    /// time.
    /// </summary>
    public static void Protect()
    {
        uint pid = (uint)Environment.ProcessId;
        EnumWindows((hWnd, _) =>
        {
            ExcludeIfOurs(hWnd, pid);
            return true;
        }, nint.Zero);

        foreach (var hWnd in AllowInCapture.Keys)
        {
            if (IsWindow(hWnd))
                SetWindowDisplayAffinity(hWnd, WdaNone);
            else
                AllowInCapture.TryRemove(hWnd, out _);
        }
    }

    private void OnWinEvent(
        nint hWinEventHook,
        uint eventType,
        nint hwnd,
        int idObject,
        int idChild,
        uint dwEventThread,
        uint dwmsEventTime)
    {
        if (hwnd == nint.Zero || _disposed)
            return;

        // Ignore child objects (idObject != OBJID_WINDOW).
        if (idObject != 0)
            return;

        ExcludeIfOurs(hwnd, (uint)Environment.ProcessId);
    }

    private static void ExcludeIfOurs(nint hWnd, uint pid)
    {
        if (hWnd == nint.Zero || !IsWindow(hWnd))
            return;

        // Allowed windows are kept visible to capture.
        if (AllowInCapture.ContainsKey(hWnd))
        {
            SetWindowDisplayAffinity(hWnd, WdaNone);
            return;
        }

        GetWindowThreadProcessId(hWnd, out uint owningPid);
        if (owningPid != pid)
            return;

        // Only root windows, plus popup classes.
        if (GetAncestor(hWnd, GaRoot) != hWnd && !IsPopupClass(hWnd))
            return;

        SetWindowDisplayAffinity(hWnd, WdaExcludeFromCapture);
    }

    /// <summary>
    /// User32 tooltips and Chromium widget / render-widget windows, matched by
    /// window class name.
    /// </summary>
    private static bool IsPopupClass(nint hWnd)
    {
        var sb = new StringBuilder(64);
        if (GetClassName(hWnd, sb, sb.Capacity) <= 0)
            return false;

        var cls = sb.ToString();
        return cls.Equals("tooltips_class32", StringComparison.Ordinal) ||
               cls.StartsWith("Chrome_WidgetWin_", StringComparison.Ordinal) ||
               cls.StartsWith("Chrome_RenderWidgetHostHWND", StringComparison.Ordinal);
    }

    public void Dispose()
    {
        if (_disposed)
            return;

        _disposed = true;
        _timer.Stop();
        _timer.Dispose();

        if (_showHook != nint.Zero)
            UnhookWinEvent(_showHook);

        if (_createHook != nint.Zero)
            UnhookWinEvent(_createHook);
    }
}
