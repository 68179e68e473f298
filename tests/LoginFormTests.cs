/*
 * Drives a real LoginForm against the AuthStandIn server, shared by all tests through
 * IClassFixture. Each test sets the form's private boxes through Pump, clicks, and pumps events
 * until the form is no longer busy. It then checks the message label, the button text or whether
 * the form closed. Tests that must not reach a server point the form at AuthStandIn.FreeUrl.
 * There, any request ends in a connection error.
 */
using System.Net.Http;
using System.Text.Json.Nodes;

namespace ShadowBrowser.Tests;

public sealed class LoginFormTests : IClassFixture<AuthStandIn>, IDisposable
{
    private const string Password = "secret1";
    private readonly AuthStandIn _server;
    private readonly string _email = $"{Guid.NewGuid():N}@example.com";
    private LoginForm? _form;

    public LoginFormTests(AuthStandIn server)
    {
        _server = server;
        // A Windows Forms synchronization context lets the form's awaited requests resume on this
        // thread, where Pump.Until processes them.
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
    }

    /// <summary>
    /// Only the form opened last is disposed here; a form closed by a sign-in is already disposed.
    /// </summary>
    public void Dispose() => _form?.Dispose();

    private LoginForm Open(string url)
    {
        _form = new LoginForm(new SupabaseAuthService(url, AuthStandIn.AnonKey));
        _form.Show();
        return _form;
    }

    /// <summary>Fills the boxes, clicks the primary button and pumps events until the form answers.</summary>
    private static void Submit(LoginForm form, string email, string password, string confirm = "")
    {
        Pump.Field<TextBox>(form, "_emailBox").Text = email;
        Pump.Field<TextBox>(form, "_passwordBox").Text = password;
        Pump.Field<TextBox>(form, "_confirmBox").Text = confirm;
        Pump.Field<Button>(form, "_primaryButton").PerformClick();
        // The test waits on _busy rather than a fixed delay, so the assertions after Submit see
        // the form's final answer.
        Pump.Until(() => !Pump.Field<bool>(form, "_busy"));
    }

    private static void ClickLink(LoginForm form, string name)
    {
        var link = Pump.Field<LinkLabel>(form, name);
        // Raises the protected OnLinkClicked with the label's first link, as a mouse click on it
        // would.
        Pump.Raise(link, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(link.Links[0]));
    }

    private static string Message(LoginForm form) => Pump.Field<Label>(form, "_messageLabel").Text;

    private static void AssertSignedIn(LoginForm form)
    {
        // A sign-in closes the form with DialogResult OK, which Program.Main requires before it
        // opens the settings window. Closing a form opened with Show also disposes it.
        Assert.True(form.IsDisposed);
        Assert.Equal(DialogResult.OK, form.DialogResult);
    }

    [Fact]
    public void Sign_in_with_an_existing_account_closes_with_OK()
    {
        _server.Register(_email, Password);
        var form = Open(_server.Url);
        Submit(form, _email, Password);
        AssertSignedIn(form);
    }

    [Fact]
    public void Sign_in_with_a_wrong_password_is_refused()
    {
        _server.Register(_email, Password);
        var form = Open(_server.Url);
        Submit(form, _email, "wrong-password");
        Assert.Equal("Invalid email or password.", Message(form));
        Assert.False(form.IsDisposed);
    }

    [Fact]
    public void Create_account_signs_in_when_no_confirmation_is_needed()
    {
        var form = Open(_server.Url);
        // The secondary link switches the form to creating an account, with a confirm box.
        ClickLink(form, "_secondaryLink");
        Submit(form, _email, Password, Password);
        AssertSignedIn(form);
    }

    [Fact]
    public void Create_account_with_a_registered_email_goes_back_to_sign_in_with_the_email_kept()
    {
        _server.Register(_email, Password);
        var form = Open(_server.Url);
        ClickLink(form, "_secondaryLink");
        Submit(form, _email, Password, Password);
        Assert.Equal("An account with this email already exists. Please sign in instead.", Message(form));
        Assert.Equal(_email, Pump.Field<TextBox>(form, "_emailBox").Text);
        Assert.Equal("Sign in", Pump.Field<Button>(form, "_primaryButton").Text);
    }

    [Fact]
    public void Create_account_with_confirmation_on_signs_in_once_the_link_is_followed()
    {
        // This test uses its own server with confirmation on. The shared fixture confirms sign-ups
        // at once.
        using var server = new AuthStandIn(confirmEmail: true);
        var form = Open(server.Url);
        ClickLink(form, "_secondaryLink");
        Submit(form, _email, Password, Password);
        Assert.StartsWith("Account created.", Message(form));
        Assert.Equal("Sign in", Pump.Field<Button>(form, "_primaryButton").Text);

        Submit(form, _email, Password);
        Assert.Equal("Confirm your email in Supabase before signing in.", Message(form));

        server.Confirm(_email);
        Submit(form, _email, Password);
        AssertSignedIn(form);
    }

    [Fact]
    public void Reset_password_confirms_and_the_server_sends_the_reset()
    {
        _server.Register(_email, Password);
        var form = Open(_server.Url);
        ClickLink(form, "_forgotLink");
        Submit(form, _email, "");
        Assert.Equal("If that email is registered, a reset link is on its way.", Message(form));
        Assert.Contains(_server.Output, line => line.StartsWith("Reset:") && line.Contains(_email));
    }

    [Fact]
    public void Incomplete_input_is_refused_before_any_request()
    {
        // Nothing listens at this address, so a request sent would end in a connection error.
        var form = Open(AuthStandIn.FreeUrl());
        // A box holding a single space is refused like an empty one.
        Submit(form, " ", Password);
        Assert.Equal("Enter your email address.", Message(form));
        Submit(form, _email, " ");
        Assert.Equal("Enter your password.", Message(form));

        ClickLink(form, "_secondaryLink");
        // Five characters is one short of the six the form requires.
        Submit(form, _email, "abc12", "abc12");
        Assert.Equal("Password must be at least 6 characters.", Message(form));
        Submit(form, _email, "abc123", "abc124");
        Assert.Equal("Passwords do not match.", Message(form));
    }

    [Fact]
    public void Sign_in_without_the_auth_server_shows_the_error_in_the_form()
    {
        var form = Open(AuthStandIn.FreeUrl());
        Submit(form, _email, Password);
        Assert.False(form.IsDisposed);
        // The message has moved on from the in-progress text, so the failure replaced it.
        Assert.NotEqual("Signing in…", Message(form));
        Assert.NotEmpty(Message(form));
    }

    [Fact]
    public void A_first_sign_in_starts_the_trial_on_this_device_and_a_second_within_the_day_works()
    {
        _server.Register(_email, Password);
        Submit(Open(_server.Url), _email, Password);

        JsonNode metadata = _server.SignIn(_email, Password)["user"]!["user_metadata"]!;
        Assert.True(DateTime.UtcNow - DateTime.Parse((string)metadata["trial_started_at"]!).ToUniversalTime() < TimeSpan.FromMinutes(1));
        Assert.Equal(DeviceIdentity.Id, (string?)metadata["device_id"]);

        // trial_started_at is now present and under a day old, so StartSessionAsync neither writes
        // it again nor refuses.
        var again = Open(_server.Url);
        Submit(again, _email, Password);
        AssertSignedIn(again);
    }

    [Fact]
    public void A_sign_in_after_the_trial_has_ended_is_refused()
    {
        _server.Register(_email, Password);
        var token = (string)_server.SignIn(_email, Password)["access_token"]!;
        _server.Send(HttpMethod.Put, "user", new { data = new { trial_started_at = DateTime.UtcNow.AddDays(-2).ToString("O") } }, token);

        var form = Open(_server.Url);
        Submit(form, _email, Password);
        Assert.Equal("Your free trial has ended. This account can no longer sign in here.", Message(form));
        Assert.False(form.IsDisposed);
    }
}
