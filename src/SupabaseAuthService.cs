using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ShadowBrowser;

/// <summary>
/// Signs in, signs up and asks for password resets through a Supabase auth server's REST API, and
/// holds each account to its one-day free trial. A
/// failed request throws with the server's own text as its message, which LoginForm.FriendlyError
/// maps to what the user reads.
/// </summary>
internal sealed class SupabaseAuthService
{
    private static readonly HttpClient Http = new();
    private static readonly TimeSpan TrialLength = TimeSpan.FromDays(1);

    private readonly string _url;
    private readonly string _anonKey;

    public SupabaseAuthService(string url, string anonKey)
    {
        _url = url.TrimEnd('/');
        _anonKey = anonKey;
    }

    /// <summary>The signed-in user's email; null until a sign-in succeeds.</summary>
    public string? UserEmail { get; private set; }

    public async Task SignInAsync(string email, string password)
    {
        await StartSessionAsync(await SendAsync(HttpMethod.Post, "token?grant_type=password", new { email, password }));
    }

    /// <summary>
    /// True when the server answers with a session, so the user is signed in; false when the
    /// account must confirm its email first.
    /// </summary>
    public async Task<bool> SignUpAsync(string email, string password)
    {
        JsonNode answer = await SendAsync(HttpMethod.Post, "signup", new { email, password });
        if (answer["access_token"] is null)
        {
            return false;
        }

        await StartSessionAsync(answer);
        return true;
    }

    public Task SendPasswordResetAsync(string email) => SendAsync(HttpMethod.Post, "recover", new { email });

    /// <summary>
    /// Checks the account's free trial, kept on the server in the user's metadata: a first sign-in
    /// starts it and records this device; once it is over a day old, access is refused and no
    /// session is kept.
    /// </summary>
    private async Task StartSessionAsync(JsonNode session)
    {
        JsonNode? user = session["user"];
        string? trialStartedAt = (string?)user?["user_metadata"]?["trial_started_at"];
        if (trialStartedAt is null)
        {
            var trial = new
            {
                trial_started_at = DateTime.UtcNow.ToString("O"),
                device_id = DeviceIdentity.Id,
                device_name = DeviceIdentity.Name
            };
            await SendAsync(HttpMethod.Put, "user", new { data = trial }, (string?)session["access_token"]);
        }
        else if (DateTimeOffset.UtcNow - DateTimeOffset.Parse(trialStartedAt, CultureInfo.InvariantCulture) > TrialLength)
        {
            throw new AccessDeniedException(
                AccessDenialReason.TrialExpired,
                "Your free trial has ended. This account can no longer sign in here.");
        }

        UserEmail = (string?)user?["email"];
    }

    private async Task<JsonNode> SendAsync(HttpMethod method, string path, object body, string? accessToken = null)
    {
        using var request = new HttpRequestMessage(method, $"{_url}/auth/v1/{path}")
        {
            Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json")
        };
        request.Headers.Add("apikey", _anonKey);
        if (accessToken != null)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        }

        using HttpResponseMessage response = await Http.SendAsync(request);
        string text = await response.Content.ReadAsStringAsync();
        JsonNode? json;
        try
        {
            json = JsonNode.Parse(text);
        }
        catch (JsonException)
        {
            json = null;
        }

        if (!response.IsSuccessStatusCode)
        {
            // Supabase names its error text msg, error_description or message, by endpoint and version.
            JsonNode? message = json is JsonObject error
                ? error["msg"] ?? error["error_description"] ?? error["message"]
                : null;
            throw new HttpRequestException(message?.ToString() ?? $"{(int)response.StatusCode} {response.ReasonPhrase}");
        }

        return json ?? new JsonObject();
    }
}
