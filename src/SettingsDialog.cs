/*
 * Builds a fixed-size dark settings dialog with a left navigation column that switches between
 * three pages: shortcut bindings, capture area mode, and privacy options. Edits are written
 * straight into the caller's HotkeySettings and CaptureSettings objects. Save persists both
 * objects and sets Saved, while Cancel only closes the dialog without calling Save on either.
 * Shortcut recording works as a small state machine: clicking a bind button sets _recordingAction,
 * ProcessCmdKey captures the next non-modifier key, and StopRecording clears that state and
 * repaints every bind button from the settings. Picking a region and clearing browsing data are
 * handed to callbacks supplied by the caller.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ShadowBrowser;

/// <summary>
/// Edits the shortcut catalog and the capture area. Matches the app's dark
/// chrome rather than the Windows default so it does not look like a dropped-in form.
/// </summary>
internal sealed class SettingsDialog : Form
{
    private static readonly Color BgDeep = Color.FromArgb(18, 20, 24);
    private static readonly Color BgChrome = Color.FromArgb(28, 31, 38);
    private static readonly Color BgElevated = Color.FromArgb(38, 42, 52);
    private static readonly Color BorderSubtle = Color.FromArgb(55, 60, 72);
    private static readonly Color TextPrimary = Color.FromArgb(236, 238, 242);
    private static readonly Color TextMuted = Color.FromArgb(150, 156, 170);
    private static readonly Color Accent = Color.FromArgb(45, 180, 140);
    private static readonly Color AccentSoft = Color.FromArgb(35, 90, 75);
    private static readonly Color Warm = Color.FromArgb(240, 180, 70);

    /// <summary>
    /// The caller's settings objects, changed in place while the dialog is open.
    /// </summary>
    private readonly HotkeySettings _hotkeys;
    private readonly CaptureSettings _capture;
    /// <summary>
    /// Returns the picked rectangle, or null when nothing was picked; SetArea_Click makes the
    /// dialog transparent while this runs.
    /// </summary>
    private readonly Func<Task<Rectangle?>> _pickRegionAsync;
    private readonly Func<Task> _clearBrowsingDataAsync;
    /// <summary>
    /// Kept as a field so SelectSection can show it only on the Shortcuts page.
    /// </summary>
    private readonly Button _resetButton;

    /// <summary>
    /// Maps each action to its bind button; BuildShortcutsPage fills it, and RefreshBindButtons and
    /// AssignRecordedChord read it.
    /// </summary>
    private readonly Dictionary<HotkeyAction, Button> _bindButtons = new();
    /// <summary>
    /// An entry's index in this list equals the Tag on its nav button, so the click handler can
    /// pass that Tag straight to SelectSection.
    /// </summary>
    private readonly List<(Button Nav, Panel Page)> _sections = new();
    /// <summary>
    /// RefreshCaptureUi walks these radios to match their checked state to _capture.Mode.
    /// </summary>
    private readonly Dictionary<CaptureRegionMode, RadioButton> _modeRadios = new();
    /// <summary>
    /// Created with the form rather than inside the page builder, because RefreshCaptureUi rewrites
    /// its text after every mode or region change.
    /// </summary>
    private readonly Label _regionLabel = new();

    /// <summary>
    /// Non-null while a bind button is waiting for a key chord; ProcessCmdKey only intercepts keys
    /// in that state.
    /// </summary>
    private HotkeyAction? _recordingAction;
    /// <summary>
    /// Set while RefreshCaptureUi changes Checked in code, so the radio handlers do not run and
    /// write back to _capture.Mode.
    /// </summary>
    private bool _suppressModeEvents;

    /// <summary>
    /// True only after the Save handler has run; Cancel, Esc and the close box leave it false.
    /// </summary>
    public bool Saved { get; private set; }

    public SettingsDialog(
        HotkeySettings hotkeys,
        CaptureSettings capture,
        string accountEmail,
        Func<Task<Rectangle?>> pickRegionAsync,
        Func<Task> clearBrowsingDataAsync)
    {
        _hotkeys = hotkeys;
        _capture = capture;
        _pickRegionAsync = pickRegionAsync;
        _clearBrowsingDataAsync = clearBrowsingDataAsync;

        Text = "Shadow Browser — Settings";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        MinimizeBox = false;
        MaximizeBox = false;
        ShowInTaskbar = false;
        TopMost = true;
        BackColor = BgChrome;
        ForeColor = TextPrimary;
        Font = new Font("Segoe UI", 9.5f);
        ClientSize = new Size(760, 560);

        // The footer is built first because it assigns _resetButton through the out parameter, and
        // SelectSection(0) at the end reads that field.
        var footer = BuildFooter(out _resetButton);

        var content = new Panel
        {
            Dock = DockStyle.Fill,
            BackColor = BgChrome,
            Padding = new Padding(24, 20, 24, 20),
        };

        var nav = new Panel
        {
            Dock = DockStyle.Left,
            Width = 176,
            BackColor = BgDeep,
            Padding = new Padding(12, 20, 12, 12),
        };

        var header = BuildHeader(accountEmail);

        // The order of these calls fixes the indices: 0 Shortcuts, 1 Capture, 2 Privacy.
        // SelectSection(0) and the reset button's visibility both rely on Shortcuts coming first.
        AddSection(nav, content, "Shortcuts", BuildShortcutsPage());
        AddSection(nav, content, "Capture", BuildCapturePage());
        AddSection(nav, content, "Privacy", BuildPrivacyPage());

        // Docked controls are laid out from the back of the z-order, so the footer and header take
        // the full 760 px width first. The nav then gets the 432 px between them (560 − 64 − 64),
        // and content fills the rest.
        Controls.Add(content);
        Controls.Add(nav);
        Controls.Add(header);
        Controls.Add(footer);

        // Every page starts hidden, so this shows the Shortcuts page and highlights its nav
        // button.
        SelectSection(0);
    }

    private Panel BuildHeader(string accountEmail)
    {
        var header = new Panel { Dock = DockStyle.Top, Height = 64, BackColor = BgDeep };
        header.Controls.Add(new Label
        {
            Text = "Settings",
            Font = new Font("Segoe UI Semibold", 15f),
            ForeColor = Accent,
            AutoSize = true,
            Location = new Point(20, 18),
        });
        // A null, empty or whitespace email falls back to the generic "Signed in" text.
        header.Controls.Add(new Label
        {
            Text = string.IsNullOrWhiteSpace(accountEmail) ? "Signed in" : accountEmail,
            ForeColor = TextMuted,
            AutoSize = false,
            TextAlign = ContentAlignment.MiddleRight,
            Dock = DockStyle.Right,
            Width = 400,
            Padding = new Padding(0, 0, 20, 0),
        });
        return header;
    }

    private Panel BuildFooter(out Button resetButton)
    {
        var footer = new Panel
        {
            Dock = DockStyle.Bottom,
            Height = 64,
            BackColor = BgDeep,
        };

        resetButton = CreateButton("Reset shortcuts", 150);
        resetButton.Location = new Point(20, 15);
        // Ends any recording so no button is left showing "Press keys...", then reloads the
        // defaults into every bind button.
        resetButton.Click += (_, _) =>
        {
            StopRecording();
            _hotkeys.ResetToDefaults();
            RefreshBindButtons();
        };

        var cancelButton = CreateButton("Cancel", 100);
        cancelButton.Location = new Point(530, 15);
        // Only closes the dialog; the settings objects are neither saved nor reverted here.
        cancelButton.Click += (_, _) =>
        {
            DialogResult = DialogResult.Cancel;
            Close();
        };

        var saveButton = CreateButton("Save", 100);
        saveButton.Location = new Point(640, 15);
        saveButton.BackColor = AccentSoft;
        saveButton.ForeColor = Accent;
        saveButton.Click += (_, _) =>
        {
            StopRecording();
            // Both objects are saved before Saved and DialogResult are set, so if either Save
            // throws, the dialog stays open and Saved stays false.
            _hotkeys.Save();
            _capture.Save();
            Saved = true;
            DialogResult = DialogResult.OK;
            Close();
        };

        footer.Controls.Add(resetButton);
        footer.Controls.Add(cancelButton);
        footer.Controls.Add(saveButton);

        // Esc triggers Cancel and Enter triggers Save, except while recording, when ProcessCmdKey
        // consumes those keys first.
        CancelButton = cancelButton;
        AcceptButton = saveButton;
        return footer;
    }

    private void AddSection(Panel nav, Panel content, string label, Panel page)
    {
        // Every page fills the same content panel and starts hidden; SelectSection makes exactly
        // one of them visible.
        page.Dock = DockStyle.Fill;
        page.Visible = false;
        content.Controls.Add(page);

        var navButton = new Button
        {
            Text = label,
            Dock = DockStyle.Top,
            Height = 40,
            FlatStyle = FlatStyle.Flat,
            BackColor = BgDeep,
            ForeColor = TextMuted,
            TextAlign = ContentAlignment.MiddleLeft,
            Padding = new Padding(12, 0, 0, 0),
            Cursor = Cursors.Hand,
            Font = new Font("Segoe UI Semibold", 10f),
            Tag = _sections.Count,
        };
        navButton.FlatAppearance.BorderSize = 0;
        navButton.Click += (sender, _) =>
        {
            if (sender is Button b && b.Tag is int i)
            {
                SelectSection(i);
            }
        };

        // The Tag was read from _sections.Count before this Add, so it equals this entry's index.
        _sections.Add((navButton, page));
        nav.Controls.Add(navButton);
        // Top-docked controls stack by z-order, so bringing each new button to the front places it
        // below the earlier ones. The list therefore reads in the order the sections were added.
        navButton.BringToFront();
    }

    private void SelectSection(int index)
    {
        // Switching pages cancels any pending recording, so a key pressed on another page is never
        // captured as a shortcut.
        StopRecording();

        for (var i = 0; i < _sections.Count; i++)
        {
            var (nav, page) = _sections[i];
            var selected = i == index;
            page.Visible = selected;
            nav.BackColor = selected ? AccentSoft : BgDeep;
            nav.ForeColor = selected ? Accent : TextMuted;
        }

        // Reset applies only to shortcuts, so the button is visible only on page 0.
        _resetButton.Visible = index == 0;
    }

    // ---------------------------------------------------------------
    // Shortcuts
    // ---------------------------------------------------------------

    private Panel BuildShortcutsPage()
    {
        // Builds one grid row per catalog entry: a label and a bind button whose Tag carries the
        // action.
        var page = new Panel { BackColor = BgChrome };

        var hint = new Label
        {
            Text = "Click a shortcut, then press the new combination. Esc cancels recording.",
            ForeColor = TextMuted,
            AutoSize = false,
            Dock = DockStyle.Top,
            Height = 32,
        };

        var scroll = new Panel { Dock = DockStyle.Fill, BackColor = BgChrome, AutoScroll = true };

        // Top-docked and AutoSize, so the grid grows 42 px per row (for example 10 actions give
        // 420 px) and the scroll panel's AutoScroll takes over once that exceeds the page height.
        var grid = new TableLayoutPanel
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            ColumnCount = 2,
            RowCount = HotkeySettings.Catalog.Count,
            BackColor = BgChrome,
        };
        // The label column takes the remaining width, and the binding column is fixed at 180 px.
        grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        grid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 180));

        for (var i = 0; i < HotkeySettings.Catalog.Count; i++)
        {
            var (action, label) = HotkeySettings.Catalog[i];
            grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 42));

            grid.Controls.Add(new Label
            {
                Text = label,
                ForeColor = Color.FromArgb(200, 205, 215),
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleLeft,
            }, 0, i);

            // The Tag holds the action so BindButton_Click can tell which row was clicked.
            var bind = new Button
            {
                Text = _hotkeys.Get(action).ToDisplayString(),
                Dock = DockStyle.Fill,
                FlatStyle = FlatStyle.Flat,
                BackColor = BgElevated,
                ForeColor = Warm,
                Font = new Font("Segoe UI Semibold", 9.25f),
                Cursor = Cursors.Hand,
                Margin = new Padding(8, 5, 0, 5),
                Tag = action,
            };
            bind.FlatAppearance.BorderColor = BorderSubtle;
            bind.Click += BindButton_Click;
            // Because this is an indexer assignment, an action listed twice in the catalog keeps
            // only its last button.
            _bindButtons[action] = bind;

            grid.Controls.Add(bind, 1, i);
        }

        scroll.Controls.Add(grid);
        page.Controls.Add(scroll);
        // The hint is added after the scroll panel, so it docks first and takes the top 32 px.
        page.Controls.Add(hint);
        return page;
    }

    // ---------------------------------------------------------------
    // Capture
    // ---------------------------------------------------------------

    private Panel BuildCapturePage()
    {
        // Builds three mode radios with descriptions, then a label for the saved area and a button
        // that starts the picker.
        var page = new Panel { BackColor = BgChrome };

        page.Controls.Add(new Label
        {
            Text = "Which part of the screen captures and text recognition read from.",
            ForeColor = TextMuted,
            AutoSize = false,
            Location = new Point(0, 0),
            Size = new Size(520, 24),
        });

        // Rows start 36 px down and step 58 px: a 24 px radio, then its description at y + 24.
        // After three rows y is 210, so the region label sits at 218 and the button at 246.
        var y = 36;
        foreach (var (mode, title, description) in new[]
        {
            (CaptureRegionMode.FullScreen, "Full screen", "Capture the whole monitor this window is on."),
            (CaptureRegionMode.SavedRegion, "Saved region", "Reuse one area for every capture until you change it."),
            (CaptureRegionMode.SelectEachTime, "Select each time", "Drag out a fresh area on every capture."),
        })
        {
            var radio = new RadioButton
            {
                Text = title,
                ForeColor = TextPrimary,
                Font = new Font("Segoe UI Semibold", 10f),
                Location = new Point(4, y),
                Size = new Size(300, 24),
                Checked = _capture.Mode == mode,
                Tag = mode,
            };
            // Radios in the same panel group automatically, so a switch fires this handler twice:
            // once to uncheck the old radio and once to check the new one. The r.Checked test acts
            // only on the newly checked radio.
            radio.CheckedChanged += (sender, _) =>
            {
                if (_suppressModeEvents)
                {
                    return;
                }

                if (sender is RadioButton r && r.Checked && r.Tag is CaptureRegionMode m)
                {
                    _capture.Mode = m;
                    RefreshCaptureUi();
                }
            };
            page.Controls.Add(radio);

            page.Controls.Add(new Label
            {
                Text = description,
                ForeColor = TextMuted,
                AutoSize = false,
                Location = new Point(24, y + 24),
                Size = new Size(480, 20),
            });

            _modeRadios[mode] = radio;
            y += 58;
        }

        _regionLabel.ForeColor = TextMuted;
        _regionLabel.AutoSize = false;
        _regionLabel.Location = new Point(4, y + 8);
        _regionLabel.Size = new Size(420, 22);
        page.Controls.Add(_regionLabel);

        var setArea = CreateButton("Set area…", 130);
        setArea.Location = new Point(4, y + 36);
        setArea.Click += SetArea_Click;
        page.Controls.Add(setArea);

        // Runs once at build time to fill _regionLabel; the suppress flag keeps the radio handlers
        // quiet.
        RefreshCaptureUi();
        return page;
    }

    // ---------------------------------------------------------------
    // Privacy / browsing data
    // ---------------------------------------------------------------

    private Panel BuildPrivacyPage()
    {
        // Laid out absolutely: Browsing data heading at 0, description at 26, clear button at 74,
        // then the Mouse pointer heading at 122 and its checkbox at 148.
        var page = new Panel { BackColor = BgChrome };

        page.Controls.Add(CreateHeading("Browsing data", 0));

        page.Controls.Add(new Label
        {
            Text = "Clearing signs you out of websites opened in this app. Your last page and your Shadow Browser login are kept.",
            ForeColor = TextMuted,
            AutoSize = false,
            Location = new Point(4, 26),
            Size = new Size(500, 40),
        });

        // -------------------------------------------------------------------
        // Mouse pointer
        // -------------------------------------------------------------------

        page.Controls.Add(CreateHeading("Mouse pointer", 122));

        var hideCursor = new CheckBox
        {
            Text = "Hide the pointer from screen recordings",
            ForeColor = TextPrimary,
            Font = new Font("Segoe UI Semibold", 10f),
            Location = new Point(4, 148),
            Size = new Size(400, 24),
            Checked = _capture.HideCursorFromCapture,
        };
        // Written straight into _capture, and persisted only when Save is clicked.
        hideCursor.CheckedChanged += (_, _) => _capture.HideCursorFromCapture = hideCursor.Checked;
        page.Controls.Add(hideCursor);

        page.Controls.Add(new Label
        {
            Text = "On, the real pointer is blanked over the window and a stand-in that recorders cannot "
                   + "see is drawn instead. The stand-in is composited by Windows, so it trails the real "
                   + "pointer by about a frame. Turn this off for a pointer that moves natively, at the "
                   + "cost of it being visible to anyone watching your screen.",
            ForeColor = TextMuted,
            AutoSize = false,
            Location = new Point(24, 174),
            Size = new Size(490, 72),
        });

        var clearButton = CreateButton("Clear cache & cookies…", 200);
        clearButton.Location = new Point(4, 74);
        // The handler is async void, so this try/catch is what keeps a failing callback from
        // escaping the event. The error text is shown in a message box owned by the dialog.
        clearButton.Click += async (_, _) =>
        {
            try
            {
                await _clearBrowsingDataAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Shadow Browser", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        };
        page.Controls.Add(clearButton);

        return page;
    }

    /// <summary>
    /// Makes the dialog, which is TopMost, fully transparent so it does not cover the screen during
    /// picking, and restores it afterwards whatever the outcome. Hiding it would end a modal
    /// ShowDialog with Cancel.
    /// </summary>
    private async void SetArea_Click(object? sender, EventArgs e)
    {
        Opacity = 0;
        try
        {
            var picked = await _pickRegionAsync();
            // A null result leaves both the region and the mode unchanged.
            if (picked != null)
            {
                _capture.Region = picked.Value;
                // Picking while on Full screen switches to Saved region so the new area is used.
                // In Select each time mode, only the stored region changes.
                if (_capture.Mode == CaptureRegionMode.FullScreen)
                {
                    _capture.Mode = CaptureRegionMode.SavedRegion;
                }

                RefreshCaptureUi();
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, "Shadow Browser", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            // Restored only if the form was not disposed while the pick was awaited.
            if (!IsDisposed)
            {
                Opacity = 1;
                Activate();
            }
        }
    }

    private void RefreshCaptureUi()
    {
        _suppressModeEvents = true;
        foreach (var (mode, radio) in _modeRadios)
        {
            radio.Checked = _capture.Mode == mode;
        }
        _suppressModeEvents = false;

        // Chooses between the size and position text, for example "Saved area: 800 × 600 at (100,
        // 50)", and a placeholder when no region is stored.
        _regionLabel.Text = _capture.HasRegion
            ? $"Saved area: {_capture.RegionWidth} × {_capture.RegionHeight} " +
              $"at ({_capture.RegionX}, {_capture.RegionY})"
            : "No area saved yet.";
    }

    // ---------------------------------------------------------------
    // Shortcut recording
    // ---------------------------------------------------------------

    private void BindButton_Click(object? sender, EventArgs e)
    {
        // Ignores senders that are not bind buttons tagged with an action.
        if (sender is not Button button || button.Tag is not HotkeyAction action)
        {
            return;
        }

        // Clicking the button that is already recording turns recording off and restores its text.
        if (_recordingAction == action)
        {
            StopRecording();
            return;
        }

        // Ends any other row's recording and repaints all buttons before marking this one as
        // recording.
        StopRecording();
        _recordingAction = action;
        button.Text = "Press keys...";
        button.ForeColor = Accent;
        button.Focus();
    }

    // WM_SYSKEYDOWN is only delivered to the window, never PreviewKeyDown, for
    // Alt<key> combinations. ProcessCmdKey receives it regardless.
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        // Outside recording, keys get the normal handling, including Enter and Esc for the dialog
        // buttons.
        if (_recordingAction is null)
        {
            return base.ProcessCmdKey(ref msg, keyData);
        }

        var key = HotkeySettings.StripModifiers(keyData);

        // Esc ends recording without changing the binding, and returning true keeps it from also
        // triggering CancelButton.
        if (key == Keys.Escape)
        {
            StopRecording();
            return true;
        }

        // Wait for a real key. A bare modifier is swallowed rather than saved.
        if (key == Keys.None || key is Keys.ControlKey or Keys.ShiftKey or Keys.Menu or Keys.LWin or Keys.RWin)
        {
            // Returning true keeps recording active, so the user can hold modifiers until the main
            // key arrives.
            return true;
        }

        // Passes the full keyData so the modifiers can be read from it.
        AssignRecordedChord(keyData);
        return true;
    }

    /// <summary>
    /// Turns the pressed keys into a chord and stores it only if it has a modifier and no conflict.
    /// </summary>
    private void AssignRecordedChord(Keys keyData)
    {
        if (_recordingAction is not { } action)
        {
            return;
        }

        var key = HotkeySettings.StripModifiers(keyData);
        // Masking with Keys.Modifiers keeps only the Ctrl, Shift and Alt flag bits.
        var modifiers = HotkeySettings.ModifiersFromKeys(keyData & Keys.Modifiers);

        // A key with no modifier, such as F5 alone, is rejected. The button shows a prompt and
        // recording stays on for another try.
        if (modifiers == HotkeyModifiers.None)
        {
            _bindButtons[action].Text = "Need Ctrl/Alt/Shift";
            return;
        }

        var chord = new HotkeyChord(modifiers, key);
        // The edited action is passed along with the chord, and any non-null result is shown
        // verbatim. The existing binding is left unchanged.
        var conflict = _hotkeys.FindConflict(action, chord);
        if (conflict != null)
        {
            MessageBox.Show(this,
                "That shortcut is already used by:\n" + conflict,
                "Shortcut in use", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        _hotkeys.Set(action, chord);
        // Besides clearing the recording state, this repaints every button from the settings, so
        // the new chord appears.
        StopRecording();
    }

    /// <summary>
    /// Called from page switches, reset, save, deactivation and each finished recording, so it must
    /// do no harm when nothing is recording.
    /// </summary>
    private void StopRecording()
    {
        _recordingAction = null;
        RefreshBindButtons();
    }

    /// <summary>
    /// Rebuilds every button's text from _hotkeys instead of tracking which one changed. This also
    /// replaces any "Press keys..." or "Need Ctrl/Alt/Shift" text.
    /// </summary>
    private void RefreshBindButtons()
    {
        foreach (var (action, button) in _bindButtons)
        {
            button.Text = _hotkeys.Get(action).ToDisplayString();
            button.ForeColor = Warm;
        }
    }

    /// <summary>
    /// When the dialog loses activation, any recording ends, so on return no button is still
    /// waiting for keys.
    /// </summary>
    protected override void OnDeactivate(EventArgs e)
    {
        base.OnDeactivate(e);
        StopRecording();
    }

    // ---------------------------------------------------------------
    // Small helpers
    // ---------------------------------------------------------------

    private static Label CreateHeading(string text, int top)
    {
        // The top value is the y offset within the page, because the pages that use it lay out
        // their controls absolutely.
        return new Label
        {
            Text = text,
            ForeColor = Accent,
            Font = new Font("Segoe UI Semibold", 10.5f),
            AutoSize = false,
            Location = new Point(0, top),
            Size = new Size(500, 22),
        };
    }

    /// <summary>
    /// Shared flat dark style at a fixed 34 px height; callers set the location and, for Save,
    /// override the colors.
    /// </summary>
    private static Button CreateButton(string text, int width)
    {
        var button = new Button
        {
            Text = text,
            FlatStyle = FlatStyle.Flat,
            BackColor = BgElevated,
            ForeColor = TextPrimary,
            Size = new Size(width, 34),
            Cursor = Cursors.Hand,
        };
        button.FlatAppearance.BorderColor = BorderSubtle;
        return button;
    }
}
