namespace ShadowBrowser;

/// <summary>
/// A borderless, topmost overlay over the whole virtual screen for dragging out the capture area.
/// Releasing the left button returns the area in screen coordinates; Esc, or a click with no drag,
/// returns null.
/// </summary>
internal sealed class RegionPickerForm : Form
{
    private static readonly Color BgDeep = Color.FromArgb(14, 16, 20);
    private static readonly Color Accent = Color.FromArgb(45, 180, 140);

    private readonly TaskCompletionSource<Rectangle?> _result = new();
    /// <summary>Where the left button went down; null until a drag starts.</summary>
    private Point? _dragStart;
    private Rectangle _selection;

    private RegionPickerForm()
    {
        FormBorderStyle = FormBorderStyle.None;
        StartPosition = FormStartPosition.Manual;
        Bounds = SystemInformation.VirtualScreen;
        TopMost = true;
        ShowInTaskbar = false;
        BackColor = BgDeep;
        Opacity = 0.4;
        Cursor = Cursors.Cross;
        DoubleBuffered = true;
        // A close by any other way than a finished drag counts as cancelled.
        FormClosed += (_, _) => _result.TrySetResult(null);
    }

    public static Task<Rectangle?> PickAsync()
    {
        var picker = new RegionPickerForm();
        picker.Show();
        picker.Activate();
        return picker._result.Task;
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        if (e.Button == MouseButtons.Left)
            _dragStart = e.Location;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        if (_dragStart is not { } start)
            return;

        _selection = Rectangle.FromLTRB(
            Math.Min(start.X, e.X), Math.Min(start.Y, e.Y), Math.Max(start.X, e.X), Math.Max(start.Y, e.Y));
        Invalidate();
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        if (e.Button != MouseButtons.Left || _dragStart is null)
            return;

        OnMouseMove(e);
        Finish(_selection.Width > 0 && _selection.Height > 0 ? RectangleToScreen(_selection) : null);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (e.KeyCode == Keys.Escape)
            Finish(null);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        if (_selection.IsEmpty)
            return;

        using var fill = new SolidBrush(Color.FromArgb(60, Accent));
        using var pen = new Pen(Accent, 2);
        e.Graphics.FillRectangle(fill, _selection);
        e.Graphics.DrawRectangle(pen, _selection);
    }

    private void Finish(Rectangle? area)
    {
        _result.TrySetResult(area);
        Close();
    }
}
