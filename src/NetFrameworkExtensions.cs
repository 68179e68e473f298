namespace ShadowBrowser;

/// <summary>
/// Members that newer .NET has and net48 lacks, beyond what the Polyfill package supplies.
/// </summary>
internal static class NetFrameworkExtensions
{
    extension(nint)
    {
        public static nint Zero => 0;
    }

    extension(TextBox box)
    {
        /// <summary>
        /// Grey hint text shown in the box while it is empty: a child label that hides once text is
        /// typed and hands focus to the box when clicked.
        /// </summary>
        public string PlaceholderText
        {
            get => box.Controls.OfType<Label>().FirstOrDefault()?.Text ?? "";
            set
            {
                var hint = new Label
                {
                    Text = value,
                    ForeColor = Color.FromArgb(110, 116, 130),
                    AutoSize = true,
                    Location = Point.Empty,
                    Cursor = Cursors.IBeam,
                    Visible = box.TextLength == 0,
                };
                hint.Click += (_, _) => box.Focus();
                box.TextChanged += (_, _) => hint.Visible = box.TextLength == 0;
                box.Controls.Add(hint);
            }
        }
    }
}
