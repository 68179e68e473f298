/*
 * Presents a fixed-size sign-in window with three states (sign in, sign up and password reset) and
 * passes submitted credentials to a SupabaseAuthService. The constructor builds every control once
 * in BuildUi. ApplyPage then shows, hides and stacks those controls for the current page: each
 * per-page layout method carries a running y coordinate through PlaceField and ends in FinishCard,
 * which resizes the card and the window. Navigate changes the page, and SubmitAsync validates
 * input, calls the service and reports the outcome through the message label. The _busy flag is
 * shared state: while a request runs, navigation and resubmission are ignored and the links and
 * button are disabled. A successful sign-in closes the form with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ShadowBrowser;

internal sealed class LoginForm : Form
{
    /// <summary>
    /// Decides which controls ApplyPage shows. It changes only through Navigate, which does nothing
    /// while a request is in flight.
    /// </summary>
    private enum AuthPage { SignIn, SignUp, ForgotPassword }

    /// <summary>
    /// Win32 call made once the window handle exists, asking Windows to keep this window out of
    /// screen captures and recordings.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
    private static extern bool SetWindowDisplayAffinity(IntPtr hWnd, uint dwAffinity);

    /// <summary>
    /// Passed as the affinity value to SetWindowDisplayAffinity in the HandleCreated handler.
    /// </summary>
    private const uint WdaExcludeFromCapture = 0x00000011;

    private static readonly Color BgDeep = Color.FromArgb(14, 16, 20);
    private static readonly Color BgPanel = Color.FromArgb(28, 31, 38);
    private static readonly Color BgField = Color.FromArgb(22, 25, 32);
    private static readonly Color BorderSubtle = Color.FromArgb(55, 60, 72);
    /// <summary>
    /// Same colour as Accent. A field host paints this border while its text box has focus.
    /// </summary>
    private static readonly Color BorderFocus = Color.FromArgb(45, 180, 140);
    private static readonly Color TextPrimary = Color.FromArgb(236, 238, 242);
    private static readonly Color TextMuted = Color.FromArgb(150, 156, 170);
    private static readonly Color Accent = Color.FromArgb(45, 180, 140);
    private static readonly Color AccentSoft = Color.FromArgb(35, 90, 75);
    private static readonly Color Danger = Color.FromArgb(220, 120, 90);

    private const int CardWidth = 380;
    private const int ContentLeft = 32;
    /// <summary>
    /// 380 - 2 × 32 = 316 pixels. Fields, the primary button and the message label all share this
    /// width, so they line up inside the card's side margins.
    /// </summary>
    private const int ContentWidth = CardWidth - ContentLeft * 2;

    private readonly SupabaseAuthService _auth;
    private readonly Panel _card = new();
    private readonly Label _brand = new();
    private readonly Button _backButton = new();
    private readonly Label _headline = new();
    private readonly Label _supporting = new();
    private readonly Label _emailCaption = new();
    private readonly Label _passwordCaption = new();
    private readonly Label _confirmCaption = new();
    private readonly Panel _emailHost = new();
    private readonly Panel _passwordHost = new();
    private readonly Panel _confirmHost = new();
    private readonly TextBox _emailBox = new();
    private readonly TextBox _passwordBox = new();
    private readonly TextBox _confirmBox = new();
    private readonly Button _togglePassword = new();
    private readonly LinkLabel _forgotLink = new();
    private readonly Button _primaryButton = new();
    private readonly LinkLabel _secondaryLink = new();
    private readonly Label _messageLabel = new();

    /// <summary>
    /// Starts on SignIn. ApplyPage in the constructor lays out this page before the form is first
    /// shown.
    /// </summary>
    private AuthPage _page = AuthPage.SignIn;
    /// <summary>
    /// True from just before a service call until the finally block in SubmitAsync. Navigate and
    /// SubmitAsync both return early while it is set.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Shared by both password boxes, so one toggle reveals or masks them together.
    /// </summary>
    private bool _showPassword;

    public LoginForm(SupabaseAuthService auth)
    {
        _auth = auth;
        Text = "Shadow Browser";
        FormBorderStyle = FormBorderStyle.FixedSingle;
        StartPosition = FormStartPosition.CenterScreen;
        MinimizeBox = false;
        MaximizeBox = false;
        ShowInTaskbar = true;
        TopMost = true;
        BackColor = BgDeep;
        ForeColor = TextPrimary;
        Font = new Font("Segoe UI", 9.5f);
        ClientSize = new Size(440, 520);
        DoubleBuffered = true;
        // Pressing Enter in any field clicks the primary button, which runs whatever SubmitAsync
        // does for the current page.
        AcceptButton = _primaryButton;

        // BuildUi must run first, because ApplyPage reads sizes such as _supporting.Bottom and
        // PreferredWidth from controls that BuildUi configures.
        BuildUi();
        ApplyPage();

        Paint += (_, e) => PaintAtmosphere(e.Graphics);
        // Runs on every handle creation, so the capture exclusion is applied again if Windows
        // Forms recreates the handle. The result of the call is not checked.
        HandleCreated += (_, _) =>
        {
            if (IsHandleCreated)
                SetWindowDisplayAffinity(Handle, WdaExcludeFromCapture);
        };
        Shown += (_, _) => _emailBox.Focus();
    }

    private void BuildUi()
    {
        // A docked 3-pixel accent strip across the top edge, added outside the card.
        Controls.Add(new Panel { Dock = DockStyle.Top, Height = 3, BackColor = Accent });

        _card.Width = CardWidth;
        _card.BackColor = BgPanel;
        // Draws a one-pixel border. Width and height are reduced by one because DrawRectangle's
        // outline extends one pixel past the given size.
        _card.Paint += (_, e) =>
        {
            using var pen = new Pen(BorderSubtle);
            e.Graphics.DrawRectangle(pen, 0, 0, _card.Width - 1, _card.Height - 1);
        };

        _brand.Text = "Shadow Browser";
        _brand.Font = new Font("Segoe UI Semibold", 20f, FontStyle.Regular);
        _brand.ForeColor = Accent;
        _brand.AutoSize = true;
        _brand.Location = new Point(ContentLeft, 28);

        _backButton.Text = "← Back to sign in";
        // Hidden on the sign-in page. When it is visible, ApplyPage moves the headline down to 98
        // so the two don't overlap.
        _backButton.Location = new Point(28, 68);
        _backButton.Size = new Size(140, 24);
        _backButton.FlatStyle = FlatStyle.Flat;
        _backButton.FlatAppearance.BorderSize = 0;
        _backButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(40, 45, 55);
        _backButton.BackColor = BgPanel;
        _backButton.ForeColor = Accent;
        _backButton.Font = new Font("Segoe UI Semibold", 9f);
        _backButton.Cursor = Cursors.Hand;
        _backButton.TextAlign = ContentAlignment.MiddleLeft;
        _backButton.Click += (_, _) => Navigate(AuthPage.SignIn);

        _headline.Font = new Font("Segoe UI Semibold", 14f, FontStyle.Regular);
        _headline.ForeColor = TextPrimary;
        _headline.AutoSize = true;

        _supporting.ForeColor = TextMuted;
        _supporting.Font = new Font("Segoe UI", 9.25f);
        _supporting.AutoSize = false;
        _supporting.Size = new Size(ContentWidth, 36);

        StyleCaption(_emailCaption, "Email");
        // The email field has no show/hide button, so its text box spans the full inner width.
        BuildFieldHost(_emailHost, _emailBox, "you@example.com", false);

        StyleCaption(_passwordCaption, "Password");
        BuildFieldHost(_passwordHost, _passwordBox, "Enter password", showToggle: true);
        // Masked by default. The toggle in the password host flips this together with the confirm
        // box.
        _passwordBox.UseSystemPasswordChar = true;

        StyleCaption(_confirmCaption, "Confirm password");
        BuildFieldHost(_confirmHost, _confirmBox, "Repeat password", showToggle: false);
        _confirmBox.UseSystemPasswordChar = true;

        _forgotLink.Text = "Forgot password?";
        _forgotLink.AutoSize = true;
        _forgotLink.LinkColor = Accent;
        _forgotLink.ActiveLinkColor = Color.FromArgb(70, 200, 160);
        _forgotLink.VisitedLinkColor = Accent;
        _forgotLink.Font = new Font("Segoe UI Semibold", 8.5f);
        _forgotLink.LinkClicked += (_, _) => Navigate(AuthPage.ForgotPassword);

        _primaryButton.FlatStyle = FlatStyle.Flat;
        _primaryButton.BackColor = Accent;
        _primaryButton.ForeColor = Color.FromArgb(12, 18, 16);
        _primaryButton.Font = new Font("Segoe UI Semibold", 10.5f);
        _primaryButton.Cursor = Cursors.Hand;
        _primaryButton.FlatAppearance.BorderSize = 0;
        _primaryButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(60, 200, 160);
        _primaryButton.FlatAppearance.MouseDownBackColor = AccentSoft;
        _primaryButton.Size = new Size(ContentWidth, 40);
        // The handler awaits on the UI thread, so SubmitAsync can update controls directly after
        // each await.
        _primaryButton.Click += async (_, _) => await SubmitAsync();

        _secondaryLink.Text = "Don’t have an account? Create one";
        _secondaryLink.AutoSize = true;
        _secondaryLink.LinkColor = TextMuted;
        _secondaryLink.ActiveLinkColor = Accent;
        _secondaryLink.VisitedLinkColor = TextMuted;
        _secondaryLink.Font = new Font("Segoe UI", 9f);
        _secondaryLink.LinkClicked += (_, _) => Navigate(AuthPage.SignUp);

        // Uses a fixed 316×40 size rather than auto-size, so longer errors wrap inside the card.
        // FinishCard reserves this height below the content.
        _messageLabel.AutoSize = false;
        _messageLabel.Size = new Size(ContentWidth, 40);
        _messageLabel.ForeColor = TextMuted;
        _messageLabel.Font = new Font("Segoe UI", 8.75f);
        _messageLabel.TextAlign = ContentAlignment.TopLeft;

        _card.Controls.Add(_brand);
        _card.Controls.Add(_backButton);
        _card.Controls.Add(_headline);
        _card.Controls.Add(_supporting);
        _card.Controls.Add(_emailCaption);
        _card.Controls.Add(_emailHost);
        _card.Controls.Add(_passwordCaption);
        _card.Controls.Add(_passwordHost);
        _card.Controls.Add(_confirmCaption);
        _card.Controls.Add(_confirmHost);
        _card.Controls.Add(_forgotLink);
        _card.Controls.Add(_primaryButton);
        _card.Controls.Add(_secondaryLink);
        _card.Controls.Add(_messageLabel);
        // The card is sized and positioned later by FinishCard, after each page layout.
        Controls.Add(_card);
    }

    private static void StyleCaption(Label label, string text)
    {
        label.Text = text;
        label.ForeColor = TextMuted;
        label.Font = new Font("Segoe UI Semibold", 8.5f);
        label.AutoSize = true;
    }

    /// <summary>
    /// Wraps a borderless text box in a panel that draws its own border, using the focus colour
    /// while the box has focus. With showToggle set, the box narrows to 316 - 66 = 250 pixels to
    /// make room for the Show/Hide button at x = 316 - 48 = 268; otherwise it is 292 pixels wide.
    /// The toggle is a single shared field, so only one host may be built with showToggle set.
    /// </summary>
    private void BuildFieldHost(Panel host, TextBox box, string placeholder, bool showToggle)
    {
        host.Size = new Size(ContentWidth, 38);
        host.BackColor = BgField;
        host.Paint += (_, e) =>
        {
            var color = box.Focused ? BorderFocus : BorderSubtle;
            using var pen = new Pen(color);
            e.Graphics.DrawRectangle(pen, 0, 0, host.Width - 1, host.Height - 1);
        };

        box.BorderStyle = BorderStyle.None;
        box.Location = new Point(12, 9);
        box.Size = new Size(showToggle ? ContentWidth - 66 : ContentWidth - 24, 20);
        box.BackColor = BgField;
        box.ForeColor = TextPrimary;
        box.Font = new Font("Segoe UI", 10.5f);
        box.PlaceholderText = placeholder;
        // The host's paint handler checks box.Focused, so every focus change must repaint the host
        // for the border colour to switch.
        box.GotFocus += (_, _) => host.Invalidate();
        box.LostFocus += (_, _) => host.Invalidate();
        host.Controls.Add(box);

        if (!showToggle)
            return;

        _togglePassword.Text = "Show";
        _togglePassword.FlatStyle = FlatStyle.Flat;
        _togglePassword.FlatAppearance.BorderSize = 0;
        _togglePassword.FlatAppearance.MouseOverBackColor = BgField;
        _togglePassword.BackColor = BgField;
        _togglePassword.ForeColor = Accent;
        _togglePassword.Font = new Font("Segoe UI Semibold", 8f);
        _togglePassword.Cursor = Cursors.Hand;
        _togglePassword.Size = new Size(42, 22);
        _togglePassword.Location = new Point(host.Width - 48, 8);
        _togglePassword.Click += (_, _) =>
        {
            _showPassword = !_showPassword;
            _passwordBox.UseSystemPasswordChar = !_showPassword;
            _confirmBox.UseSystemPasswordChar = !_showPassword;
            _togglePassword.Text = _showPassword ? "Hide" : "Show";
        };
        host.Controls.Add(_togglePassword);
    }

    /// <summary>
    /// Clears any message and moves focus to the email box, which every page shows.
    /// </summary>
    private void Navigate(AuthPage page)
    {
        if (_busy)
            return;
        _page = page;
        _messageLabel.Text = "";
        ApplyPage();
        _emailBox.Focus();
    }

    private void ApplyPage()
    {
        // True for the two pages reached from sign-in, which are the pages that show the back
        // button.
        var showsBackButton = _page is AuthPage.SignUp or AuthPage.ForgotPassword;
        _backButton.Visible = showsBackButton;
        // The headline sits at 98 when the back button is shown, or at 72 directly under the
        // brand. The supporting text follows 28 pixels lower.
        var headlineTop = showsBackButton ? 98 : 72;
        _headline.Location = new Point(ContentLeft, headlineTop);
        _supporting.Location = new Point(ContentLeft, headlineTop + 28);

        switch (_page)
        {
            case AuthPage.SignIn:
                Text = "Shadow Browser — Sign in";
                _headline.Text = "Sign in";
                _supporting.Text = "Continue to your private browser session.";
                // Height is set per page because the sign-up sentence needs two lines (36) while
                // the others fit in 22. The layout methods start from _supporting.Bottom.
                _supporting.Height = 22;
                LayoutSignIn();
                break;
            case AuthPage.SignUp:
                Text = "Shadow Browser — Sign up";
                _headline.Text = "Create your account";
                _supporting.Text = "Free Trial unlocks automatically for 1 day (5-minute sessions).";
                _supporting.Height = 36;
                LayoutSignUp();
                break;
            case AuthPage.ForgotPassword:
                Text = "Shadow Browser — Reset password";
                _headline.Text = "Reset your password";
                _supporting.Text = "We’ll email a reset link if that account exists.";
                _supporting.Height = 22;
                LayoutForgot();
                break;
        }

        // Repaints the card and the form, since sizes and visible controls may have changed.
        _card.Invalidate();
        Invalidate();
    }

    /// <summary>
    /// Worked example: the supporting text starts at 72 + 28 = 100 with height 22 and ends at 122.
    /// The email caption therefore starts at 144, its host at 162, ending at 200. After a 14-pixel
    /// gap the password caption is at 214 and its host ends at 270, which puts the forgot link at
    /// 278, right-aligned to the field edge.
    /// </summary>
    private void LayoutSignIn()
    {
        var y = _supporting.Bottom + 22;
        PlaceField(_emailCaption, _emailHost, ref y);
        y += 14;
        PlaceField(_passwordCaption, _passwordHost, ref y);
        _forgotLink.Visible = true;
        _forgotLink.Location = new Point(ContentLeft + ContentWidth - _forgotLink.PreferredWidth, y + 8);
        // Takes whichever is lower, the link's bottom or the gap below the field, so the button
        // never overlaps the link.
        y = Math.Max(y + 8, _forgotLink.Bottom) + 18;

        // Also clears the confirm box, so text typed on the sign-up page does not linger.
        HideConfirm();
        _primaryButton.Text = "Sign in";
        _primaryButton.Location = new Point(ContentLeft, y);
        y = _primaryButton.Bottom + 16;

        _secondaryLink.Visible = true;
        _secondaryLink.Text = "Don’t have an account? Create one";
        // Centred in the content column, using the link's preferred width for its current text.
        _secondaryLink.Location = new Point(
            ContentLeft + (ContentWidth - _secondaryLink.PreferredWidth) / 2,
            y);
        y = _secondaryLink.Bottom + 12;

        PlaceMessage(y);
        FinishCard(y);
    }

    /// <summary>
    /// Every field is placed through PlaceField, which makes it visible again and undoes anything
    /// the reset page hid.
    /// </summary>
    private void LayoutSignUp()
    {
        var y = _supporting.Bottom + 18;
        PlaceField(_emailCaption, _emailHost, ref y);
        y += 14;
        PlaceField(_passwordCaption, _passwordHost, ref y);
        y += 14;
        _forgotLink.Visible = false;

        _confirmCaption.Visible = true;
        _confirmHost.Visible = true;
        PlaceField(_confirmCaption, _confirmHost, ref y);
        y += 20;

        _primaryButton.Text = "Create account";
        _primaryButton.Location = new Point(ContentLeft, y);
        y = _primaryButton.Bottom + 12;

        _secondaryLink.Visible = false;
        PlaceMessage(y);
        FinishCard(y);
    }

    /// <summary>
    /// Uses only the email field. The password and confirm controls are hidden here, and the other
    /// layouts make them visible again through PlaceField.
    /// </summary>
    private void LayoutForgot()
    {
        var y = _supporting.Bottom + 22;
        PlaceField(_emailCaption, _emailHost, ref y);
        y += 22;

        _passwordCaption.Visible = false;
        _passwordHost.Visible = false;
        _forgotLink.Visible = false;
        HideConfirm();

        _primaryButton.Text = "Send reset link";
        _primaryButton.Location = new Point(ContentLeft, y);
        y = _primaryButton.Bottom + 12;

        _secondaryLink.Visible = false;
        PlaceMessage(y);
        FinishCard(y);
    }

    /// <summary>
    /// Puts the caption at y and the host 18 pixels below it. y moves to the host's bottom, so the
    /// caller adds its own gap before the next control.
    /// </summary>
    private void PlaceField(Label caption, Panel host, ref int y)
    {
        caption.Visible = true;
        host.Visible = true;
        caption.Location = new Point(ContentLeft, y);
        host.Location = new Point(ContentLeft, y + 18);
        y = host.Bottom;
    }

    private void HideConfirm()
    {
        _confirmCaption.Visible = false;
        _confirmHost.Visible = false;
        _confirmBox.Text = "";
    }

    private void PlaceMessage(int y)
    {
        _messageLabel.Location = new Point(ContentLeft, y);
    }

    /// <summary>
    /// Card height covers the content, the 40-pixel message label and a 24-pixel margin, with a
    /// floor of 420. For example, content ending at 400 gives max(464, 420) = 464 for the card and
    /// 536 for the window. The card is centred horizontally at (440 - 380) / 2 = 30 and sits 28
    /// pixels down.
    /// </summary>
    private void FinishCard(int contentBottom)
    {
        var cardHeight = Math.Max(contentBottom + _messageLabel.Height + 24, 420);
        var formHeight = cardHeight + 72;
        _card.Height = cardHeight;
        ClientSize = new Size(440, formHeight);
        _card.Location = new Point((ClientSize.Width - CardWidth) / 2, 28);
    }

    /// <summary>
    /// Fills the whole client area with a dark diagonal gradient, then overlays a 140-pixel band
    /// that fades the accent colour from alpha 40 at the top to fully transparent.
    /// </summary>
    private void PaintAtmosphere(Graphics g)
    {
        using var gradient = new LinearGradientBrush(
            ClientRectangle,
            Color.FromArgb(18, 22, 28),
            Color.FromArgb(10, 28, 26),
            LinearGradientMode.ForwardDiagonal);
        g.FillRectangle(gradient, ClientRectangle);

        using var accentGlow = new LinearGradientBrush(
            new Rectangle(0, 0, Width, 140),
            Color.FromArgb(40, Accent.R, Accent.G, Accent.B),
            Color.FromArgb(0, Accent.R, Accent.G, Accent.B),
            LinearGradientMode.Vertical);
        g.FillRectangle(accentGlow, 0, 0, Width, 140);
    }

    /// <summary>
    /// Validation runs before _busy is set, so a rejected form returns without disabling anything.
    /// </summary>
    private async Task SubmitAsync()
    {
        if (_busy)
            return;

        SetMessage("", TextMuted);
        // The email is trimmed, but the password is used exactly as typed, spaces included.
        var email = _emailBox.Text.Trim();
        var password = _passwordBox.Text;

        if (string.IsNullOrWhiteSpace(email))
        {
            SetMessage("Enter your email address.", Danger);
            return;
        }

        // The pattern binds before &&, so this reads as (sign-in or sign-up) and a blank password.
        // The reset page needs only an email.
        if (_page is AuthPage.SignIn or AuthPage.SignUp && string.IsNullOrWhiteSpace(password))
        {
            SetMessage("Enter your password.", Danger);
            return;
        }

        if (_page == AuthPage.SignUp)
        {
            // Length counts UTF-16 characters, so "abc12" (5) is rejected and "abc123" (6) moves
            // on to the match check.
            if (password.Length < 6)
            {
                SetMessage("Password must be at least 6 characters.", Danger);
                return;
            }
            if (password != _confirmBox.Text)
            {
                SetMessage("Passwords do not match.", Danger);
                return;
            }
        }

        // Set before the first await, so clicks, Enter presses and link navigation that arrive
        // during the request are ignored.
        _busy = true;
        SetNavEnabled(false);

        try
        {
            switch (_page)
            {
                case AuthPage.SignUp:
                    SetMessage("Creating account…", TextMuted);
                    // A true result is treated as already signed in and closes the form. False
                    // leads to the confirmation message instead.
                    var signedIn = await _auth.SignUpAsync(email, password);
                    if (signedIn)
                    {
                        DialogResult = DialogResult.OK;
                        Close();
                    }
                    else
                    {
                        // The request is over: clear _busy so Navigate may change the page.
                        _busy = false;
                        Navigate(AuthPage.SignIn);
                        SetMessage(
                            "Account created. Confirm email if needed, then sign in to start your Trial.",
                            Accent);
                    }
                    break;

                case AuthPage.ForgotPassword:
                    SetMessage("Sending reset link…", TextMuted);
                    // The same message follows whenever the call completes without throwing.
                    await _auth.SendPasswordResetAsync(email);
                    SetMessage(
                        "If that email is registered, a reset link is on its way.",
                        Accent);
                    break;

                default:
                    SetMessage("Signing in…", TextMuted);
                    // Success is signalled only by the absence of an exception. Any failure goes
                    // to the catch block.
                    await _auth.SignInAsync(email, password);
                    DialogResult = DialogResult.OK;
                    Close();
                    break;
            }
        }
        catch (Exception ex)
        {
            var message = FriendlyError(ex);
            // FriendlyError rewrites each of its duplicate-account phrasings into a sentence
            // containing "already exists", so this one check covers all of them.
            if (message.Contains("already exists", StringComparison.OrdinalIgnoreCase) &&
                _page == AuthPage.SignUp)
            {
                _busy = false;
                Navigate(AuthPage.SignIn);
                _emailBox.Text = email;
                SetMessage(message, Danger);
                return;
            }

            SetMessage(message, Danger);
            // After a sign-in or sign-up error, the password is selected so it can be retyped
            // straight away.
            if (_page != AuthPage.ForgotPassword)
            {
                _passwordBox.SelectAll();
                _passwordBox.Focus();
            }
        }
        finally
        {
            // Runs on success, on failure and after Close, so the controls are re-enabled in every
            // case.
            _busy = false;
            SetNavEnabled(true);
        }
    }

    /// <summary>
    /// Leaves the text boxes editable. Only the actions that could start a request or change the
    /// page are switched off.
    /// </summary>
    private void SetNavEnabled(bool enabled)
    {
        _primaryButton.Enabled = enabled;
        _secondaryLink.Enabled = enabled;
        _backButton.Enabled = enabled;
        _forgotLink.Enabled = enabled;
    }

    private void SetMessage(string text, Color color)
    {
        _messageLabel.ForeColor = color;
        _messageLabel.Text = text;
    }

    /// <summary>
    /// Maps service exception messages to short user-facing text through case-insensitive substring
    /// checks, tested in order. An AccessDeniedException's own message is passed through unchanged.
    /// </summary>
    private static string FriendlyError(Exception ex)
    {
        if (ex is AccessDeniedException denied)
            return denied.Message;

        var message = ex.Message ?? "";
        if (message.Contains("Invalid login", StringComparison.OrdinalIgnoreCase) ||
            message.Contains("invalid_credentials", StringComparison.OrdinalIgnoreCase))
        {
            return "Invalid email or password.";
        }

        if (message.Contains("Email not confirmed", StringComparison.OrdinalIgnoreCase))
            return "Confirm your email in Supabase before signing in.";

        if (message.Contains("already exists", StringComparison.OrdinalIgnoreCase) ||
            message.Contains("already registered", StringComparison.OrdinalIgnoreCase) ||
            message.Contains("User already", StringComparison.OrdinalIgnoreCase) ||
            message.Contains("already been registered", StringComparison.OrdinalIgnoreCase))
        {
            return "An account with this email already exists. Please sign in instead.";
        }

        // A 200-character message becomes its first 140 characters plus an ellipsis. Shorter
        // messages are shown as they are.
        if (message.Length > 140)
            message = message[..140] + "…";

        // An empty or whitespace-only message falls back to a generic text, so the label is never
        // blank after an error.
        return string.IsNullOrWhiteSpace(message) ? "Request failed." : message;
    }
}
